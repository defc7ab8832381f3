/*
 * Pairs a department's miscellaneous code with its description for lookups.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
	public sealed class DepartmentLookup
	{
		public string MiscellaneousCode { get; set; }
		public string Description { get; set; }
	}
}
