/*
 * Adds item code and pallet ID to the inherited BinQtyAllocated members.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class BinPalletLookup : BinQtyAllocated
    {
        public string ItemCode { get; set; }
        public string PalletID { get; set; }
    }
}
