/*
 * Plain data holder pairing an activity code with its description.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public sealed class ActivityCodeLookup
    {
        public string ActivityCode { get; set; }
        public string ActivityDescription { get; set; }
    }
}
