/*
 * Extends a parts-usage line with make-to-stock completion data: required quantity, costing
 * method, completion target, over-completion permission, and an optional alternate item and
 * warehouse.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PopulateMakeToStockItem : PopulatePartsUsageItem
	{
		public bool IsCompleted { get; set; }
		public string CostingMethod { get; set; }
		public decimal QtyRequired { get; set; }
		public string CompleteTo { get; set; }
		public bool AllowOverCompletion { get; set; }
		public bool IsAlternateItem { get; set; }
		public string AlternateItemCode { get; set; }
		public string AlternateWarehouseCode { get; set; }
	}
}
