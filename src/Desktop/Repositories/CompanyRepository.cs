/*
 * Holds the loaded companies in a replaceable static list and finds one by company code, ignoring
 * case.
 */
using Evtetro.WMS.Desktop.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace Evtetro.WMS.Desktop.Repositories
{
    public static class CompanyRepository
    {
        private static List<Company> _companies = new List<Company>();
        public static List<Company> Items
        {
            get { return _companies; }
            set { _companies = value; }
        }

        public static Company Find(string companyCode)
        {
            // Returns null when nothing matches; a null argument, or a null stored code on an
            // entry checked, throws.
            return _companies.FirstOrDefault(c => c.CompanyCode.ToUpper() == companyCode.ToUpper());
        }
    }
}
