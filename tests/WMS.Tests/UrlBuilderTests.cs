/*
 * Checks that the DeleteMFItem URL puts the company in its path and the item, work ticket,
 * transaction code and warehouse in its query.
 */
using System.Web;
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Xunit;

namespace WMS.Tests
{
    public class UrlBuilderTests
    {
        [Fact]
        public void DeleteMFItemSendsThePathAndTheValuesItsCallerHandsIt()
        {
            // The space and # in the item code test escaping: an unescaped # would start the URI
            // fragment and cut the query, so itemCode would not read back whole.
            var item = new DelItemLookupFull { ItemCode = "PART #1", WorkTicketNo = "WT-100" };
            var uri = new DeleteMFItemUrlBuilder("https://127.0.0.1:50000", "C01", "ANN", "MAIN", item,
                ExtensionMethod.TransactionCode.MakeToStock).GetUri();

            Assert.Equal("/api/Delete/C01/DeleteMFItem", uri.AbsolutePath);
            var query = HttpUtility.ParseQueryString(uri.Query);
            Assert.Equal("PART #1", query["itemCode"]);
            Assert.Equal("WT-100", query["workTicket"]);
            Assert.Equal("74", query["tranCode"]);
            Assert.Equal("MAIN", query["warehouseCode"]);
        }
    }
}
