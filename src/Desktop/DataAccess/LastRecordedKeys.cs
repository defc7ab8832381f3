/*
 * Holds six string keys (session, user, header, detail, distribution and warehouse code) as a
 * plain settable record with no behavior.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class LastRecordedKeys
    {
        public string SessionKey { get; set; }
        public string UserID { get; set; }
        public string HeaderKey { get; set; }
        public string DetailKey { get; set; }
        public string DistributionKey { get; set; }
        public string WarehouseCode { get; set; }
    }
}
