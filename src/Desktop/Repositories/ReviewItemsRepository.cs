/*
 * Holds one shared list of scanned lines and offers two collapsed views of it, each rebuilt on
 * demand. Callers load or replace the list through Items. Every read of ItemsGrouped or
 * ItemsGroupedLineKey groups the current list afresh, sums TransactionQuantity within each group
 * and records in LineCount how many lines went into it. The two views differ in which fields
 * decide that lines belong together: the first keeps lines apart by line key, lot/serial, header,
 * work ticket and employee fields, while the second ignores those and keys on SOLineSyncKey
 * instead. In both views a group made of exactly one line is matched back to that line, so it
 * keeps the line's ID and keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop.Repositories
{
    /// <summary>
    /// Static, so every caller in the process reads and writes the same list; nothing here resets
    /// it between uses.
    /// </summary>
    public static class ReviewItemsRepository
    {
        private static string _searchText = string.Empty;
        private static BindingServiceScopeEnum _reviewFilterEnum = BindingServiceScopeEnum.Code;


        private static System.Collections.ObjectModel.ObservableCollection<ReviewLookupItem> _itemsCollection = new System.Collections.ObjectModel.ObservableCollection<ReviewLookupItem>();
        private static System.Collections.ObjectModel.ObservableCollection<DelItemLookupFull> _itemsGroupedCollection = new System.Collections.ObjectModel.ObservableCollection<DelItemLookupFull>();


        /// <summary>
        /// Backing list for Items and the only input to both grouped views; it starts empty, so
        /// either view returns an empty list until lines are added or a list is assigned.
        /// </summary>
        private static IList<DelItemLookupFull> _items = new List<DelItemLookupFull>();

        /// <summary>
        /// The getter hands out the live list rather than a copy, so adding or removing lines
        /// through it changes what the next grouped read sees.
        /// </summary>
        public static IList<DelItemLookupFull> Items
        {
            get { return _items; }
            // Replaces the reference outright; assigning null makes both grouped getters throw,
            // because Enumerable.GroupBy rejects a null source.
            set { _items = value; }
        }

        /// <summary>
        /// Computed on every read, so two reads return separate lists, and their merged rows carry
        /// different IDs; changes made to the returned rows are not written back to Items.
        /// </summary>
        public static IList<DelItemLookupFull> ItemsGrouped
        {
            get
            {
                // Lines fall into one group only when every field in this anonymous key is equal
                // under each property's default equality, so strings compare case-sensitively and
                // null matches null. Fields outside the key, such as SOScanTierDistKey, DetailKey
                // and SOLineSyncKey, are not projected, so merged rows leave them unset. For
                // example, three lines equal in all key fields with quantities 2, 3 and 5 become
                // one row with TransactionQuantity 10, LineCount 3 and a new GUID as ID. A field
                // added to the key must also be added to the projection and to the match below.
                var groupedItems = _items.GroupBy(i => new { i.ItemCode, i.AlternateItemCode, i.LineKey, i.AlternateBinLocation, i.BinLocation, i.LotSerialNo, i.CompanyCode, i.ItemDescription, i.TransactionUnitOfMeasure, i.Valuation, i.WarehouseCode, i.ToWarehouseCode, i.SalesOrderNo, i.PurchaseOrderNo, i.SOInvoiceNo, i.BatchNo, i.JobNo, i.CostCode, i.GLAcc, i.PalletID, i.BillNo, i.Revision, i.Options, i.PackageNo, i.RMANo, i.ReasonCode, i.PutAwayListNo, i.PalletType, i.TotalCost, i.AliasQty, i.MultiBinDisabled, i.CountCardNo, i.ScheduleNo, i.HeaderKey, i.VendorLot, i.VendorExpDate, i.WorkTicketNo, i.WorkTicketStep, i.IsCompleted, i.CostMethod, i.UserId, i.EmployeeNo, i.EmployeeName, i.IsScrap}).Select(g =>
                                                                                          new DelItemLookupFull
                                                                                          {
                                                                                              ItemCode = g.Key.ItemCode,
                                                                                              LineKey = g.Key.LineKey,
                                                                                              ItemDescription = g.Key.ItemDescription,
                                                                                              TransactionQuantity = g.Sum(s => s.TransactionQuantity),
                                                                                              AlternateBinLocation = g.Key.AlternateBinLocation,
                                                                                              AlternateItemCode = g.Key.AlternateItemCode,
                                                                                              BinLocation = g.Key.BinLocation,
                                                                                              LotSerialNo = g.Key.LotSerialNo,
                                                                                              CompanyCode = g.Key.CompanyCode,
                                                                                              TransactionUnitOfMeasure = g.Key.TransactionUnitOfMeasure,
                                                                                              Valuation = g.Key.Valuation,
                                                                                              WarehouseCode = g.Key.WarehouseCode,
                                                                                              ToWarehouseCode = g.Key.ToWarehouseCode,
                                                                                              SalesOrderNo = g.Key.SalesOrderNo,
                                                                                              PurchaseOrderNo = g.Key.PurchaseOrderNo,
                                                                                              BatchNo = g.Key.BatchNo,
                                                                                              JobNo = g.Key.JobNo,
                                                                                              CostCode = g.Key.CostCode,
                                                                                              GLAcc = g.Key.GLAcc,
                                                                                              PalletID = g.Key.PalletID,
                                                                                              SOInvoiceNo = g.Key.SOInvoiceNo,
                                                                                              BillNo = g.Key.BillNo,
                                                                                              Revision = g.Key.Revision,
                                                                                              Options = g.Key.Options,
                                                                                              PackageNo = g.Key.PackageNo,
                                                                                              RMANo = g.Key.RMANo,
                                                                                              ReasonCode = g.Key.ReasonCode,
                                                                                              PutAwayListNo = g.Key.PutAwayListNo,
                                                                                              PalletType = g.Key.PalletType,
                                                                                              ID = Guid.NewGuid().ToString(),
                                                                                              LineCount = g.Count(),
                                                                                              TotalCost = g.Key.TotalCost,
                                                                                              AliasQty = g.Key.AliasQty,
                                                                                              MultiBinDisabled = g.Key.MultiBinDisabled,
                                                                                              CountCardNo = g.Key.CountCardNo,
                                                                                              ScheduleNo = g.Key.ScheduleNo,
                                                                                              HeaderKey = g.Key.HeaderKey,
                                                                                              VendorLot = g.Key.VendorLot,
                                                                                              VendorExpDate = g.Key.VendorExpDate,
                                                                                              WorkTicketNo = g.Key.WorkTicketNo,
                                                                                              WorkTicketStep = g.Key.WorkTicketStep,
                                                                                              IsCompleted = g.Key.IsCompleted,
                                                                                              CostMethod = g.Key.CostMethod,
                                                                                              UserId = g.Key.UserId,
                                                                                              EmployeeNo = g.Key.EmployeeNo,
                                                                                              EmployeeName = g.Key.EmployeeName,
                                                                                              IsScrap = g.Key.IsScrap
                                                                                          }).ToList();
                // Only single-line groups are tied back to their source, because a merged row
                // stands for several lines and no single line's ID or keys would describe it. A
                // line whose key values occur nowhere else in Items lands here with LineCount 1.
                foreach (var item in groupedItems.Where(i => i.LineCount == 1))
                {
                    // This predicate compares exactly the fields the key groups on, so for a group
                    // of one it finds that group's only source line. If a field were added to the
                    // key but not here, the looser test could return another line that differs
                    // only in that field, and the wrong ID and keys would be copied.
                    var itemToUpdate = _items.FirstOrDefault(i => Equals(i.ItemCode, item.ItemCode)
                                              && Equals(i.AlternateItemCode, item.AlternateItemCode)
                                              && Equals(i.LineKey, item.LineKey)
                                              && Equals(i.AlternateBinLocation, item.AlternateBinLocation)
                                              && Equals(i.BinLocation, item.BinLocation)
                                              && Equals(i.LotSerialNo, item.LotSerialNo)
                                              && Equals(i.CompanyCode, item.CompanyCode)
                                              && Equals(i.ItemDescription, item.ItemDescription)
                                              && Equals(i.TransactionUnitOfMeasure, item.TransactionUnitOfMeasure)
                                              && Equals(i.Valuation, item.Valuation)
                                              && Equals(i.WarehouseCode, item.WarehouseCode)
                                              && Equals(i.ToWarehouseCode, item.ToWarehouseCode)
                                              && Equals(i.SalesOrderNo, item.SalesOrderNo)
                                              && Equals(i.PurchaseOrderNo, item.PurchaseOrderNo)
                                              && Equals(i.SOInvoiceNo, item.SOInvoiceNo)
                                              && Equals(i.BatchNo, item.BatchNo)
                                              && Equals(i.JobNo, item.JobNo)
                                              && Equals(i.CostCode, item.CostCode)
                                              && Equals(i.GLAcc, item.GLAcc)
                                              && Equals(i.PalletID, item.PalletID)
                                              && Equals(i.BillNo, item.BillNo)
                                              && Equals(i.Revision, item.Revision)
                                              && Equals(i.Options, item.Options)
                                              && Equals(i.PackageNo, item.PackageNo)
                                              && Equals(i.RMANo, item.RMANo)
                                              && Equals(i.ReasonCode, item.ReasonCode)
                                              && Equals(i.PutAwayListNo, item.PutAwayListNo)
                                              && Equals(i.PalletType, item.PalletType)
                                              && Equals(i.MultiBinDisabled, item.MultiBinDisabled)
                                              && Equals(i.HeaderKey, item.HeaderKey)
                                              && Equals(i.TotalCost, item.TotalCost)
                                              && Equals(i.CountCardNo, item.CountCardNo)
                                              && Equals(i.AliasQty, item.AliasQty)
                                              && Equals(i.ScheduleNo, item.ScheduleNo)
                                              && Equals(i.VendorLot, item.VendorLot)
                                              && Equals(i.VendorExpDate, item.VendorExpDate)
                                              && Equals(i.WorkTicketNo, item.WorkTicketNo)
                                              && Equals(i.WorkTicketStep, item.WorkTicketStep)
                                              && Equals(i.IsCompleted, item.IsCompleted)
                                              && Equals(i.CostMethod, item.CostMethod)
                                              && Equals(i.UserId, item.UserId)
                                              && Equals(i.EmployeeNo, item.EmployeeNo)
                                              && Equals(i.EmployeeName, item.EmployeeName)
                                              && Equals(i.IsScrap, item.IsScrap)); ;
                    // A miss would leave the row with its fresh GUID and no copied keys; with the
                    // predicate matching the key, a single-line group is expected to find its
                    // line.
                    if (itemToUpdate != null)
                    {
                        // Taking the source line's ID keeps an unmerged row's ID the same on every
                        // read, unlike merged rows, whose GUID changes each time the property is
                        // read.
                        item.ID = itemToUpdate.ID;
                        // LotSerialNo and HeaderKey are key fields in this view, so these two
                        // assignments carry the same values the projection already set.
                        item.LotSerialNo = itemToUpdate.LotSerialNo;
                        // SOScanTierDistKey, SOLineSyncKey and DetailKey are neither in the key
                        // nor in the projection, so this copy is the only way they reach a grouped
                        // row, and only single-line rows receive them.
                        item.SOScanTierDistKey = itemToUpdate.SOScanTierDistKey;
                        item.SOLineSyncKey = itemToUpdate.SOLineSyncKey;
                        item.DetailKey = itemToUpdate.DetailKey;
                        item.HeaderKey = itemToUpdate.HeaderKey;
                    }
                }
                // Groups appear in the order their first line occurs in Items, as GroupBy
                // preserves. The list mixes merged rows with LineCount above 1 and single rows
                // that carry their source line's identity.
                return groupedItems;
            }
        }

        /// <summary>
        /// A coarser view, returned as a concrete List. Lines that differ only in fields left out
        /// of this key collapse into one row.
        /// </summary>
        public static List<DelItemLookupFull> ItemsGroupedLineKey
        {
            get
            {
                // Compared with ItemsGrouped, this key adds SOLineSyncKey and drops LineKey,
                // LotSerialNo, CountCardNo, ScheduleNo, HeaderKey, the vendor, work ticket, user
                // and employee fields, IsCompleted, CostMethod and IsScrap. Lines of one sync key
                // and bin therefore merge across lots. For example, two lines equal in these
                // fields, lot A with quantity 4 and lot B with quantity 6, give one row with
                // TransactionQuantity 10, LineCount 2, a new GUID and no LotSerialNo, LineKey or
                // HeaderKey, since none of those are projected.
                var groupedItems = _items.GroupBy(i => new { i.ItemCode, i.AlternateItemCode, i.AlternateBinLocation, i.BinLocation, i.CompanyCode, i.ItemDescription, i.TransactionUnitOfMeasure, i.Valuation, i.WarehouseCode, i.ToWarehouseCode, i.SalesOrderNo, i.PurchaseOrderNo, i.SOInvoiceNo, i.BatchNo, i.JobNo, i.CostCode, i.GLAcc, i.PalletID, i.BillNo, i.Revision, i.Options, i.PackageNo, i.RMANo, i.ReasonCode, i.PutAwayListNo, i.PalletType, i.TotalCost, i.AliasQty, i.MultiBinDisabled, i.SOLineSyncKey }).Select(g =>
                                                                                          new DelItemLookupFull
                                                                                          {
                                                                                              ItemCode = g.Key.ItemCode,
                                                                                              AlternateItemCode = g.Key.AlternateItemCode,
                                                                                              ItemDescription = g.Key.ItemDescription,
                                                                                              TransactionQuantity = g.Sum(s => s.TransactionQuantity),
                                                                                              AlternateBinLocation = g.Key.AlternateBinLocation,
                                                                                              BinLocation = g.Key.BinLocation,
         
                                                                                              CompanyCode = g.Key.CompanyCode,
                                                                                              TransactionUnitOfMeasure = g.Key.TransactionUnitOfMeasure,
                                                                                              Valuation = g.Key.Valuation,
                                                                                              WarehouseCode = g.Key.WarehouseCode,
                                                                                              ToWarehouseCode = g.Key.ToWarehouseCode,
                                                                                              SalesOrderNo = g.Key.SalesOrderNo,
                                                                                              PurchaseOrderNo = g.Key.PurchaseOrderNo,
                                                                                              BatchNo = g.Key.BatchNo,
                                                                                              JobNo = g.Key.JobNo,
                                                                                              CostCode = g.Key.CostCode,
                                                                                              GLAcc = g.Key.GLAcc,
                                                                                              PalletID = g.Key.PalletID,
                                                                                              SOInvoiceNo = g.Key.SOInvoiceNo,
                                                                                              BillNo = g.Key.BillNo,
                                                                                              Revision = g.Key.Revision,
                                                                                              Options = g.Key.Options,
                                                                                              PackageNo = g.Key.PackageNo,
                                                                                              RMANo = g.Key.RMANo,
                                                                                              ReasonCode = g.Key.ReasonCode,
                                                                                              PutAwayListNo = g.Key.PutAwayListNo,
                                                                                              PalletType = g.Key.PalletType,
                                                                                              ID = Guid.NewGuid().ToString(),
                                                                                              LineCount = g.Count(),
                                                                                              TotalCost = g.Key.TotalCost,
                                                                                              AliasQty = g.Key.AliasQty,
                                                                                              MultiBinDisabled = g.Key.MultiBinDisabled,
                                                                                              SOLineSyncKey = g.Key.SOLineSyncKey,
                                                                                          }).ToList();
                // As in ItemsGrouped, only rows built from exactly one line are tied back to that
                // line; merged rows keep their fresh GUID and unset keys.
                foreach (var item in groupedItems.Where(i => i.LineCount == 1))
                {
                    // Tests the same fields this view's key groups on, in a different order, which
                    // does not change the result of an all-of-them test. It must stay in step with
                    // the key above, or a single row could borrow another line's ID and keys.
                    var itemToUpdate = _items.FirstOrDefault(i => Equals(i.ItemCode, item.ItemCode)
                                              && Equals(i.AlternateItemCode, item.AlternateItemCode)
                                              && Equals(i.AlternateBinLocation, item.AlternateBinLocation)
                                              && Equals(i.BinLocation, item.BinLocation)
                                              && Equals(i.CompanyCode, item.CompanyCode)
                                              && Equals(i.ItemDescription, item.ItemDescription)
                                              && Equals(i.TransactionUnitOfMeasure, item.TransactionUnitOfMeasure)
                                              && Equals(i.Valuation, item.Valuation)
                                              && Equals(i.WarehouseCode, item.WarehouseCode)
                                              && Equals(i.ToWarehouseCode, item.ToWarehouseCode)
                                              && Equals(i.SalesOrderNo, item.SalesOrderNo)
                                              && Equals(i.PurchaseOrderNo, item.PurchaseOrderNo)
                                              && Equals(i.SOInvoiceNo, item.SOInvoiceNo)
                                              && Equals(i.BatchNo, item.BatchNo)
                                              && Equals(i.JobNo, item.JobNo)
                                              && Equals(i.CostCode, item.CostCode)
                                              && Equals(i.GLAcc, item.GLAcc)
                                              && Equals(i.PalletID, item.PalletID)
                                              && Equals(i.BillNo, item.BillNo)
                                              && Equals(i.Revision, item.Revision)
                                              && Equals(i.Options, item.Options)
                                              && Equals(i.PackageNo, item.PackageNo)
                                              && Equals(i.RMANo, item.RMANo)
                                              && Equals(i.ReasonCode, item.ReasonCode)
                                              && Equals(i.PutAwayListNo, item.PutAwayListNo)
                                              && Equals(i.PalletType, item.PalletType)
                                              && Equals(i.MultiBinDisabled, item.MultiBinDisabled)
                                              && Equals(i.TotalCost, item.TotalCost)
                                              && Equals(i.SOLineSyncKey, item.SOLineSyncKey)
                                              && Equals(i.AliasQty, item.AliasQty)
                                             ); ;
                    // On a match, the single row gains fields this projection never sets.
                    if (itemToUpdate != null)
                    {
                        // Keeps the source ID, so an unmerged row stays stable across reads while
                        // merged rows get a new GUID each time.
                        item.ID = itemToUpdate.ID;
                        // LotSerialNo, HeaderKey, DetailKey and SOScanTierDistKey are not key
                        // fields in this view, so only single-line rows show them; merged rows,
                        // which may span several lots, leave them unset.
                        item.LotSerialNo = itemToUpdate.LotSerialNo;
                        item.SOScanTierDistKey = itemToUpdate.SOScanTierDistKey;
                        // SOLineSyncKey is a key field here and was already projected, so this
                        // assignment leaves its value unchanged.
                        item.SOLineSyncKey = itemToUpdate.SOLineSyncKey;
                        item.DetailKey = itemToUpdate.DetailKey;
                        item.HeaderKey = itemToUpdate.HeaderKey;
                    }
                }
                // As with ItemsGrouped, each read builds a fresh list, and editing its rows does
                // not touch Items.
                return groupedItems;
            }
        }
    }
}
