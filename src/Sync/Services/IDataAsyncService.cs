/*
 * Async access to the local database in two parallel sets: methods keyed by int for Sync.Model
 * IBusinessEntity types, and methods keyed by string for IBusinessStringEntity types. It also
 * covers raw SQL queries and scalars, table maintenance and sync bookkeeping. Every member that
 * returns a Task must be awaited before the caller relies on its result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtetro.WMS.Sync.Model;

namespace Evtetro.WMS.Sync.Services
{
    public interface IDataAsyncService
    {
        string DatabaseFileName { get; }
        void ResetPool();

        int LastRowId { get; }

        /// <summary>
        /// IBusinessEntity here is the Sync.Model interface, not the Desktop one of the same name;
        /// the new() constraint lets the implementation construct T.
        /// </summary>
        Task<T> GetItem<T>(int id) where T : IBusinessEntity, new();

        Task<int> SaveItem<T>(T item) where T : IBusinessEntity;

        Task<int> SaveAllItems<T>(IEnumerable<T> items) where T : IBusinessEntity;

        Task<int> DeleteItem<T>(int id) where T : IBusinessEntity, new();

        /// <summary>
        /// Company code defaults to "*" when it is left out.
        /// </summary>
        Task<int> DeleteAll(string sTableName, string companyCode = "*");

        /// <summary>
        /// A call with two string arguments binds to the overload below, not to this one with
        /// keepNew.
        /// </summary>
        Task<int> DeleteAllRecords(string sTable, string companyCode, bool keepNew);

        Task<int> DeleteAllRecords(string sTableName, string companyCode = "*");

        Task<int> Count<T>() where T : IBusinessEntity, new();

        Task<T> GetItemString<T>(string id) where T : IBusinessStringEntity, new();

        Task<IEnumerable<T>> GetItems<T>() where T : IBusinessEntity, new();

        Task<IEnumerable<T>> GetItemsString<T>() where T : IBusinessStringEntity, new();

        Task<IEnumerable<T>> GetItemsString<T>(string likeCompany) where T : IBusinessStringEntity, new();

        Task<int> SaveItemString<T>(T item) where T : IBusinessStringEntity;

        Task<int> SaveAllItemsString<T>(IEnumerable<T> items) where T : IBusinessStringEntity;

        Task<int> UpdateAllString(IEnumerable objects);

        Task<int> InsertItemString<T>(T item) where T : IBusinessStringEntity;

        Task<int> DeleteItemString<T>(string id) where T : IBusinessStringEntity, new();

        Task<int> CountString<T>() where T : IBusinessStringEntity, new();

        Task<int> Count(string tablename, string companyCode);

        Task<int> DeleteMissingRecords(string tablename, string[] list);

        Task<int> DeleteMissingCompanyRecords(string tablename, string[] list, string companyCode);

        Task<int> DeleteOrphanedItems();


        /// <summary>
        /// QueryString returns a list and QueryStringNonList a single T; both need a T with a
        /// parameterless constructor.
        /// </summary>
        Task<List<T>> QueryString<T>(string query, params object[] args) where T : new();
        Task<T> QueryStringNonList<T>(string query, params object[] args) where T : new();

        Task<int> ExecuteQuery(string query, params object[] args);

        /// <summary>
        /// Typed forms for reading one scalar result: generic, long, decimal, int and string.
        /// </summary>
        Task<T> ExecuteScalarAsync<T>(string query, params object[] args);
        Task<long> ExecuteLongAsync(string query, params object[] args);
        Task<decimal> ExecuteDecimalAsync(string query, params object[] args);
        Task<int> ExecuteIntAsync(string query, params object[] args);
        Task<string> ExecuteStringAsync(string query, params object[] args);

        Task<List<TableSyncDateStamp>> TableSyncDateStamps(string companyCode);

        /// <summary>
        /// Paging defaults are offset 0 and limit 100; the invoice variant below uses the same
        /// defaults.
        /// </summary>
        Task UpdateOrderItemCounts(int offset = 0, int limit = 100);

        Task UpdateInvoiceItemCounts(int offset = 0, int limit = 100);

        Task ResetDatabase();

        Task<string> LastDatabaseSync();

        Task<bool> UDFFieldExists(string fieldName, string tableName);

        Task<bool> IsMultiBinEnabled4Whse(string companyCode, string warehouseCode);

    }
}
