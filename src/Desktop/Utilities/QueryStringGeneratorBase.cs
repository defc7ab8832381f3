using System.Collections.Specialized;
using System.Text;

namespace Evtetro.WMS.Desktop.Utilities
{
    /// <summary>
    /// Joins a NameValueCollection into key=value pairs separated by &amp;, then hands the whole
    /// joined string to the subclass's Encode. For keys a and b with values 1 and 2, Encode
    /// receives a=1&amp;b=2.
    /// </summary>
    public abstract class QueryStringGeneratorBase
    {
        protected abstract string Encode(string source);

        public virtual string ToQueryString(NameValueCollection nvc)
        {
            var sb = new StringBuilder();
            var isConatin = false;
            foreach (var key in nvc.AllKeys)
            {
                isConatin = true;
                var propKey = key;
                var value = nvc[key];

                sb.Append(propKey).Append("=").Append(value).Append("&");
            }
            // Drops the trailing & only if at least one pair was written.
            sb.Length -= (isConatin ? 1 : 0);
            var encoded = sb.ToString();
            return Encode(encoded);
        }
    }
}
