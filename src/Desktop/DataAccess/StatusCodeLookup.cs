/*
 * Pairs a status code with its description for lookups.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
	public sealed class StatusCodeLookup
	{
		public string StatusCode { get; set; }
		public string StatusDescription { get; set; }
	}
}
