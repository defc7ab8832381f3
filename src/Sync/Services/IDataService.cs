/*
 * Synchronous counterpart of the async data service, plus a DefaultSetting property with
 * SaveDefaultSetting and put-away setup handling. Several generics here are looser than their
 * async forms: SaveAllItems, SaveAllItemsString, Count, CountString and GetItemsString carry no
 * entity constraint.
 */
using System.Collections;
using System.Collections.Generic;
using Evtetro.WMS.Sync.Model;
namespace Evtetro.WMS.Sync.Services
{
    public interface IDataService
    {
        T GetItem<T>(int id) where T : IBusinessEntity, new();

        int SaveItem<T>(T item) where T : IBusinessEntity;

        int SaveAllItems<T>(IEnumerable<T> items);

        int DeleteItem<T>(int id) where T : IBusinessEntity, new();

        /// <summary>
        /// Company code defaults to "*"; a call to DeleteAllRecords with two strings binds to the
        /// overload without keepNew.
        /// </summary>
        int DeleteAll(string sTableName, string companyCode = "*");

        int DeleteAllRecords(string sTable, string companyCode, bool keepNew);

        int DeleteAllRecords(string sTableName, string companyCode = "*");

        int Count<T>() where T : new();

        T GetItemString<T>(string id) where T : IBusinessStringEntity, new();

        IEnumerable<T> GetItemsString<T>() where T : new();

        IEnumerable<T> GetItemsString<T>(string likeCompany) where T : new();

        int SaveItemString<T>(T item) where T : IBusinessStringEntity;

        int SaveAllItemsString<T>(IEnumerable<T> items);

        int UpdateAllString(IEnumerable objects);

        int InsertItemString<T>(T item) where T : IBusinessStringEntity;

        int DeleteItemString<T>(string id) where T : IBusinessStringEntity, new();

        int CountString<T>() where T : new();


        int Count(string tablename, string companyCode);

        int DeleteMissingRecords(string tablename, string[] list);

        int DeleteMissingCompanyRecords(string tablename, string[] list, string companyCode);

        List<T> QueryString<T>(string query, params object[] args) where T : new();

        T ExecuteScalar<T>(string query, params object[] args);

        long ExecuteLong(string query, params object[] args);

        int ExecuteInt(string query, params object[] args);

        int ExecuteQuery(string query, params object[] args);

        DefSetup DefaultSetting { get; set; }

        int SaveDefaultSetting();

        void PutAwayData(WMSSetup setup);

        void ResetDatabase();
    }


}
