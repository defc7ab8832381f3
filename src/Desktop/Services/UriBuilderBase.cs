/*
 * Base for the service URI builders. Each subclass sets _path in its constructor and supplies
 * query parameters through GetParameters, and GetUri joins both onto the web address given at
 * construction.
 */
using Evtetro.WMS.Desktop.Extensions;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace Evtetro.WMS.Desktop.Services
{
    public abstract class UriBuilderBase
    {
        protected readonly string _webAddress;
        protected string _path;

        protected abstract NameValueCollection GetParameters();

        protected CultureInfo Culture
        {
            get
            {
                // Returns a new en-US culture on each access.
                return new CultureInfo("en-us");
            }
        }
        public UriBuilderBase(string webAddress)
        {
            Assert.True(!string.IsNullOrWhiteSpace(webAddress));
            _webAddress = webAddress;
        }

        public Uri GetUri()
        {
            var userIndependedParams = GetParameters();

            // Each value is passed through ToUrlFriendly. A key holding several values yields one
            // pair per value, e.g. key "a" with values "1" and "2" gives two pairs.
            var encodedPairs = userIndependedParams.AllKeys
                .SelectMany(k => userIndependedParams.GetValues(k),
                            (k, v) => new KeyValuePair<string, string>(k, v.ToUrlFriendly()));

            var nameValues = new NameValueCollection();
            foreach (var pair in encodedPairs)
                nameValues.Add(pair.Key, pair.Value);

            var query = new QueryStringPathEncodedGenerator().ToQueryString(nameValues);

            // Path and Query replace any path or query already in _webAddress, while its scheme,
            // host and port are kept.
            var builder = new UriBuilder(_webAddress) { Path = _path, Query = query };
            return builder.Uri;
        }
    }
}
