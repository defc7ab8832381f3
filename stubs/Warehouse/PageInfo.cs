// Stands in for the warehouse application's PageInfo.
using System;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class PageInfo
    {
        public Type PageType { get; set; }
        public int ProgramCode { get; set; }
        public int LoadType { get; set; }
        public DBModel DBModel { get; set; }
        public ErpProfile ErpProfile { get; set; }
        public ContentPage Page { get; set; }
    }
}
