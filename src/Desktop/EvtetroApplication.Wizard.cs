using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.DataAccess.ERP;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The warehouse wizard state the batch, serial, lot and pallet steps of
    /// EvtetroApplication.cs work on: the wizard page in front, its current field, the model and
    /// the ERP profile, and the lists its lookups show.
    /// </summary>
    public partial class EvtetroApplication : MyContentPage
    {
        private readonly HashSet<string> _scannedSerials = new HashSet<string>();

        public WizardPage CurrentPage
        {
            get { return ViewNavigation.Instance.CurrentPage; }
        }

        public PiField PiCurrentField
        {
            get { return CurrentPage?.PiCurrentField; }
        }

        public DBModel DBModel { get; set; } = new DBModel();

        public ErpProfile ERPProfile { get; set; } = new ErpProfile();

        /// <summary>The serials the current pick expects, when serials are being picked.</summary>
        public List<SerialInfoRecord> CurrentSerials { get; set; }

        public PiField FindCurrentField()
        {
            return CurrentPage?.PiCurrentField;
        }

        public PiField FindField(string name)
        {
            return CurrentPage?.Fields.FirstOrDefault(f => string.Equals(f.EvtetroFieldType.ToString(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Completes the current field with its Enter command, which moves the wizard on.</summary>
        public async Task NextPageAsync()
        {
            var field = PiCurrentField;
            var click = field?.Completions.FirstOrDefault(c => c.Value == CMDString.ClickEnter);
            await CurrentPage.Command_Completing(null, new CollectingEventArgs { Command = click, HandlingPage = CurrentPage });
        }

        /// <summary>Puts the batch key into the wizard page's current field.</summary>
        public void SetBatchKeyInCurrentField()
        {
            if (PiCurrentField != null)
                PiCurrentField.Value = this.Key;
        }

        /// <summary>The local batches whose key matches, one row each.</summary>
        public DataTable ItemPickBatchLookUp(string key)
        {
            var table = new DataTable("ItemPickBatch");
            table.Columns.Add("ItemBatchKey", typeof(string));
            table.Columns.Add("ItemBatch", typeof(string));
            foreach (var batch in DesktopClient.dataAccess.Batches.Where(b => b.ItemBatchKey == key))
                table.Rows.Add(batch.ItemBatchKey, batch.ItemBatch);
            return table;
        }

        /// <summary>True while the count scanned stays within the serials expected for the item.</summary>
        public bool IsQtyScanned(string itemCode, string serial, int qtyScanned)
        {
            int expected = CurrentSerials?.Count(s => s.ItemCode == itemCode) ?? 0;
            return qtyScanned <= expected;
        }

        /// <summary>Records the serial; true when it was scanned before.</summary>
        public bool IsSerialAlreadyScanned(string serial)
        {
            return !_scannedSerials.Add(serial);
        }

        public Task<bool> ValidateLotAsync(string itemCode, string locationCode, string lot, string serial, bool showMessage, bool required)
        {
            var info = new LotSerInfo(itemCode, lot) { Serial = serial };
            return DesktopClient.dataAccess.ValidateLot(info, locationCode, string.Empty, showMessage, PiCurrentField);
        }

        public Task<IEnumerable<string>> GetSortedSerialsAsync()
        {
            var serials = (CurrentSerials ?? new List<SerialInfoRecord>()).Select(s => s.SerialNumber).OrderBy(s => s);
            return Task.FromResult<IEnumerable<string>>(serials.ToList());
        }

        public Task<IEnumerable<PalletInfoSet>> GetSortedPalletsAsync()
        {
            return Task.FromResult<IEnumerable<PalletInfoSet>>(WarehouseLookupData.Instance.Pallets.ToList());
        }

        /// <summary>One page of the serial locations, pages of 50.</summary>
        public Task<IEnumerable<SerialInfoRecord>> GetSortedPalletLocatesBySerial(int page)
        {
            var rows = WarehouseLookupData.Instance.SerialLocates.OrderBy(s => s.SerialNumber).Skip(page * 50).Take(50);
            return Task.FromResult<IEnumerable<SerialInfoRecord>>(rows.ToList());
        }

        public Task<IEnumerable<PalletType>> GetSortedPalletTypes()
        {
            return Task.FromResult<IEnumerable<PalletType>>(WarehouseLookupData.Instance.PalletTypes.OrderBy(p => p.TypeCode).ToList());
        }

        public Task<IEnumerable<Activity>> GetSortedActivityCodeAsync()
        {
            return Task.FromResult<IEnumerable<Activity>>(WarehouseLookupData.Instance.Activities.OrderBy(a => a.ActivityCode).ToList());
        }

        public Task<IEnumerable<Work_center>> GetSortedWorkCenterAsync()
        {
            return Task.FromResult<IEnumerable<Work_center>>(WarehouseLookupData.Instance.WorkCenters.OrderBy(w => w.WorkCenter).ToList());
        }

        public Task<IEnumerable<Employee_Department>> GetSortedDepartmentAsync()
        {
            return Task.FromResult<IEnumerable<Employee_Department>>(WarehouseLookupData.Instance.Departments.OrderBy(d => d.Employee_department).ToList());
        }
    }
}
