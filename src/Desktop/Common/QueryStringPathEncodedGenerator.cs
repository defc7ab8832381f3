namespace Evtetro.WMS.Desktop.Utilities
{
    /// <summary>
    /// Builds the query string from pairs whose values are already escaped for a URL
    /// (UriBuilderBase passes them through ToUrlFriendly), so nothing is escaped twice.
    /// </summary>
    public class QueryStringPathEncodedGenerator : QueryStringGeneratorBase
    {
        protected override string Encode(string source)
        {
            return source;
        }
    }
}
