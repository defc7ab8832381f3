/*
 * Holds one warehouse bin location with its description, case pack, quantity and volume limits,
 * and grouping fields such as region, aisle and sort code. No rule here ties the minimum quantity
 * to the maximum.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class MultiBin : IBusinessStringEntity
    {
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public string BinLocation { get; set; }
        public string BinLocationDesc { get; set; }
        public string WarehouseCode { get; set; }
        public decimal CasePackQuantity { get; set; }
        public decimal MaximumQuantity { get; set; }
        public decimal MinimumQuantity { get; set; }
        public decimal MaximumVolume { get; set; }
        public string LocationType { get; set; }
        public string Region { get; set; }
        public string Aisle { get; set; }
        public string SortCode { get; set; }
        public string PrimaryBinLocation { get; set; } 
    }
}
