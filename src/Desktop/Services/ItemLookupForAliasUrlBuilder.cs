/*
 * Builds the item lookup request for the alias screens. The company code read from the current
 * device settings is its only input, and it sits in the path.
 */
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services
{
    public class ItemLookupForAliasUrlBuilder : UriBuilderBase
    {
        private const string PATH_PATT = "api/Utilities/{0}/ItemLookup";
        private readonly string _companyCode;

        public ItemLookupForAliasUrlBuilder(string webAddres)
            : base(webAddres)
        {
            var companyCode = DeviceSettings.CurrentCompany.ERPCode;

            Utilities.Assert.True(!string.IsNullOrWhiteSpace(companyCode), "");

            _companyCode = companyCode;
            _path = string.Format(PATH_PATT, _companyCode);
        }

        /// <summary>
        /// Returns an empty collection, so no query pairs are added to the request.
        /// </summary>
        protected override NameValueCollection GetParameters()
        {
            var nameValueCollection = new NameValueCollection();

            return nameValueCollection;
        }
    }
}
