/*
 * Adds sales order, work ticket and step, price and a scrap flag to a populated item.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
	public class PopulatePartsUsageItem : PopulateItem
	{
		public string SONumber { get; set; }
		public string WTNumber { get; set; }
		public string WTStep { get; set; }
		public decimal Price { get; set; }
		public string IsScrap { get; set; }
	}
}
