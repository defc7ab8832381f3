namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// An item joined with one of its alias numbers; items without an alias have an empty alias.
    /// </summary>
    public class ItemWithAlias
    {
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public string ItemCode { get; set; }
        public string ItemCodeDesc { get; set; }
        public string AliasItemNo { get; set; }
        public string AliasItemDesc { get; set; }
        public decimal UDF_Alias_Qty { get; set; }
        public string Valuation { get; set; }
    }
}
