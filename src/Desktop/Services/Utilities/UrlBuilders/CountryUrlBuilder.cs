/*
 * Builds the api/Utilities/GetCountries request through UriBuilderBase's GetParameters override,
 * with the company code as its only query parameter.
 */
using System;
using System.Collections.Specialized;

namespace Evtetro.WMS.Desktop.Services.UrlBuilders
{
    public class CountryUrlBuilder : UriBuilderBase
    {
        private const string PATH_PATT = @"api/Utilities/GetCountries";

        private readonly string _companyCode;

        public CountryUrlBuilder(string webAddres, string companyCode) : base(webAddres)
        {
            // The company code must not be blank before it is stored.
            Evtetro.WMS.Desktop.Utilities.Assert.True(!String.IsNullOrWhiteSpace(companyCode), "");
            _companyCode = companyCode;
            _path = PATH_PATT;
        }

        protected override NameValueCollection GetParameters()
        {
            var nv = new NameValueCollection();
            nv.Add("companyCode", _companyCode);

            return nv;
        }
    }
}
