/*
 * Stores employee lookup lines in a shared list and builds a grouped view with one entry per
 * employee number, names and HeaderKey, each carrying the count of its lines. Every read builds
 * new entries: multi-line groups get a fresh GUID each time, while single-line groups keep their
 * line's ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Repositories
{
    public static class ReviewEmployeeRepository
    {
        private static IList<DelEmployeeLookup> _items = new List<DelEmployeeLookup>();

        public static IList<DelEmployeeLookup> Employees
        {
            get { return _items; }
            set { _items = value; }
        }

        public static IList<DelEmployeeLookup> EmployeesGrouped
        {
            get
            {
                // Anonymous-type keys compare all four members by value, so three lines for one
                // employee under H1 and one under H2 give two entries, with LineCount 3 and 1.
                var emps = _items.GroupBy(i => new {
                    i.EmployeeNumber,
                    i.EmployeeFirstName,
                    i.EmployeeLastName,
                    i.HeaderKey
                }).Select(g => new DelEmployeeLookup {
                    EmployeeNumber = g.Key.EmployeeNumber,
                    EmployeeFirstName = g.Key.EmployeeFirstName,
                    EmployeeLastName = g.Key.EmployeeLastName,
                    ID = System.Guid.NewGuid().ToString(),
                    LineCount = g.Count(),
                    HeaderKey = g.Key.HeaderKey
                }).ToList();

                // A single-line group reuses the ID of the first line with the same number,
                // names and HeaderKey.
                foreach (var emp in emps.Where(i => i.LineCount == 1))
                {
                    // Static Equals treats two nulls as equal, which matches how the grouping keys
                    // compare.
                    var existingEmp = _items.FirstOrDefault(i => Equals(i.EmployeeNumber, emp.EmployeeNumber) &&
                                                                 Equals(i.EmployeeFirstName, emp.EmployeeFirstName) &&
                                                                 Equals(i.EmployeeLastName, emp.EmployeeLastName) &&
                                                                 Equals(i.HeaderKey, emp.HeaderKey));
                    if (existingEmp != null)
                        emp.ID = existingEmp.ID;
                }

                return emps;
            }
        }
    }
}
