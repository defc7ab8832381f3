/*
 * Describes one pallet found by a lookup: its ID, warehouse and bin, allocation and top-level
 * flags, and the list of item lines on it.
 */
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PalletLookup
    {
        #region Constructor
        public PalletLookup()
        {
            // Creating the list here lets callers add to Items straight away without a null check.
            _items = new  List<PalletItemLookup>();
        }
        #endregion
        #region Getter Setters
        private List<PalletItemLookup> _items;
        public string PalletID { get; set; }

        /// <summary>
        /// Already allocated on SO?
        /// </summary>
        public virtual bool AllocatedOnSO { get; set; }

        /// <summary>
        /// Is this a top level pallet?
        /// </summary>
        public virtual bool IsTopLevel { get; set; }

        public string BinLocation { get; set; }

        public string WarehouseCode { get; set; }
        
        /// <summary>
        /// The setter replaces the whole list, and null may be assigned.
        /// </summary>
        public List<PalletItemLookup> Items
        {
            get
            {
                return this._items;
            }
            set
            {
                this._items = value;
            }
        }
        #endregion

    }
}
