// Stands in for the warehouse application's data access layer (the type of DesktopClient.dataAccess).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.DataAccess.ERP.SL
{
    public class WarehouseDataAccess
    {
        public List<ItemPickBatch> Batches { get; } = new List<ItemPickBatch>();
        public List<BinRecord> Bins { get; } = new List<BinRecord>();
        public List<ItemRecord> Items { get; } = new List<ItemRecord>();
        public List<LotInfoRecord> Lots { get; } = new List<LotInfoRecord>();
        public List<UomRecord> UnitOfMeasurements { get; } = new List<UomRecord>();
        public List<EmployeeTimeCard> TimeCards { get; } = new List<EmployeeTimeCard>();

        public SyncResponse ItemPickResponse { get; set; } = new SyncResponse();
        public ErrorType SerialResult { get; set; } = ErrorType.NONE;
        public bool LotResult { get; set; }
        public LotSerInfo LotSerialData { get; set; }

        public IEnumerable<ItemPickBatch> GetBatches(string warehouseCode)
        {
            return Batches.Where(b => b.WarehouseCode == warehouseCode);
        }

        public ItemPickBatch GetItemPickBatchByComment(ErpProfile profile, string comment)
        {
            return Batches.FirstOrDefault(b => b.Comment == comment);
        }

        public SyncResponse AddItemPick(ErpProfile profile, string fieldCode, ItemPickBatch line, int lineCount, string comment)
        {
            Batches.Add(line);
            return ItemPickResponse;
        }

        public IEnumerable<BinRecord> GetBins(string warehouseCode)
        {
            return Bins.Where(b => b.WarehouseCode == warehouseCode);
        }

        public IEnumerable<ItemRecord> GetItems(string warehouseCode)
        {
            return Items.Where(i => i.WarehouseCode == warehouseCode);
        }

        public Task ClearPi(ErpProfile profile, ExtensionMethod.TransactionCode tranCode, PageInfo pageInfo)
        {
            return Task.CompletedTask;
        }

        public IEnumerable<LotInfoRecord> GetLots(string itemCode, string filter, string locationCode)
        {
            return Lots.Where(l => l.ItemCode == itemCode);
        }

        public Task<ErrorType> ValidateSerialAsync(string itemCode, string serial)
        {
            return Task.FromResult(SerialResult);
        }

        public Task<bool> ValidateLot(LotSerInfo lotSerInfo, string locationCode, string binCode, bool showMessage, PiField field)
        {
            return Task.FromResult(LotResult);
        }

        public LotSerInfo GetWarehouseProceedLotSerialData(WizardPage page, ErpProfile profile, int tranCode)
        {
            return LotSerialData;
        }

        public Task UpdatePiERP_OnDevice(WizardPage page, ErpProfile profile, int tranCode)
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<UomRecord>> GetUnitOfMeasurements()
        {
            return Task.FromResult<IEnumerable<UomRecord>>(UnitOfMeasurements);
        }

        public EmployeeTimeCard GetEmployeeTimeCard(string warehouseCode, string employeeNo)
        {
            return TimeCards.FirstOrDefault(t => t.WarehouseCode == warehouseCode && t.EmployeeNo == employeeNo);
        }
    }
}
