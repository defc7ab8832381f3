/*
 * Describes one parent item line of a work ticket or sales order, adding order numbers, quantities
 * and a completion target to CurrentItemModel. QuantityRemaining is derived on each read: 10
 * required and 4 completed give 6, and a completed quantity above the required one gives a
 * negative value.
 */
using System;
using Evtetro.Common;
namespace Evtetro.WMS.Desktop.DataAccess
{
	public class ParentItemSOLine : CurrentItemModel
	{
		#region Definition

		public string SalesOrderNo { get; set; }
		public string WorkTicketNo { get; set; }
		public string LineKey { get; set; }
		public string SalesUnitOfMeasure { get; set; }
		public decimal SalesUMConvFctr { get; set; }
		public decimal QuantityRequired { get; set; }
		public decimal QuantityCompleted { get; set; }

		public decimal QuantityRemaining
		{
			get { return QuantityRequired - QuantityCompleted; }
		}
		
		public bool IsCompleted { get; set; }

		public string CostingMethod { get; set; }

		private string p_CompleteTo;
		/// <summary>
		/// Expands the stored code: I, S, A and SCRAP map to their captions, and any other code,
		/// including an empty or never-assigned one, throws InvalidOperationException.
		/// CompleteToCode returns the raw code without that exception.
		/// </summary>
		public string CompleteTo
		{
			get
			{
				switch (p_CompleteTo)
				{
					case "I": return "INVENTORY";
					case "S": return "SALES ORDER";
					case "A": return "WORK TICKET";
					case "SCRAP": return "SCRAP";
					default: throw new InvalidOperationException("Unknown parent item WorkTicketType");
				}

			}
			set { p_CompleteTo = value.NullToEmptyString(); }
		}
		public string CompleteToCode
		{
			get
			{
				return p_CompleteTo;
			}
		}

		public string WarehouseCode { get; set; }

		public bool IsAlternateParentItem { get; set; }

		#endregion
	}
}
