/*
 * Chooses which data set a reload covers; Count comes last with the value 12, the number of
 * members before it.
 */
namespace Evtetro.WMS.Sync
{
    public enum LoadStaticDataType
    {
        SyncNow,
        Everything,
        Warehouses,
        Items,
        AliasItem,
        SalesOrders,
        SalesOrderItems,
        OrderTierDistributions,
        LotSerials,
        Invoices,
        InvoiceItems,
        UnitsOfMeasure,
        Count
    }
}
