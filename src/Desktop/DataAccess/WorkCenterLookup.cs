/*
 * Plain data holder pairing a work center with its description.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public sealed class WorkCenterLookup
    {
        public string WorkCenter { get; set; }
        public string WorkCenterDescription { get; set; }
    }
}
