namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// Short bin lookup row: the bin and its free and allocated quantities.
    /// </summary>
    public class BinLookupMicro
    {
        public string BinID { get; set; }
        public decimal QtyOnHand { get; set; }
        public decimal QtyAllocated { get; set; }
    }
}
