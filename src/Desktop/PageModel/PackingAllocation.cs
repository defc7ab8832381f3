namespace Evtetro.WMS.Desktop.PageModel
{
    /// <summary>
    /// One allocation line of a sales order being packed (Shipping/GetPackingLines4SO): the
    /// item, lot/serial and bin it is allocated from, and how much of it is scanned into which
    /// package.
    /// </summary>
    public class PackingAllocation
    {
        public string Id { get; set; }
        public string HeaderKey { get; set; }
        public string DetailKey { get; set; }
        public string DistributionKey { get; set; }
        public string LineKey { get; set; }
        public string PackageNo { get; set; }
        public string ItemCode { get; set; }
        public string ItemCodeDesc { get; set; }
        public string WarehouseCode { get; set; }
        public string BinLocation { get; set; }
        public string LotSerialNo { get; set; }
        public string Valuation { get; set; }
        public string UOM { get; set; }
        public string ImageFile { get; set; }
        public decimal QtyAllocated { get; set; }
        public decimal QtyScanned { get; set; }
    }
}
