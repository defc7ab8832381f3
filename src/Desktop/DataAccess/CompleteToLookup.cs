/*
 * Plain holder for one ID string and its matching value string.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public sealed class CompleteToLookup
    {
        public string ID { get; set; }
        public string Value { get; set; }
    }
}
