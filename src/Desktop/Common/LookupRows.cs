/*
 * Defines small generic row types for the lookup lists. Each constructor fills every property from
 * its arguments. Which properties appear and in what order follows only from their names and their
 * order of declaration, so reordering or renaming a property changes the columns a lookup shows.
 */
namespace Evtetro.WMS.Desktop
{
    // Rows for lookup lists. The lookup shows the public properties in declaration order and
    // hides ID and names starting with HIDEME_, which carry the row's keys.

    public class Single<T1>
    {
        /// <summary>
        /// With no hidden property, Description is the only thing a selected row carries.
        /// </summary>
        public Single(T1 description)
        {
            Description = description;
        }

        public T1 Description { get; set; }
    }

    public class Pair<T1, T2>
    {
        public Pair(T1 description, T2 code)
        {
            Description = description;
            // The second argument goes to the hidden column, so swapping the arguments would show
            // the code and hide the description.
            HIDEME_Code = code;
        }

        public T1 Description { get; set; }
        public T2 HIDEME_Code { get; set; }
    }

    /// <summary>
    /// Same shape as Pair but hides an employee number; C# tells it apart from the three-argument
    /// Triple by its number of type parameters.
    /// </summary>
    public class Triple<T1, T2>
    {
        public Triple(T1 description, T2 employeeNo)
        {
            Description = description;
            HIDEME_EmployeeNo = employeeNo;
        }

        public T1 Description { get; set; }
        public T2 HIDEME_EmployeeNo { get; set; }
    }

    public class Triple<T1, T2, T3>
    {
        /// <summary>
        /// Shows only the description and hides both keys, so a selected row yields its sales order
        /// and work ticket together.
        /// </summary>
        public Triple(T1 description, T2 salesOrderNo, T3 workTicketNo)
        {
            Description = description;
            HIDEME_SalesOrderNo = salesOrderNo;
            HIDEME_WorkTicketNo = workTicketNo;
        }

        public T1 Description { get; set; }
        public T2 HIDEME_SalesOrderNo { get; set; }
        public T3 HIDEME_WorkTicketNo { get; set; }
    }

    public class Quadruple<T1, T2, T3, T4>
    {
        /// <summary>
        /// Like the three-argument Triple, plus a hidden work ticket step.
        /// </summary>
        public Quadruple(T1 description, T2 salesOrderNo, T3 workTicketNo, T4 workTicketStep)
        {
            Description = description;
            HIDEME_SalesOrderNo = salesOrderNo;
            HIDEME_WorkTicketNo = workTicketNo;
            HIDEME_WorkTicketStep = workTicketStep;
        }

        public T1 Description { get; set; }
        public T2 HIDEME_SalesOrderNo { get; set; }
        public T3 HIDEME_WorkTicketNo { get; set; }
        public T4 HIDEME_WorkTicketStep { get; set; }
    }

    /// <summary>Company lookup row.</summary>
    public class CompanyRow<T1, T2>
    {
        /// <summary>
        /// Neither name is hidden, so the code shows first and the description second.
        /// </summary>
        public CompanyRow(T1 code, T2 description)
        {
            Code = code;
            Description = description;
        }

        public T1 Code { get; set; }
        public T2 Description { get; set; }
    }

    /// <summary>Employee lookup row: name shown, number carried.</summary>
    public class EmployeeRow<T1, T2>
    {
        public EmployeeRow(T1 name, T2 employeeNo)
        {
            Name = name;
            HIDEME_EmployeeNo = employeeNo;
        }

        public T1 Name { get; set; }
        public T2 HIDEME_EmployeeNo { get; set; }
    }

    /// <summary>Time card lookup row: name and details shown, ID and number carried.</summary>
    public class TimeCardRow<T1, T2, T3, T4>
    {
        /// <summary>
        /// ID is hidden by its name and HIDEME_EmployeeNo by its prefix, leaving Name and Details
        /// as the visible columns.
        /// </summary>
        public TimeCardRow(T1 name, T2 details, T3 id, T4 employeeNo)
        {
            Name = name;
            Details = details;
            ID = id;
            HIDEME_EmployeeNo = employeeNo;
        }

        public T1 Name { get; set; }
        public T2 Details { get; set; }
        public T3 ID { get; set; }
        public T4 HIDEME_EmployeeNo { get; set; }
    }

    /// <summary>Lot/serial lookup row: item and details shown, ID carried.</summary>
    public class LotSerialRow<T1, T2, T3>
    {
        /// <summary>
        /// Only ItemCode and Details show; the ID is hidden by its name.
        /// </summary>
        public LotSerialRow(T1 itemCode, T2 details, T3 id)
        {
            ItemCode = itemCode;
            Details = details;
            ID = id;
        }

        public T1 ItemCode { get; set; }
        public T2 Details { get; set; }
        public T3 ID { get; set; }
    }

    /// <summary>Work ticket lookup row: ticket and details shown, ID carried.</summary>
    public class WorkTicketRow<T1, T2, T3>
    {
        public WorkTicketRow(T1 workTicket, T2 details, T3 id)
        {
            WorkTicket = workTicket;
            Details = details;
            // Hidden through the HIDEME_ prefix rather than the bare name ID.
            HIDEME_ID = id;
        }

        public T1 WorkTicket { get; set; }
        public T2 Details { get; set; }
        public T3 HIDEME_ID { get; set; }
    }

    /// <summary>Item alias lookup row: item and details shown.</summary>
    public class ItemAliasRow<T1, T2>
    {
        /// <summary>
        /// Has no hidden key, so both columns show and the item code alone identifies the row.
        /// </summary>
        public ItemAliasRow(T1 itemCode, T2 details)
        {
            ItemCode = itemCode;
            Details = details;
        }

        public T1 ItemCode { get; set; }
        public T2 Details { get; set; }
    }
}
