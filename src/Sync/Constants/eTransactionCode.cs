namespace Evtetro.WMS.Sync.Constants
{
    /// <summary>
    /// Transaction codes the offline item checks compare tranCode with; Undefined (0) means none.
    /// InventoryAdjust is 19, the code PostPopulateAdjTransaction stores.
    /// </summary>
    public enum eTransactionCode
    {
        Undefined = 0,
        InvDirect,
        InvLotNSerialAdjust,
        PurchaseOrderReceipt,
        PutAway,
        SalesInvoice,
        InventoryAdjust = 19
    }
}
