/*
 * Pairs a work ticket string with detail text and a numeric index.
 */
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.DataAccess
{
	public class WorkTicketLookupMicro
	{
		public string WorkTicket { get; set; }
		public string Details { get; set; }
		public long Index { get; set; }
	}
}
