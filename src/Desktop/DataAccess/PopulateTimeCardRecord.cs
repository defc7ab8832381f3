/*
 * Adds a department number and start and end date strings to a populated item.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
	public class PopulateTimeCardRecord : PopulateItem
	{
		public string DepartmentNumber { get; set; }
		public string StartDate { get; set; }
		public string EndDate { get; set; }
	}
}
