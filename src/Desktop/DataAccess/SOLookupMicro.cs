/*
 * Sales order lookup record carrying only the sales order number.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class SOLookupMicro
    {
        public string SONumber { get; set; }
    }
}
