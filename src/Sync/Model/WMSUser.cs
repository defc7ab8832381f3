/*
 * A SQLite-mapped user record with company and warehouse defaults and a profile id. Properties
 * marked Ignore, such as the loaded profile, password text and company modifications, stay in
 * memory only and are not stored as columns. ProfileWarehouseList reads the attached profile to
 * build a comma-separated list of that company's warehouse codes.
 */
using Humanizer;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Evtetro.WMS.Sync.Helpers;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using Modification = Evtetro.WMS.Desktop.DataAccess.Modification;

namespace Evtetro.WMS.Sync.Model
{
    public class WMSUser : IBusinessStringEntity
    {
        private bool _loggedIn;
        private WMSProfile _wmsProfile;
        private List<Modification> _mods;

        public WMSUser()
        {
        }

        [PrimaryKey]
        public string ID { get; set; }

        public string ERPCode { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string CompanyCode { get; set; }
        public bool Active { get; set; }
        public string DefaultCompanyERPCode { get; set; }
        public string DefaultWarehouseERPCode { get; set; }

        public int ProfileId { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }

        [Ignore]
        public WMSProfile WMSProfile
        {
            get => _wmsProfile;
            set => _wmsProfile = value;
        }

        [Ignore]
        public string PasswordText { get; set; }

        [Ignore]
        public List<Modification> CompanyModifications
        {
            get => _mods;
            set => _mods = value;
        }

        /// <summary>
        /// Assigns only when the value differs; there are no other side effects.
        /// </summary>
        public bool LoggedIn
        {
            get => _loggedIn;
            set
            {
                if (_loggedIn != value)
                {
                    _loggedIn = value;
                }
            }
        }

        /// <summary>
        /// Filters the profile's warehouses to those whose CompanyERPCode equals companyCode,
        /// passes each ERPCode through PadSingleQuotes, and joins the results with commas. Example:
        /// two warehouses under company "A" and one under "B", queried with "A", give two entries
        /// and one comma. The result is empty when no profile is attached, when the profile has no
        /// warehouses, or when none match.
        /// </summary>
        public string ProfileWarehouseList(string companyCode)
        {
            var rt = string.Empty;
            if (_wmsProfile != null && _wmsProfile.Warehouses.Any())
            {
                rt = string.Join(",", _wmsProfile.Warehouses.Where(p => p.CompanyERPCode == companyCode).Select(w => w.ERPCode.PadSingleQuotes()));
            }

            return rt;
        }

        public bool Validated { get; set; }
    }
}
