// Stands in for the warehouse application's LocalDbService.
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class LocalDbService
    {
        public static LocalDbService Instance { get; } = new LocalDbService();

        public Dictionary<int, PageInfo> CurrentPageInfos { get; } = new Dictionary<int, PageInfo>();
        public Dictionary<int, PageInfo> PopupPageInfos { get; } = new Dictionary<int, PageInfo>();

        public PageInfo GetCurrentPageInfo(int programCode)
        {
            CurrentPageInfos.TryGetValue(programCode, out var pageInfo);
            return pageInfo;
        }

        public PageInfo GetPopupPageInfo(int programCode)
        {
            PopupPageInfos.TryGetValue(programCode, out var pageInfo);
            return pageInfo;
        }
    }
}
