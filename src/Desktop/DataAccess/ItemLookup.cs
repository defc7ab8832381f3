/*
 * Defines item lookup rows. ItemLookup is a SQLite table entity with a string key, while
 * ItemLookupMicro and GenericLookupModel are plain code-and-details pairs for lists.
 */
using SQLite;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class ItemLookup : IBusinessStringEntity
    {
        /// <summary>
        /// Makes ID the table's primary key, so two rows with the same ID cannot both be stored.
        /// </summary>
        [PrimaryKey]
        public string ID { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public string CompanyCode { get; set; }
        public string Valuation { get; set; }
        public string WarehouseCode { get; set; }
        /// <summary>
        /// This and the following members are virtual, so a derived type can override them; the six
        /// above are not.
        /// </summary>
        public virtual string UOM { get; set; }
        public virtual decimal Quantity { get; set; }
        public virtual List<SOLineDist> Distribution { get; set; }
        public virtual string AliasItemNo { get; set; }
        public virtual string AliasItemDesc { get; set; }
        public virtual bool InactiveItem { get; set; }
    }

    public class ItemLookupMicro
    {
        public string ItemCode { get; set; }
        public string Details { get; set; }
        public long Index { get; set; }
    }

    public class GenericLookupModel
    {
        public string Code { get; set; }
        public string Details { get; set; }
    }
}
