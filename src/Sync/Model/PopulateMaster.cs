/*
 * Maps one transaction line captured offline to the PopulateMaster SQLite table. The row carries
 * what posting needs: the company, the warehouses, the item and its quantity, the bin, lot, order
 * and pallet references, and the user and batch.
 */
using System;
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A transaction line collected offline, queued in the PopulateMaster table until the
    /// background sync uploads it. Processing 1 or 2 means queued; after upload it is negated.
    /// BCTransactionCode holds the transaction kind, MethodName the server method that posts it.
    /// </summary>
    public class PopulateMaster : IBusinessEntity
    {
        /// <summary>
        /// ID is 0 on a new object until the SQLite insert fills it, because of AutoIncrement, so
        /// it cannot identify a line before the line is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string CompanyCode { get; set; }
        /// <summary>
        /// A line posted straight away is stored with ProcessStatusENUM.PostingToMiddleWare (2), so
        /// it waits here like any other queued line until the upload negates it to -2.
        /// </summary>
        public int Processing { get; set; }
        public int BCTransactionCode { get; set; }
        public string MethodName { get; set; }
        public string PopulateItemType { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime Date { get; set; }
        public string MasUserId { get; set; }
        public string UserID { get; set; }
        public string BatchNo { get; set; }
        public string BatchComment { get; set; }
        public string Comment { get; set; }
        public string WarehouseCode { get; set; }
        public string ToWarehouseCode { get; set; }
        public string ItemCode { get; set; }
        public string ItemCodeDesc { get; set; }
        public string AliasItem { get; set; }
        public string Valuation { get; set; }
        public string UOM { get; set; }
        public decimal Qty { get; set; }
        public string BinLocation { get; set; }
        public string AltBinLocation { get; set; }
        public string LotSN { get; set; }
        public string OrderNo { get; set; }
        public string PurchaseOrderNo { get; set; }
        public string LineKey { get; set; }
        public string PalletID { get; set; }
        public string PalletType { get; set; }
        public string PackageNo { get; set; }
        public string BillComplete { get; set; }
        public decimal QuantityShipped { get; set; }
        public string MD_Hdr_S1 { get; set; }
        public string MD_Dist_S1 { get; set; }
        public string MD_Dist_S5 { get; set; }
        public string UDF_1 { get; set; }
        public string UDF_2 { get; set; }
        public string UDF_10 { get; set; }
    }
}
