/*
 * Holds a shared list of inquiry lines plus a check list of lines added since the last reset; a
 * refresh calls ResetCheckItems, then AddRange, then RemoveOutdatedItems to drop lines that did
 * not come back.
 */
using System.Collections.Generic;
using System.Linq;
using Evtetro.WMS.Desktop.DataAccess;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;

namespace Evtetro.WMS.Desktop.Repositories
{
    public static class ItemInquiryRepository
    {
        private static List<ItemInquiryLine> _items = new List<ItemInquiryLine>();
	    private static List<ItemInquiryLine> _checkItems = new List<ItemInquiryLine>();
        
        public static List<ItemInquiryLine> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public static List<ItemInquiryLine> CheckItems
        {
	        get { return _checkItems; }
	        set { _checkItems = value; }
        }

        public static void ResetCheckItems()
        {
			_checkItems.Clear();
        }
	    
        public static void RemoveOutdatedItems(string companyCode)
        {
			// Keeps a line only if its ID is in the check list and its own CompanyCode equals
			// companyCode; with an empty check list every line is removed.
			_items.RemoveAll(r => !_checkItems.Any(i => i.ID == r.ID && r.CompanyCode == companyCode));
			SaveFile();
        }

        public static void AddRange(List<ItemInquiryLine> newItems)
        {
            if (newItems.Count > 0)
            {
                _items.RemoveAll(r => newItems.Any(i => i.ID == r.ID));
                _items.AddRange(newItems);
                _checkItems.AddRange(newItems);
            }
        }

        public static async void LoadFile()
        {
        }
        
        public static async void SaveFile()
        {
        }
    }
}
