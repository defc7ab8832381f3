namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// One bin with its quantity on hand and the quantity already allocated there.
    /// </summary>
    public class BinQtyAllocated
    {
        public string BinID { get; set; }
        public string BinDescription { get; set; }
        public decimal QtyOnHand { get; set; }
        public decimal QtyAllocated { get; set; }
    }
}
