/*
 * Holds a work ticket's current activity, work center, department, status and track-in details
 * together with its parent item line.
 */
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.DataAccess
{
	public sealed class WorkTicketInfo
	{
		#region Properties

		public string ActivityCode { get; set; }

		public string WorkCenter { get; set; }

		public string DepartmentNo { get; set; }

		public string StatusCode { get; set; }

		public string StatusHold { get; set; }

		public bool IsTrackIn { get; set; }

		/// <summary>
		/// Counts as invoiced as soon as a used cost method is recorded.
		/// </summary>
		public bool IsInvoiced { get { return !UsedCostMethod.IsNullOrEmpty(); } }

		public string UsedCostMethod { get; set; }

		public string TrackInDate { get; set; }

		public ParentItemSOLine ParentItem { get; set; }

		#endregion
	}
}
