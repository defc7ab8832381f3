namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// One bin row of a bin lookup, with the quantity on hand and the quantity collected so far.
    /// </summary>
    public class BinLookup
    {
        public string BinID { get; set; }
        public decimal QtyOnHand { get; set; }
        public decimal QtyCollected { get; set; }
    }
}
