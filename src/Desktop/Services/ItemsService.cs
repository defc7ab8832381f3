/*
 * Fetches item data for the warehouse desktop client: full item lists, warehouse and bin lookups,
 * freeze-count lookups, alias data, and device and sequence responses. Each data is fetched either
 * from the REST server or, when the app header is not in live mode, from an offline mapper
 * resolved through the XLabs IoC resolver. Most live calls follow one pattern: build a URL-builder
 * object, raise the shared TIMEOUT_MS, call the base class GetResponseAsync in JSON mode, and
 * deserialize with RestSharp's JsonSerializer. A call that does not complete yields an empty list
 * or an empty set. Results are kept in the shared ItemRepository and ItemsAndAliasesRepository,
 * and several methods answer from that state first when it matches the current company and
 * warehouse from DeviceSettings.
 */
using Desktop.Shared.Services.ItemService.UriBuilder;
using RestSharp;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Sync.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using XLabs.Ioc;
namespace Evtetro.WMS.Desktop.Services
{
  public class ItemsService : RestSharpPagedService<ItemLookup>
  {
    /// <summary>
    /// Sync date put into the all-items URL by GetItemsAsync; it starts as default(DateTime), which
    /// is DateTime.MinValue.
    /// </summary>
    DateTime _syncDate = new DateTime();

    public ItemsService() { }
    
    /// <summary>
    /// Callback-style load: the URL builder for the request goes to the base-class LoadAllPages,
    /// which reports through the success and error delegates instead of a returned task. This uses
    /// the service's own CompanyCode, not DeviceSettings.
    /// </summary>
    public void StartGetAllItemsAsync(DateTime syncDate, Action<List<ItemLookup>> success, Action<Exception> error)
    {
      var uri = new AllItemsUrlBuilder(this.BaseAddress, this.CompanyCode, syncDate);
      this.LoadAllPages(uri, success, error);
    }


    /// <summary>
    /// Returns the current company's items from ItemRepository when any are cached. Otherwise it
    /// asks the server and stores a non-empty reply as the new cache. On a failed or empty reply it
    /// returns an empty list and leaves the repository unchanged, so the next call asks the server
    /// again.
    /// </summary>
    public async Task<IList<Item>> GetItemsAsync(bool resetSyncDate)
    {

      var items = new List<Item>();

      // The reset happens before the cache check, so it takes effect even when the cached items
      // are returned and the server is not called.
      if (resetSyncDate)
      {
        this._syncDate = new DateTime();
      }

      // Company codes are compared upper-cased, and a null current code becomes an empty string
      // first. For example, cached "abc" matches a current company "ABC".
      if (ItemRepository.Items.Any(i => i.CompanyCode.ToUpper() == DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString().ToUpper()))
      {
        return ItemRepository.Items.Where(i => i.CompanyCode.ToUpper() == DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString().ToUpper()).ToList();
      }

      var uri = new AllItemsUrlBuilder(this.BaseAddress, DeviceSettings.CurrentCompany.CompanyCode, this._syncDate);
      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      // Only a completed transport with a body is deserialized. Timeouts, network errors and null
      // content all fall through to the empty list.
      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var result = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<ResultsSet<Item>>(iRestResponse);

        if (result.RecordList.Count > 0)
        {
          items = result.RecordList;
          ItemRepository.Items = items;
        }
      }

      return items;
    }

    /// <summary>
    /// Starts a paged lookup for one warehouse with an empty filter, the given page size and page
    /// index 0, and leaves the paging itself to LoadAllPages.
    /// </summary>
    public void StartGetLookupItemsAsync(string warehouseCode, int pageSize, Action<List<ItemLookup>> success, Action<Exception> error)
    {

      var uri = new PagedItemLookupUrlBuilder(this.BaseAddress, this.CompanyCode, warehouseCode, string.Empty, pageSize, 0);
      this.LoadAllPages(uri, success, error);
    }

    public async Task<List<ItemLookup>> GetItemLookupPaged(string warehouse)
    {
      return new List<ItemLookup>();
    }


    /// <summary>
    /// Fetches a single page of lookups for a warehouse and filter. Records come back stamped with
    /// the current company and the warehouse, and are not added to ItemRepository.ItemLookups.
    /// </summary>
    public async Task<List<ItemLookup>> GetItemLookupsAsync(string warehouse, string filter, int currentPage, int PageSize)
    {

      var items = new List<ItemLookup>();
      var uri = new PagedItemLookupUrlBuilder(this.BaseAddress, DeviceSettings.CurrentCompanyCode, warehouse, filter, PageSize, currentPage);
      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var result = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<Lookup<ItemLookup>>(iRestResponse);

        if (result.RecordList.Count > 0)
        {
          items = result.RecordList;

          // The projection works only through side effects: ToList forces the lambda to run on
          // every record, and the list it builds is not kept. The ID joins item, warehouse and
          // company with double pipes; item "A1", warehouse "WH1" and company "ABC" give
          // "A1||WH1||ABC".
          items.Select(i =>
          {
            i.ID = string.Format("{0}||{1}||{2}", i.ItemCode, warehouse, DeviceSettings.CurrentCompanyCode);
            i.CompanyCode = DeviceSettings.CurrentCompanyCode;
            i.WarehouseCode = warehouse;
            return i;
          }).ToList();


          // Records which warehouse the lookups belong to. The cache checks in the single-argument
          // GetItemLookupsAsync and in GetFreezeItemLookupsAsync compare against this value.
          ItemRepository.ItemLookupWarehouse = warehouse;
        }
      }

      return items;
    }

    /// <summary>
    /// Reads ItemRepository.ItemLookups as a cache before going offline or live. Unlike the paged
    /// overload, this one is not filtered and has an offline branch.
    /// </summary>
    public async Task<IList<ItemLookup>> GetItemLookupsAsync(string warehouse)
    {

      var items = new List<ItemLookup>();

      // The requested warehouse is upper-cased, but DeviceSettings.CurrentWarehouseCode is
      // compared as stored. So "wh1" hits the cache only when the current code is "WH1" and the
      // repository's last lookup warehouse is also "WH1"; a null repository warehouse counts as
      // empty.
      if (warehouse.ToUpper() == DeviceSettings.CurrentWarehouseCode && DeviceSettings.CurrentWarehouseCode == ItemRepository.ItemLookupWarehouse.NullToEmptyString())
      {
        if (ItemRepository.ItemLookups.Any(i => i.CompanyCode.ToUpper() == DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString().ToUpper()))
        {
          return ItemRepository.ItemLookups.Where(i => i.CompanyCode.ToUpper() == DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString().ToUpper()).ToList();
        }
      }

      var uri = new ItemLookupUrlBuilder(this.BaseAddress, warehouse);

      // In offline mode the warehouse is recorded before the mapper is awaited. Mapped records are
      // returned without the ID, company and warehouse stamping that the live path applies.
      if (DesktopClient.AppHeaderModel.IsLiveMode == false)
      {
        ItemRepository.ItemLookupWarehouse = warehouse;


        var offline100mapper = Resolver.Resolve<IOffline100Mapper>();
        // ConfigureAwait(false) lets the rest of this method run without returning to the caller's
        // synchronization context.
        var results = await offline100mapper.MapRequestAsync<Lookup<ItemLookup>>(uri.GetUri()).ConfigureAwait(false);

        if (results.RecordList.Any())
        {
          items = results.RecordList;
        }
        return items;
      }

      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var result = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<Lookup<ItemLookup>>(iRestResponse);

        if (result.RecordList.Count > 0)
        {
          items = result.RecordList;

          items.Select(i =>
          {
            i.ID = string.Format("{0}||{1}||{2}", i.ItemCode, warehouse, DeviceSettings.CurrentCompanyCode);
            i.CompanyCode = DeviceSettings.CurrentCompanyCode;
            i.WarehouseCode = warehouse;
            return i;
          }).ToList();


          ItemRepository.ItemLookupWarehouse = warehouse;



        }
      }

      return items;
    }

    /// <summary>
    /// Bin-level lookup with no cache check and no offline branch; it always calls the server.
    /// Records are stamped the same way as the warehouse lookups, and a non-empty reply still
    /// updates ItemLookupWarehouse.
    /// </summary>
    public async Task<IList<ItemLookup>> GetItemBinLookupsAsync(string warehouse, string binCode)
    {

      var items = new List<ItemLookup>();
      var uri = new ItemBinLookupUrlBuilder(this.BaseAddress, warehouse, binCode);
      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var result = new RestSharp.Serialization.Json.JsonSerializer()
          .Deserialize<Lookup<ItemLookup>>(iRestResponse);

        if (result.RecordList.Count > 0)
        {
          items = result.RecordList;

          items.Select(i =>
          {
            i.ID = string.Format("{0}||{1}||{2}", i.ItemCode, warehouse, DeviceSettings.CurrentCompanyCode);
            i.CompanyCode = DeviceSettings.CurrentCompanyCode;
            i.WarehouseCode = warehouse;
            return i;
          }).ToList();


          ItemRepository.ItemLookupWarehouse = warehouse;
        }
      }

      return items;
    }

    /// <summary>
    /// Freeze-count lookups are mapped from FreezeItem records into ItemLookup. ItemCodeDesc
    /// becomes ItemDescription, and the ID uses a single pipe, so item "A1" in company "ABC" gives
    /// "A1|ABC". Results are added to ItemRepository.ItemFreezeLookups, which this method also
    /// reads as its cache under the same warehouse and company rules as GetItemLookupsAsync.
    /// </summary>
    public async Task<IList<ItemLookup>> GetFreezeItemLookupsAsync(string warehouse)
    {

#pragma warning disable CS0618 // Type or member is obsolete
      var items = new List<ItemLookup>();
#pragma warning restore CS0618 // Type or member is obsolete

    if (warehouse.ToUpper() == DeviceSettings.CurrentWarehouseCode && DeviceSettings.CurrentWarehouseCode == ItemRepository.ItemLookupWarehouse.NullToEmptyString())
    {
      if (ItemRepository.ItemFreezeLookups.Any(i => i.CompanyCode.ToUpper() == DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString().ToUpper()))
      {
        return ItemRepository.ItemFreezeLookups.Where(i => i.CompanyCode.ToUpper() == DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString().ToUpper()).ToList();
      }
    }

    var uri = new FreezeItemsLookupUrlBuilder(this.BaseAddress, warehouse);

    if (DesktopClient.AppHeaderModel.IsLiveMode == false)
    {
      var offline100mapper = Resolver.Resolve<IOffline100Mapper>();
      var results = await offline100mapper.MapRequestAsync<List<FreezeItem>>(uri.GetUri()).ConfigureAwait(false);

      // Offline records keep their own company code for both CompanyCode and the ID, whereas the
      // live path below uses the current company code for every record.
      items = results.Select(i => new ItemLookup {
        CompanyCode = i.CompanyCode,
        ItemCode = i.ItemCode,
        ItemDescription = i.ItemCodeDesc,
        ID = $"{i.ItemCode}|{i.CompanyCode}",
        Valuation = i.Valuation
      }).ToList();

      // The offline path records the warehouse and adds the items even when the mapper returned no
      // records.
      ItemRepository.ItemLookupWarehouse = warehouse;
      ItemRepository.AddRangeItemFreezeLookups(items);
      return items;
    }

    this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
    var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);
   
    if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
    {
      var result = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<Lookup<FreezeItem>>(iRestResponse);
      // Captured once so every projected record gets the same company code.
      var companyCode = DeviceSettings.CurrentCompanyCode;
      if (result.RecordList.Count > 0)
      {
        var results = result.RecordList;

        items = results.Select(i => new ItemLookup {
          CompanyCode = companyCode,
          ItemCode = i.ItemCode,
          ItemDescription = i.ItemCodeDesc,
          ID = $"{i.ItemCode}|{companyCode}",
          Valuation = i.Valuation
        }).ToList();

        ItemRepository.ItemLookupWarehouse = warehouse;
        ItemRepository.AddRangeItemFreezeLookups(items);
      }
    }

    return items;
  }

    /// <summary>
    /// Freeze lookups for one bin, fetched live only, with no cache check. A non-empty reply is
    /// added to the same ItemFreezeLookups store that GetFreezeItemLookupsAsync reads from.
    /// </summary>
    public async Task<IList<ItemLookup>> GetFreezeItemBinLookupsAsync(string warehouse, string binCode)
    {

      var items = new List<ItemLookup>();
      var uri = new FreezeItemBinLookupUrlBuilder(this.BaseAddress, warehouse, binCode);
      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var result = new RestSharp.Serialization.Json.JsonSerializer()
          .Deserialize<Lookup<FreezeItem>>(iRestResponse);

        var companyCode = DeviceSettings.CurrentCompanyCode;

        if (result.RecordList.Count > 0)
        {

          var results = result.RecordList;
          items = results.Select(i => new ItemLookup {
            CompanyCode = companyCode,
            ItemCode = i.ItemCode,
            ItemDescription = i.ItemCodeDesc,
            ID =$"{i.ItemCode}|{companyCode}",
            Valuation = i.Valuation
          }).ToList();

          ItemRepository.ItemLookupWarehouse = warehouse;
          ItemRepository.AddRangeItemFreezeLookups(items);
        }
      }

      return items;
    }

    /// <summary>
    /// Alias lookup list for all items. Any cached ItemLookupAll content is returned as is, with no
    /// company or warehouse filter. A non-empty reply, offline or live, replaces that cache.
    /// </summary>
    public async Task<IList<ItemLookupMicro>> GetItemLookupsForAliasAsync()
    {

      var items = new List<ItemLookupMicro>();

      if (ItemRepository.ItemLookupAll.Any())
      {
        return ItemRepository.ItemLookupAll;
      }
      var uri = new ItemLookupForAliasUrlBuilder(this.BaseAddress);

      if (DesktopClient.AppHeaderModel.IsLiveMode == false)
      {
        var offline100mapper = Resolver.Resolve<IOffline100Mapper>();
        // Unlike the offline calls above, this await has no ConfigureAwait(false), so the method
        // resumes on the captured context.
        var results = await offline100mapper.MapRequestAsync<Lookup<ItemLookupMicro>>(uri.GetUri());

        if (results.RecordList.Count > 0)
        {
          items = results.RecordList;
          ItemRepository.ItemLookupAll = items;
        }
        return items;
      }

      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var result = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<Lookup<ItemLookupMicro>>(iRestResponse);

        if (result.RecordList.Count > 0)
        {
          items = result.RecordList;
          ItemRepository.ItemLookupAll = items;
        }
      }
      return items;
    }


    /// <summary>
    /// Checks whether an item code can take an alias. The live path returns an empty Lookup unless
    /// the server sends at least one record. The offline path returns the mapper's result
    /// unchanged, whatever it contains.
    /// </summary>
    public async Task<Lookup<ItemInfoSet>> ValidateItemForAlias(string itemCode)
    {

      Lookup<ItemInfoSet> result = new Lookup<ItemInfoSet>();//return empty if no item found
      var uri = new ValidateItemForAliasUriBuilder(this.BaseAddress, DeviceSettings.CurrentCompany.CompanyCode, itemCode);
      if (DesktopClient.AppHeaderModel.IsLiveMode == false)
      {
        var offline100mapper = Resolver.Resolve<IOffline100Mapper>();
        var results = await offline100mapper.MapRequestAsync<Lookup<ItemInfoSet>>(uri.GetUri());

        return results;
      }

      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var results = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<Lookup<ItemInfoSet>>(iRestResponse);
        if (results.RecordList.Count > 0)
        {
          result = results; //return empty if no item found
        }
      }

      return result;
    }

    /// <summary>
    /// Loads items with aliases for one sales order and transaction code. Any records found are
    /// appended to ItemsAndAliasesRepository through AddNewRange. The offline path returns the
    /// mapper's RecordList directly instead of the local list.
    /// </summary>
    public async Task<List<ItemWithAlias>> GetItemsWithAliasAsync(string salesOrder,int tranCode)
    {

      List<ItemWithAlias> items = new List<ItemWithAlias>();

      var uri = new ItemWithAliasUriBuilder(this.BaseAddress, DeviceSettings.CurrentCompany.CompanyCode,
        salesOrder,tranCode);

      if (DesktopClient.AppHeaderModel.IsLiveMode == false)
      {
        var offline100mapper = Resolver.Resolve<IOffline100Mapper>();
        var results = await offline100mapper.MapRequestAsync<Lookup<ItemWithAlias>>(uri.GetUri());

        if (results.RecordList.Any())
        {
          ItemsAndAliasesRepository.Instance.AddNewRange(results.RecordList);
        }

        return results.RecordList;
      }

      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var result = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<Lookup<ItemWithAlias>>(iRestResponse);

        if (result.RecordList.Count > 0)
        {
          items = result.RecordList;
          ItemsAndAliasesRepository.Instance.AddNewRange(items);
          
        }
      }

      return items;
    }


    /// <summary>
    /// Bulk alias download. It builds its URL from the Server and Port settings instead of
    /// BaseAddress. The live path fetches a zip archive in memory and loads the alias list from one
    /// entry in it. Every exception is logged and swallowed, so callers see a completed task even
    /// when nothing was loaded.
    /// </summary>
    public async Task DownloadItemsWithAliases(string companyCode)
    {
      try
      {
        var url = new Uri($"https://{DesktopClient.GetStringSetting("Server")}:{DesktopClient.GetStringSetting("Port")}/api/Utilities/GetAllItemsWithAliasZip?companyCode1={companyCode}");


        if (DesktopClient.AppHeaderModel.IsLiveMode == false)
        {
          var offline100mapper = Resolver.Resolve<IOffline100Mapper>();
          var results = await offline100mapper.MapRequestAsync<Lookup<ItemWithAlias>>(url);

          if (results.RecordList.Any())
          {
            ItemsAndAliasesRepository.Instance.AddNewRange(results.RecordList);
          }

          return;
        }

        using (var web = new WebClient())
        {
          var user = DesktopClient.GetStringSetting("UserId");
          var pass = DesktopClient.GetStringSetting("Password");
          var devId = DesktopClient.GetStringSetting("DeviceId");
          // The Basic credential packs three values, user, password and device id, joined by
          // colons and Base64-encoded from UTF-8 bytes.
          var authentication = Convert.ToBase64String(new UTF8Encoding().GetBytes(string.Format("{0}:{1}:{2}", user, pass, devId)));
          web.Headers.Add("Product", "MF");
          web.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authentication));
          var zipFileContents = await web.DownloadDataTaskAsync(url);

          MemoryStream ms = new MemoryStream(zipFileContents);
          ms.Seek(0, SeekOrigin.Begin);

          using (System.IO.Compression.ZipStorer z = System.IO.Compression.ZipStorer.Open(ms, FileAccess.Read))
          {
            // The central directory lists every entry, so the alias entry can be found without
            // extracting the others.
            var dir = z.ReadCentralDir();

            foreach (var item in dir)
            {
              var zippedFile = System.IO.Path.GetFileName(item.FilenameInZip);
              // Matching uses only the file-name part of the entry path and is an exact,
              // case-sensitive comparison.
              if (zippedFile == "ItemAlias.txt")
              {
                using (System.IO.MemoryStream mm = new System.IO.MemoryStream())
                {
                  z.ExtractFile(item, mm);
                  // The entry is decoded as UTF-8 JSON with Newtonsoft. The loop stops after the
                  // first matching entry, so a later entry with the same name is ignored.
                  var itms = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ItemWithAlias>>(System.Text.Encoding.UTF8.GetString(mm.ToArray()));
                  ItemsAndAliasesRepository.Instance.AddNewRange(itms);
                  break;
                }
              }
            }

            z.Close();
          }
        }

      }
      catch (Exception ae)
      {
        Evtetro.Common.LogWriterClass.WriteErrorLog("DownloadItemsWithAliases", ae, "None");
      }
    }

    protected override void ProcItems(IEnumerable<ItemLookup> items)
    {
    }

    /// <summary>
    /// Looks up an item by device ID. Offline, the mapper's ResponseSet is returned directly. Live,
    /// a completed reply with content is deserialized as is, with no record-count check, and any
    /// other outcome gives a new, empty ResponseSet.
    /// </summary>
    public async Task<ResponseSet> GetItemByDeviceID(string deviceID)
    {
      ResponseSet result = new ResponseSet();

      var uri = new GetItemByDeviceIDUriBuilder(this.BaseAddress, DeviceSettings.CurrentCompany.CompanyCode, deviceID);

      if (DesktopClient.AppHeaderModel.IsLiveMode == false)
      {
        var offline100mapper = Resolver.Resolve<IOffline100Mapper>();
        var results = await offline100mapper.MapRequestAsync<ResponseSet>(uri.GetUri());

        return results;
      }


      this.TIMEOUT_MS = 50000; // This call can take longer than the default 10 seconds to respond so lets increase the timeout.
      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var results = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<ResponseSet>(iRestResponse);

        result = results;
      }

      return result;
    }


    /// <summary>
    /// Requests a sequence suffix, optionally for a work ticket; the default null is passed
    /// straight to the URL builder. There is no offline branch, and TIMEOUT_MS is not set here, so
    /// the call uses whatever value the instance already holds, which is 50000 if another method on
    /// it has run.
    /// </summary>
    public async Task<ResponseSet> GetSequenceSuffix(string workTicketNumber = null)
    {
      ResponseSet result = new ResponseSet();

      var uri = new ItemSequenceSuffixUrlBuilder(this.BaseAddress, DeviceSettings.CurrentCompany.CompanyCode, workTicketNumber);

      var iRestResponse = await this.GetResponseAsync(uri, CompressionRequestMode.Json);

      if (iRestResponse.ResponseStatus == ResponseStatus.Completed && iRestResponse.Content != null)
      {
        var results = new RestSharp.Serialization.Json.JsonSerializer().Deserialize<ResponseSet>(iRestResponse);

        result = results;
      }

      return result;
    }



  }
}
