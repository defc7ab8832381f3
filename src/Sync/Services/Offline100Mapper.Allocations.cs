/*
 * Reads allocation, collection and bin data from the local offline tables for sales orders,
 * transfers and pallets. Most queries match sales orders on the key built as the order number,
 * "||" and the company code, so callers pass the plain order number. Allocated quantities are
 * summed from OrderTierDist, either for one order or for every other order, and collected
 * quantities are summed from PopulateMaster. GetUnresolvedLines combines both by taking the open
 * order lines and subtracting what GetQtyCollected4SO reports as already collected. Nearly every
 * method catches its own exceptions and returns an empty list, zero or its input value instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Native;
using Evtetro.WMS.Sync.Helpers;
namespace Evtetro.WMS.Sync.Services
{
	public partial class Offline100Mapper : IOffline100Mapper
	{
		/// <summary>
		/// Returns the first primary bin stored for the item in that warehouse; if the query
		/// throws, the result is an empty string.
		/// </summary>
		public async Task<string> GetDefaultBinLocationForWarehouseItem(string companyCode, string itemCode, string warehouseCode)
		{
			string response = string.Empty;
			try
			{
				return await _dataService.ExecuteStringAsync("select BinLocationPrimary1 from ItemWarehouse where CompanyCode = ? and WarehouseCode = ? and ItemCode= ?", new object[3]
				{
					companyCode,
					warehouseCode,
					itemCode
				}).ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Starts from the part number so that, when the smart-part field is absent, the lookup
		/// finds nothing or the query throws, the caller gets the part number back unchanged.
		/// </summary>
		public async Task<string> GetItemBySmartPartNumber(string companyCode, string salesOrderNo, string partNumber)
		{
			string strItemCode = partNumber;
			try
			{
				// The smart-part column only exists on some installs, so its presence is checked
				// before it is used in a WHERE clause.
				if (await _dataService.UDFFieldExists("UDF_JT158_WTSmartPart", "SO_SalesOrderDetail").ConfigureAwait(continueOnCapturedContext: false))
				{
					strItemCode = await _dataService.ExecuteStringAsync("SELECT DISTINCT ItemCode FROM SalesOrderItem WHERE CompanyCode =? and SalesOrderNo = ? AND UDF_JT158_WTSmartPart = ?", new object[3]
					{
						companyCode,
						$"{salesOrderNo}||{companyCode}",
						partNumber
					});
					if (string.IsNullOrEmpty(strItemCode))
					{
						strItemCode = partNumber;
					}
				}
			}
			catch (Exception)
			{
			}
			return strItemCode;
		}

		/// <summary>
		/// Sums collected quantities per bin from PopulateMaster rows that are still being
		/// processed, meaning Processing is positive and not 2.
		/// </summary>
		public async Task<List<BinLookup>> GetBinsFromQtyCollected(string companyCode, string warehouseCode, string itemCode, int tranCode = 0)
		{
			List<BinLookup> response = new List<BinLookup>();
			// With no transaction code, or zero or a negative one, the query covers codes 21, 22
			// and 25 together; a positive code replaces that set, so 11 gives "IN (11)". The value
			// comes from an int, so only digits and a sign can reach the SQL text.
			string sTranCode = "21, 22, 25";
			if (tranCode > 0)
			{
				sTranCode = tranCode.ToString();
			}
			try
			{
				if (tranCode == 11 && _currentService.HasModKey("WH_DM2_TRANSFERS"))
				{
					_ = (await _dataService.ExecuteDecimalAsync("SELECT PurchaseUMConvFctr FROM CI_Item where Companycode and ItemCode = ?")) <= 0m;
				}
				// An empty result leaves the new empty list in place. Errors are written to the
				// console, and the method returns an empty list rather than throwing.
				List<BinLookup> bins = await _dataService.QueryString<BinLookup>($"select BinLocation as BinID, SUM(Qty) AS QtyCollected from PopulateMaster\r\n                                                where  CompanyCode = ? and Itemcode = ? AND BCTransactionCode IN ({sTranCode}) and WarehouseCode = ? and (Processing > 0 and Processing <> 2)\r\n                                                group by BinLocation", companyCode, itemCode, warehouseCode).ConfigureAwait(continueOnCapturedContext: false);
				if (bins.Any())
				{
					response = bins;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error in GetBinQtyCollected : {0}", ex.Message);
			}
			return response;
		}

		/// <summary>
		/// Sums the quantity ordered per bin for this sales order only. When a line key is given, a
		/// LineKey filter is added to the SQL and the key is appended after the four base
		/// arguments, so the placeholders stay in order.
		/// </summary>
		public async Task<List<BinQtyAllocated>> GetBinQtyAllocated4SO(string companyCode, string warehouseCode, string salesOrderNo, string itemCode, string linekey = "")
		{
			List<BinQtyAllocated> response = new List<BinQtyAllocated>();
			string sLineKey = string.Empty;
			List<object> args = new List<object> { companyCode, warehouseCode, itemCode, $"{salesOrderNo}||{companyCode}" };
			if (!linekey.IsNullOrEmpty())
			{
				sLineKey = " and LineKey = ? ";
				args.Add(linekey);
			}
			try
			{
				List<BinQtyAllocated> results = await _dataService.QueryString<BinQtyAllocated>($"select BinLocation as BinID, sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and SalesOrderNo = ? {sLineKey} group by BinLocation", args.ToArray()).ConfigureAwait(continueOnCapturedContext: false);
				if (results.Any())
				{
					// The projection is only there for its side effect: each row's QtyOnHand is
					// set to its QtyAllocated. The list it builds is thrown away, and the updated
					// rows are returned.
					results.Select((BinQtyAllocated l) => {
						l.QtyOnHand = l.QtyAllocated;
						return l;
					}).ToList();
					response = results;
				}
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Aliases the per-bin sum as QtyOnHand, so for every order except this one the allocated
		/// quantity arrives in the on-hand field.
		/// </summary>
		public async Task<List<BinQtyAllocated>> GetBinQtyAllocated4DiffSO(string companyCode, string warehouseCode, string salesOrderNo, string itemCode)
		{
			List<BinQtyAllocated> response = new List<BinQtyAllocated>();
			try
			{
				List<BinQtyAllocated> results = await _dataService.QueryString<BinQtyAllocated>("select BinLocation as BinId, SUM(QuantityOrdered) AS QtyOnHand from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and SalesOrderNo <> ? group by BinLocation", companyCode, warehouseCode, itemCode, $"{salesOrderNo}||{companyCode}").ConfigureAwait(continueOnCapturedContext: false);
				if (results.Any())
				{
					response = results;
				}
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Overload for a single bin that returns one summed quantity across all other sales
		/// orders, or zero if the query throws.
		/// </summary>
		public async Task<decimal> GetBinQtyAllocated4DiffSO(string companyCode, string warehouseCode, string salesOrderNo, string itemCode, string binCode)
		{
			decimal response = 0m;
			try
			{
				return await _dataService.ExecuteDecimalAsync("select sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and BinLocation = ? and ItemCode = ? and SalesOrderNo <> ?", companyCode, warehouseCode, binCode, itemCode, $"{salesOrderNo}||{companyCode}").ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Allocated quantity of one lot or serial number on other sales orders. A null or empty
		/// bin code sums across all bins; otherwise only that bin is counted.
		/// </summary>
		public async Task<decimal> GetLotSnQtyAllocated4DiffSO(string companyCode, string warehouseCode, string salesOrderNo, string binCode, string itemCode, string lotSerialNo)
		{
			decimal response = 0m;
			try
			{
				if (binCode.IsNullOrEmpty())
				{
					response = await _dataService.ExecuteDecimalAsync("select sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and SalesOrderNo <> ? and LotSerialNo = ?", companyCode, warehouseCode, itemCode, $"{salesOrderNo}||{companyCode}", lotSerialNo).ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					response = await _dataService.ExecuteDecimalAsync("select sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and BinLocation = ?  and SalesOrderNo <> ? and LotSerialNo = ?", companyCode, warehouseCode, itemCode, binCode, $"{salesOrderNo}||{companyCode}", lotSerialNo).ConfigureAwait(continueOnCapturedContext: false);
				}
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Per-lot totals allocated to other sales orders, optionally limited to one bin; the
		/// result is empty when nothing matches or the query fails.
		/// </summary>
		public async Task<List<UtilLotSnLookup>> GetLotSnQtyAllocated4DiffSO(string companyCode, string warehouseCode, string salesOrderNo, string binCode, string itemCode)
		{
			List<UtilLotSnLookup> response = new List<UtilLotSnLookup>();
			try
			{
				List<UtilLotSnLookup> results;
				if (binCode.IsNullOrEmpty())
				{
					results = await _dataService.QueryString<UtilLotSnLookup>("select LotSerialNo, sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and SalesOrderNo <> ? group by LotSerialNo", companyCode, warehouseCode, itemCode, $"{salesOrderNo}||{companyCode}").ConfigureAwait(continueOnCapturedContext: false);
					if (results.Any())
					{
						response = results;
					}
				}
				else
				{
					List<UtilLotSnLookup> qty = await _dataService.QueryString<UtilLotSnLookup>("select LotSerialNo, sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and BinLocation = ?  and SalesOrderNo <> ? group by LotSerialNo", companyCode, warehouseCode, itemCode, binCode, $"{salesOrderNo}||{companyCode}").ConfigureAwait(continueOnCapturedContext: false);
					if (qty.Any())
					{
						response = qty;
					}
				}
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Mirror of the per-lot query above, but it counts only this sales order's own
		/// allocations, optionally within one bin.
		/// </summary>
		public async Task<List<UtilLotSnLookup>> GetLotSnQtyAllocated4SO(string companyCode, string warehouseCode, string salesOrderNo, string binCode, string itemCode)
		{
			List<UtilLotSnLookup> response = new List<UtilLotSnLookup>();
			try
			{
				List<UtilLotSnLookup> results;
				if (binCode.IsNullOrEmpty())
				{
					results = await _dataService.QueryString<UtilLotSnLookup>("select LotSerialNo, sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and SalesOrderNo = ? group by LotSerialNo", companyCode, warehouseCode, itemCode, $"{salesOrderNo}||{companyCode}").ConfigureAwait(continueOnCapturedContext: false);
					if (results.Any())
					{
						response = results;
					}
				}
				else
				{
					List<UtilLotSnLookup> qty = await _dataService.QueryString<UtilLotSnLookup>("select LotSerialNo, sum(QuantityOrdered) as QtyAllocated from OrderTierDist where CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and BinLocation = ?  and SalesOrderNo = ? group by LotSerialNo", companyCode, warehouseCode, itemCode, binCode, $"{salesOrderNo}||{companyCode}").ConfigureAwait(continueOnCapturedContext: false);
					if (qty.Any())
					{
						response = qty;
					}
				}
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Sums collected quantity per lot or serial number for one item in a bin. Rows with a null
		/// bin also count, and only rows with a positive Processing value are included.
		/// </summary>
		public async Task<List<LotSnLookup>> GetLotSerialQtyCollected(string companyCode, string warehouseCode, string itemCode, string binCode, int tranCode, string orderNo)
		{
			List<LotSnLookup> response = new List<LotSnLookup>();
			try
			{
				string sOrder = string.Empty;
				string sTranCode = $"{tranCode}";
				List<object> args = new List<object> { companyCode, warehouseCode, itemCode, binCode };
				switch (tranCode)
				{
				case 21:
				case 22:
					// A code of 21 or 22 widens the filter to the same group of 21, 22 and 25 used
					// for bins, so both codes see each other's collections.
					sTranCode = $"{22},{21},{25}";
					break;
				// For purchase orders the query is also limited to the given order number. Its
				// argument is added after the bin so that it lines up with the trailing
				// placeholder.
				case (int)ExtensionMethods.TransactionCode.PurchaseOrder:
					sOrder = " AND PurchaseOrderNo = ? ";
					args.Add(orderNo);
					break;
				}
				List<LotSnLookup> lots = await _dataService.QueryString<LotSnLookup>($"select LotSn as LotSerialNo, sum(Qty) as QtyOnHand from PopulateMaster where BCTransactionCode in ({sTranCode}) and CompanyCode = ? and WarehouseCode = ? and ItemCode = ? and (BinLocation = ? or BinLocation is null) and Processing > 0 {sOrder} group by LotSn", args.ToArray()).ConfigureAwait(continueOnCapturedContext: false);
				if (lots.Any())
				{
					response = lots;
				}
			}
			catch (Exception)
			{
			}
			return response;
		}

		/// <summary>
		/// Totals collected quantity per order line for one transaction code. OrderNo is matched
		/// against the plain order number, without the company suffix.
		/// </summary>
		public async Task<List<SOItemLines>> GetQtyCollected4SO(string companyCode, string salesOrderNo, int tranCode)
		{
			List<SOItemLines> response = new List<SOItemLines>();
			try
			{
				List<SOItemLines> lstPopulate = await _dataService.QueryString<SOItemLines>("select sum(Qty) as QuantityShipped, LineKey from PopulateMaster where CompanyCode = ? and OrderNo = ? and BCTransactionCode = ? group by LineKey", companyCode, salesOrderNo, tranCode).ConfigureAwait(continueOnCapturedContext: false);
				if (lstPopulate.Any())
				{
					response = lstPopulate;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("GetQtyCollected4SO errp: {0}", ex.Message);
			}
			return response;
		}

		/// <summary>
		/// Builds the list of sales order lines still left to ship, after deducting quantities
		/// already collected on the device.
		/// </summary>
		public async Task<Lookup<UnresolvedLine>> GetUnresolvedLines(string companyCode, string salesOrderNo, int tranCode, string sortColumn = null)
		{
			Lookup<UnresolvedLine> response = new Lookup<UnresolvedLine>();
			string strIncludeSmartPartNo = ", '' AS SmartPartNo ";
			string strShowChargePartItems = string.Empty;
			try
			{
				// With the job-ops key, lines whose charge-part flag is 'B' are hidden and the
				// real smart-part number is selected; without it, SmartPartNo is an empty string.
				if (_deviceService.HasModKey("WH_JOB_OPS"))
				{
					strShowChargePartItems = $" AND (UDF_JT158_WTChargePart <> 'B' OR UDF_JT158_WTChargePart IS NULL)";
					strIncludeSmartPartNo = ", UDF_JT158_WTSmartPart AS SmartPartNo ";
				}
				string sqlString = $"SELECT LineKey, ItemCode, (QuantityOrdered-QuantityShipped) as QtyLeft2Ship, QuantityOrdered as QtyOrdered, QuantityBackordered as QtyBackordered, QuantityShipped as QtyShipped, ItemCodeDesc as ItemDescription, SalesKitLineKey, ExplodedKitItem, Warehousecode {strIncludeSmartPartNo} \r\n                                                    FROM SalesOrderItem WHERE SalesOrderItem.CompanyCode = ? and SalesOrderItem.SalesOrderNo = ? AND ((QuantityOrdered-QuantityShipped) > 0) {strShowChargePartItems}";
				// The sort column is placed straight into ORDER BY, so it is used only after being
				// confirmed as a field on Item. The joined form needs table prefixes and a GROUP
				// BY.
				if (!string.IsNullOrEmpty(sortColumn) && await _dataService.UDFFieldExists(sortColumn, "Item"))
				{
					sqlString = $"SELECT LineKey, SalesOrderItem.ItemCode, (QuantityOrdered-QuantityShipped) as QtyLeft2Ship, QuantityOrdered as QtyOrdered, QuantityBackordered as QtyBackordered, QuantityShipped as QtyShipped, SalesOrderItem.ItemCodeDesc as ItemDescription, SalesOrderItem.SalesKitLineKey, ExplodedKitItem , SalesOrderItem.WarehouseCode {strIncludeSmartPartNo}\r\n                                                    FROM SalesOrderItem LEFT JOIN Item ON SalesOrderItem.ItemCode = Item.ItemCode WHERE SalesOrderItem.CompanyCode = ? and SalesOrderItem.SalesOrderNo =?  and ((QuantityOrdered-QuantityShipped) > 0) {strShowChargePartItems} \r\n                                                    GROUP BY LineKey, SalesOrderItem.ItemCode, QuantityOrdered, QuantityBackordered, QuantityShipped, SalesOrderItem.ItemCodeDesc, SalesOrderItem.SalesKitLineKey, ExplodedKitItem , SalesOrderItem.WarehouseCode order by {sortColumn}";
				}
				if (_deviceService.HasModKey("WH_CONSIDER_SO_BACKORDERS"))
				{
					// Text replacement on the finished SQL makes backorders count as resolved in
					// both the selected remaining quantity and the filter. For example, ordered
					// 10, shipped 3 and backordered 2 gives 5 left instead of 7.
					sqlString = sqlString.Replace("(QuantityOrdered-QuantityShipped)", "(QuantityOrdered-(QuantityShipped+QuantityBackordered))");
				}
				List<UnresolvedLine> lstLines = await _dataService.QueryString<UnresolvedLine>(sqlString, companyCode, $"{salesOrderNo}||{companyCode}").ConfigureAwait(continueOnCapturedContext: false);
				if (lstLines.Any())
				{
					List<SOItemLines> collected = await GetQtyCollected4SO(companyCode, salesOrderNo, tranCode).ConfigureAwait(continueOnCapturedContext: false);
					if (collected.Any())
					{
						// Matched by LineKey, the collected quantity is moved from remaining to
						// shipped. For example, ordered 10, shipped 3 and collected 4 gives
						// QtyLeft2Ship 7 − 4 = 3 and QtyShipped 3 + 4 = 7.
						lstLines.ForEach(delegate(UnresolvedLine line)
						{
							if (collected.Any((SOItemLines c) => c.LineKey == line.LineKey))
							{
								line.QtyLeft2Ship -= collected.FirstOrDefault((SOItemLines c) => c.LineKey == line.LineKey).QuantityShipped;
								line.QtyShipped += collected.FirstOrDefault((SOItemLines c) => c.LineKey == line.LineKey).QuantityShipped;
							}
						});
					}
					if (_deviceService.HasModKey("WH_CONSIDER_SO_BACKORDERS"))
					{
						// Under the backorder key, backordered quantity was already subtracted in
						// SQL, so it is cleared here; the Select is used only to change each line.
						lstLines.Select((UnresolvedLine l) => {
							l.QtyBackordered = 0m;
							return l;
						}).ToList();
					}
					else
					{
						// Without that key, lines fully covered once collection is counted are
						// dropped. In the example above, 10 − 7 = 3 keeps the line, while
						// collecting 7 would give 0 and remove it.
						lstLines.RemoveAll((UnresolvedLine zeroqty) => zeroqty.QtyOrdered - zeroqty.QtyShipped <= 0m);
					}
					response.RecordList = lstLines;
				}
			}
			catch (Exception ex)
			{
				// A failure leaves RecordList unset and reports the exception message in
				// ErrorDescription rather than throwing.
				response.ErrorDescription = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// Recursively totals on-hand quantity of the item on every pallet linked to the given
		/// pallet, at any depth. For example, children A (5) and B (3), where A has child C (2),
		/// give 5 + 2 + 3 = 10. Unlike the other methods, this one catches nothing.
		/// </summary>
		public async Task<decimal> GetTrueChildPalletCount(string companyCode, string palletId, string itemCode, string warehouseCode)
		{
			decimal response = 0m;
			List<PalletItemLookup> lstQtyPallet = await _dataService.QueryString<PalletItemLookup>("select QuantityOnHand, ItemLotSerial.PalletId From ItemLotSerial INNER JOIN Pallet ON ItemLotSerial.PalletId=Pallet.PalletId AND ItemLotSerial.WarehouseCode=Pallet.WarehouseCode where ItemLotSerial.CompanyCode = ? and  Pallet.ToPalletIDLink = ? AND ItemLotSerial.ItemCode = ? AND ItemLotSerial.WarehouseCode = ?", companyCode, palletId, itemCode, warehouseCode).ConfigureAwait(continueOnCapturedContext: false);
			if (lstQtyPallet.Any())
			{
				await lstQtyPallet.ForEachAsync(async delegate(PalletItemLookup l)
				{
					response += l.QuantityOnHand;
					// The running total is copied before the recursive call is awaited. After the
					// await, the child total is added to that copy, not to the field as it then
					// stands.
					decimal current = response;
					decimal childCount = await GetTrueChildPalletCount(companyCode, l.PalletId, itemCode, warehouseCode).ConfigureAwait(continueOnCapturedContext: false);
					response = current + childCount;
				});
			}
			return response;
		}
	}
}
