/*
 * Answers whether batch entry is switched on for each transaction area by searching a shared list
 * of batch settings for the current company. The list is filled from outside through Items. Each
 * flag property runs a fresh lookup by module code and batch type on every read, so it follows
 * later changes to Items or to the current company. A flag reads false when no entry matches.
 */
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using System.Collections.Generic;
using System.Linq;

namespace Evtetro.WMS.Desktop.Repositories
{
    public static class BatchSettingsRepository
    {
        /// <summary>
        /// Starts empty, so every flag reads false until Items is assigned.
        /// </summary>
        private static List<BatchNumber> _batchSettings = new List<BatchNumber>();
        /// <summary>
        /// The getter hands out the live list, not a copy, and the setter replaces it wholesale;
        /// after setting null, every flag read throws inside FirstOrDefault.
        /// </summary>
        public static List<BatchNumber> Items
        {
            get { return _batchSettings; }
            set { _batchSettings = value; }
        }
        public static bool BatchEnabledForInventory
        {
            get
            {
                // Passes no batch type, so the default "01" is used.
                var batch = FindBatchBatchNumber("I/M");
                return (batch != null && batch.EnableBatchEntry);
            }

        }

        public static bool BatchEnabledForPurchaseOrderReceiptEntry
        {
            get
            {
                var batch = FindBatchBatchNumber("P/O");

                return (batch != null && batch.EnableBatchEntry);
            }

        }

        public static bool BatchEnabledForPurchaseOrderReturnEntry
        {
            get
            {
                // Same module as receipt entry but batch type "02", so the two flags can differ.
                var batch = FindBatchBatchNumber("P/O", "02");

                return (batch != null && batch.EnableBatchEntry);
            }
        }

        public static bool BatchEnabledForPurchaseOrderMaterialRequestEntry
        {
            get
            {
                var batch = FindBatchBatchNumber("P/O", "03");

                return (batch != null && batch.EnableBatchEntry);
            }
        }

        public static bool BatchEnabledForSalesOrderInvoicing
        {
            get
            {
                var batch = FindBatchBatchNumber("S/O", "01");

                return (batch != null && batch.EnableBatchEntry);
            }

        }

        public static bool BatchEnabledForSalesOrderShipping
        {
            get
            {
                var batch = FindBatchBatchNumber("S/O", "01");

                return (batch != null && batch.EnableBatchEntry);
            }

        }


        public static bool BatchEnabledForReturnAuthorization
        {
            get
            {
                var batch = FindBatchBatchNumber("R/A", "01");

                return (batch != null && batch.EnableBatchEntry);
            }

        }

        /// <summary>
        /// Returns the first entry whose CompanyCode equals the current company's ERPCode ignoring
        /// case and whose BatchType and ModuleCode match exactly, or null if none. For example,
        /// ("P/O", "02") skips a "P/O" entry of type "01". A non-empty subType also requires
        /// SubBatchType to match, while an empty one ignores SubBatchType.
        /// </summary>
        private static BatchNumber FindBatchBatchNumber(string moduleCode, string batchType = "01", string subType = "")
        {

            if (!string.IsNullOrEmpty(subType))
            {
                // Both codes are upper-cased before comparing, so a null CompanyCode on an entry
                // checked, or a null current company or ERPCode, throws.
                return _batchSettings.FirstOrDefault(b => b.CompanyCode.ToUpper().Equals(DeviceSettings.CurrentCompany.ERPCode.ToUpper())
                                                        && b.BatchType == batchType && b.ModuleCode == moduleCode && b.SubBatchType == subType);
            }
            else
            {
                return _batchSettings.FirstOrDefault(b => b.CompanyCode.ToUpper().Equals(DeviceSettings.CurrentCompany.ERPCode.ToUpper())
                                                        && b.BatchType == batchType && b.ModuleCode == moduleCode);
            }

        }
    }
}
