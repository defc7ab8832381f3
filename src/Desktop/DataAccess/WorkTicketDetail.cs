/*
 * Carries one work ticket's sales order and ticket numbers, its parent item, ordered, completed
 * and parent quantities, and its list of steps, with no logic of its own.
 */
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
	public class WorkTicketDetail
	{
		#region Definition

		public string SalesOrderNo { get; set; }
		public string WTNumber { get; set; }
		public List<WorkTicketStep> WTStepList { get; set; }
		public string ParentItemCode { get; set; }
		public decimal QuantityOrdered { get; set; }
		public decimal QuantityCompleted { get; set; }
		public decimal ParentQuantity { get; set; }

		#endregion
	}
}
