/*
 * Wraps one SQLite async connection for the sync layer. It creates the entity tables, drops and
 * rebuilds them on reset, and offers generic read, save, delete and count helpers plus raw SQL
 * execution. Entities keyed by an integer ID use the generic functions. Entities keyed by a string
 * ID use the String Functions, which save by trying an update and falling back to an insert. The
 * bulk cleanup methods turn the IDs from the latest sync into an SQL literal list and, inside one
 * transaction, delete rows absent from it. Most methods catch their exceptions and return a
 * neutral value such as 0, null, default(T) or an empty list, so callers cannot tell a failure
 * from an empty result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using XLabs.Ioc;
using System.Threading.Tasks;
using Evtetro.WMS.Sync.Services;
using Newtonsoft.Json;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Helpers;

using Humanizer;
using Acr.UserDialogs;
using AliasItem = Evtetro.WMS.Desktop.DataAccess.AliasItem;
using Company = Evtetro.WMS.Desktop.DataAccess.Company;
using FreezeItem = Evtetro.WMS.Desktop.DataAccess.FreezeItem;
using Modification = Evtetro.WMS.Desktop.DataAccess.Modification;




namespace Evtetro.WMS.Sync.Data
{
    public class WmsAsyncDatabase : Evtetro.WMS.Sync.Services.IDataAsyncService
    {

        /// <summary>
        /// Set once by either constructor and used by every query. ResetDatabase drops and
        /// recreates tables on this same connection rather than opening a new one.
        /// </summary>
        private SQLiteAsyncConnection database;
        private int _id; // poor man's last row id capture after an insert/update

        #region Constructors

        /// <summary>
        /// Resolves the platform ISQLiteAsync from the XLabs container, so a registration for it
        /// must exist before this constructor runs.
        /// </summary>
        public WmsAsyncDatabase()
        {
            ISQLiteAsync caccessor = Resolver.Resolve<ISQLiteAsync>();

            database = caccessor.GetConnection();

            // CreateTables is started but not awaited, so the constructor returns before table
            // creation has finished.
            CreateTables().ConfigureAwait(false);
        }

        /// <summary>
        /// Same as the parameterless constructor, but takes the connection provider as an argument
        /// instead of resolving it from the container.
        /// </summary>
        public WmsAsyncDatabase (ISQLiteAsync connection)
        {
            database = connection.GetConnection();

            CreateTables().ConfigureAwait(false);
        }

        /// <summary>
        /// Creates each entity table in turn. With sqlite-net, CreateTableAsync on a table that
        /// already exists adds any new model columns instead of failing, so repeated calls keep
        /// existing rows.
        /// </summary>
        private async Task CreateTables ()
        {
            await database.CreateTableAsync<AliasItem>().ConfigureAwait(false);
            await database.CreateTableAsync<Company>().ConfigureAwait(false);
            await database.CreateTableAsync<Customer>().ConfigureAwait(false);
            await database.CreateTableAsync<Item>().ConfigureAwait(false);
            await database.CreateTableAsync<ItemWarehouse>().ConfigureAwait(false);
            await database.CreateTableAsync<ItemLotSerial>().ConfigureAwait(false);
            await database.CreateTableAsync<Modification>().ConfigureAwait(false);
            await database.CreateTableAsync<MultiBin>().ConfigureAwait(false);
            await database.CreateTableAsync<PurchaseOrder>().ConfigureAwait(false);
            await database.CreateTableAsync<PurchaseOrderItem>().ConfigureAwait(false);
            await database.CreateTableAsync<OrderTierDist>().ConfigureAwait(false);
            await database.CreateTableAsync<SalesOrder>().ConfigureAwait(false);
            await database.CreateTableAsync<SalesOrderItem>().ConfigureAwait(false);
            await database.CreateTableAsync<SyncHistory>().ConfigureAwait(false);
            await database.CreateTableAsync<TableSyncDateStamp>().ConfigureAwait(false);
            await database.CreateTableAsync<UnitsOfMeasure>().ConfigureAwait(false);
            await database.CreateTableAsync<FreezeItem>().ConfigureAwait(false);
            await database.CreateTableAsync<PopulateMaster>().ConfigureAwait(false);
            await database.CreateTableAsync<Warehouse>().ConfigureAwait(false);
            await database.CreateTableAsync<Pallet>().ConfigureAwait(false);
            await database.CreateTableAsync<PrintData>().ConfigureAwait(false);
            await database.CreateTableAsync<JobMaster>().ConfigureAwait(false);
            await database.CreateTableAsync<CostCodes>().ConfigureAwait(false);
            await database.CreateTableAsync<ProductLine>().ConfigureAwait(false);
            await database.CreateTableAsync<GLAccount>().ConfigureAwait(false);
            await database.CreateTableAsync<InvoiceTierDist>().ConfigureAwait(false);
            
        }

        /// <summary>
        /// Dropping and then calling CreateTables rebuilds each dropped table from its current
        /// model class and discards its rows. The drop list matches the create list except for
        /// PopulateMaster and Warehouse, so those two tables keep their rows and columns across a
        /// reset.
        /// </summary>
        public async Task ResetDatabase()
        {
            // Drop the following tables which ensures they'll always reflect the latest model
            await database.DropTableAsync<AliasItem>().ConfigureAwait(false);
            await database.DropTableAsync<Company>().ConfigureAwait(false);
            await database.DropTableAsync<Customer>().ConfigureAwait(false);
            await database.DropTableAsync<Item>().ConfigureAwait(false);
            await database.DropTableAsync<ItemWarehouse>().ConfigureAwait(false);
            await database.DropTableAsync<ItemLotSerial>().ConfigureAwait(false);
            await database.DropTableAsync<Modification>().ConfigureAwait(false);
            await database.DropTableAsync<MultiBin>().ConfigureAwait(false);
            await database.DropTableAsync<OrderTierDist>().ConfigureAwait(false);
            await database.DropTableAsync<PurchaseOrder>().ConfigureAwait(false);
            await database.DropTableAsync<PurchaseOrderItem>().ConfigureAwait(false);
            await database.DropTableAsync<SalesOrder>().ConfigureAwait(false);
            await database.DropTableAsync<SalesOrderItem>().ConfigureAwait(false);
            await database.DropTableAsync<TableSyncDateStamp>().ConfigureAwait(false);
            await database.DropTableAsync<UnitsOfMeasure>().ConfigureAwait(false);
            await database.DropTableAsync<SyncHistory>().ConfigureAwait(false);
            await database.DropTableAsync<FreezeItem>().ConfigureAwait(false);
            await database.DropTableAsync<Pallet>().ConfigureAwait(false);
            await database.DropTableAsync<PrintData>().ConfigureAwait(false);
            await database.DropTableAsync<JobMaster>().ConfigureAwait(false);
            await database.DropTableAsync<CostCodes>().ConfigureAwait(false);
            await database.DropTableAsync<ProductLine>().ConfigureAwait(false);
            await database.DropTableAsync<GLAccount>().ConfigureAwait(false);
            await database.DropTableAsync<InvoiceTierDist>().ConfigureAwait(false);

            // recreate them
            await CreateTables().ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves the provider from the container on every read, not the one passed to the second
        /// constructor.
        /// </summary>
        public string DatabaseFileName
        {
            get { return Resolver.Resolve<ISQLiteAsync>().GetDatabasePath(); }
        }

        /// <summary>
        /// Like DatabaseFileName, this goes through the container rather than through the
        /// connection held in database.
        /// </summary>
        public void ResetPool()
        {
            var dbx = Resolver.Resolve<ISQLiteAsync>();
            dbx.ResetPool();
        }


        /// <summary>
        /// Holds the rowid captured by the last insert through SaveItem. It is 0 until the first
        /// insert, and updates and every other method leave it unchanged.
        /// </summary>
        public int LastRowId
        {
            get { return _id; }
        }

        #endregion

        #region Generic Functions

        /// <summary>
        /// GetAsync looks the row up by primary key. Any failure, including no matching row, is
        /// swallowed and default(T) is returned, which is null when T is a class.
        /// </summary>
        public async Task<T> GetItem<T>(int id) where T : IBusinessEntity, new()
        {
            try
            {
                T item = await database.GetAsync<T>(id);
                return item;
            }
            catch (SQLiteException ex)
            {
                // This will happen if there's not a record that matches the id
            }
            catch (Exception ex)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Reads the whole table into memory. On failure an empty list comes back, so an error
        /// looks the same as an empty table.
        /// </summary>
        public async Task<IEnumerable<T>> GetItems<T>() where T : IBusinessEntity, new()
        {
            try
            {
                return (await database.Table<T>().ToListAsync()).Select(i => i);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return new List<T>();
        }

        /// <summary>
        /// An ID of 0 marks an entity not yet stored: it is inserted and then given the rowid
        /// SQLite assigned. Any other ID is updated in place by primary key, returning the rows
        /// changed, which is 0 if no row has that ID.
        /// </summary>
        public async Task<int> SaveItem<T>(T item) where T : IBusinessEntity
        {
            try
            {
                if (item.ID != 0)
                {
                    return await database.UpdateAsync(item);
                }
                else
                {
                    var result = await database.InsertAsync(item);
                    // last_insert_rowid reports the most recent insert on this connection, which
                    // here is the row just written. For example, the first insert into an empty
                    // table gets rowid 1, so both _id and item.ID become 1.
                    _id = await database.ExecuteScalarAsync<int>("SELECT last_insert_rowid()", "");

                    // It's important to set the id to make sure if the calling app tries to
                    // save another time that it actually just updates the same record
                    item.ID = _id;
                    return result;
                }
            }
            catch (SQLiteException ex)
            {
                // This exception happens when you have Microsoft Skype installed on the device.
                // It interferes with the lower level data file access and you'll get a sqlite attempt
                // to write to a read-only database item exception.
            }
            catch (Exception ex)
            {
            }

            // Reached only when an exception was caught. This 0 looks the same as an update that
            // matched no row.
            return 0;
        }

        /// <summary>
        /// Only updates. UpdateAllAsync changes existing rows matched by primary key and, by
        /// default, runs in one transaction; it does not insert, so entities with ID 0 are not
        /// written. An empty sequence returns 0 without touching the database, and a non-empty one
        /// is enumerated once by Count and again by the update.
        /// </summary>
        public async Task<int> SaveAllItems<T>(IEnumerable<T> items) where T : IBusinessEntity
        {            
            try
            {
                if (items.Count() > 0)
                {
                    return await database.UpdateAllAsync(items);
                }

            }
            catch (SQLiteException ex)
            {
                // This exception happens when you have Microsoft Skype installed on the device.
                // It interferes with the lower level data file access and you'll get a sqlite attempt
                // to write to a read-only database item exception.
            }
            catch (Exception ex)
            {
            }

            return 0;
        }


        /// <summary>
        /// A new T with only ID set is enough, because DeleteAsync deletes by primary key and
        /// ignores the other fields. It returns the rows deleted, which is 0 when the id is absent.
        /// </summary>
        public async Task<int> DeleteItem<T>(int id) where T:IBusinessEntity, new ()
        {
            try
            {
                var item = new T();
                item.ID = id;
                return await database.DeleteAsync(item);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }


        /// <summary>
        /// A null or "*" companyCode deletes every row in the table. Any other code is passed to
        /// the two-argument DeleteAllRecords, which deletes only that company's rows through a
        /// bound parameter. For example, DeleteAll("Item", "ABC") ends up running delete from
        /// "Item" where CompanyCode = ? with "ABC".
        /// </summary>
        public async Task<int> DeleteAll(string sTableName, string companyCode = "*")
        {
            try
            {
               if(companyCode != null && companyCode != "*")
                {
                    return await DeleteAllRecords(sTableName, companyCode);
                }
                

                // Here the table name is formatted into the SQL without quotes, so it has to be a
                // plain identifier. DeleteAllRecords wraps it in double quotes instead.
                return await database.ExecuteAsync(String.Format("delete from {0}", sTableName)).ConfigureAwait(false);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        /// <summary>
        /// Deletes one company's rows whose IsNew column equals keepNew, with the bool bound as an
        /// integer. Passing true removes the rows marked new; passing false removes the rest.
        /// </summary>
        public async Task<int> DeleteAllRecords(string sTable, string companyCode , bool keepNew)
        {
            try
            {

                return await database.ExecuteAsync(String.Format("delete from {0} where CompanyCode = ? and IsNew = ?", sTable), companyCode, keepNew).ConfigureAwait(false);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        public async Task<int> DeleteAllRecords(string sTableName, string companyCode = "*")
        {
            try
            {
                string condition = "";
                var args = new object[0];

                // "*" means every row, with no WHERE clause and no arguments. Any other value,
                // including null, adds a bound CompanyCode filter. A null binds NULL, and
                // CompanyCode = NULL is never true in SQL, so nothing is deleted.
                if(companyCode != "*")
                {
                    condition = " where CompanyCode = ?";
                    args = new object[] { companyCode };
                }

                // Example: ("Item", "ABC") yields delete from "Item" where CompanyCode = ? with
                // args { "ABC" }, while ("Item", "*") yields delete from "Item".
                var sql = String.Format("delete from \"{0}\"{1}", sTableName, condition);
                return await database.ExecuteAsync(sql, args);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }
       
        

        
        /// <summary>
        /// CountAsync maps T to its table and counts every row. Any failure returns 0.
        /// </summary>
        public async Task<int> Count<T>() where T: IBusinessEntity, new()
        {
            try
            {
                return await database.Table<T>().CountAsync();
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }
        #endregion

        //<summary>
        //********************string replicas of the generic funct
        // Unfortunately - string IDs don't seem to work in the generics solution?
        //********************
        //</summary>

        #region String Functions

        public async Task<T> GetItemString<T>(string id) where T : IBusinessStringEntity, new()
        {
            // Same lookup as GetItem, but by a string primary key. A missing row or any error
            // gives default(T).
            try
            {
                T item = await database.GetAsync<T>(id);
                return item;
            }
            catch (SQLiteException ex)
            {
                // This will happen if there's not a record that matches the id
            }
            catch (Exception ex)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Whole-table read for string-keyed entities. Errors give an empty list.
        /// </summary>
        public async Task<IEnumerable<T>> GetItemsString<T>() where T : IBusinessStringEntity, new()
        {
            try
            {
                return await database.Table<T>().ToListAsync();
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            

            return new List<T>();
        }

        /// <summary>
        /// Despite the parameter name, this is an equality match on CompanyCode, not a LIKE
        /// pattern. The table name is the class name of T, so the query only finds a table stored
        /// under that same name.
        /// </summary>
        public async Task<IEnumerable<T>> GetItemsString<T>(string likeCompany) where T : IBusinessStringEntity, new()
        {
            try
            {
                return await database.QueryAsync<T>(String.Format("select * from \"{0}\" where CompanyCode = ?", typeof(T).Name), likeCompany);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }



            return new List<T>();
        }

        /// <summary>
        /// Entities with a null or empty ID get 0 and are never written, since a string key must
        /// come from the caller rather than from SQLite. Otherwise an update is tried first, and if
        /// it changes no row the entity is inserted. Example: saving ID "X1" when no such row
        /// exists updates 0 rows, then inserts and returns 1.
        /// </summary>
        public async Task<int> SaveItemString<T>(T item) where T : IBusinessStringEntity
        {
            int result = 0;

            try
            {
                if (item.ID != null && item.ID != "")
                {
                     result = await database.UpdateAsync(item);
                    //have a solution where you insert if the update doesn't work
                    if (result == 0)
                        result = await database.InsertAsync(item); 
                    

                    
                    return result;
                }
                else
                {
                    return 0;
                }
            }
            catch (SQLiteException ex)
            {
                // This exception happens when you have Microsoft Skype installed on the device.
                // It interferes with the lower level data file access and you'll get a sqlite attempt
                // to write to a read-only database item exception.
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        /// <summary>
        /// Hands the batch to UpdateAllString, so every item is upserted in one transaction. An
        /// empty sequence returns 0 without opening one.
        /// </summary>
        public async Task<int> SaveAllItemsString<T>(IEnumerable<T> items) where T : IBusinessStringEntity
        {
            try
            {
                if (items.Count() > 0)
                {
                    var ar = await UpdateAllString(items);
                    
                    return ar;
                }

            }
            catch (SQLiteException ex)
            {
                // This exception happens when you have Microsoft Skype installed on the device.
                // It interferes with the lower level data file access and you'll get a sqlite attempt
                // to write to a read-only database item exception.
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        /// <summary>
        /// Runs an update-or-insert for each object on the synchronous connection passed to the
        /// transaction callback. If any object throws, RunInTransactionAsync rolls the whole batch
        /// back and this method returns 0, so no partial count is reported. Example: two existing
        /// objects and one new one give 1 + 1 + (0 then insert 1), for a total of 3.
        /// </summary>
        public async Task<int> UpdateAllString(System.Collections.IEnumerable objects)
        {
            var rowsAffected = 0;

            try
            {
                await database.RunInTransactionAsync((connection) =>
                {
                    foreach (var r in objects)
                    {
                        // Update matches by primary key. A result of 0 means no row has that key
                        // yet, so the object is inserted instead.
                        var record = connection.Update(r);

                        if (record == 0)
                        {
                            record = connection.Insert(r);
                        }

                        rowsAffected += record;
                    }
                });

                return rowsAffected;
            }
            catch (SQLiteException ex)
            {
                // This exception happens when you have Microsoft Skype installed on the device.
                // It interferes with the lower level data file access and you'll get a sqlite attempt
                // to write to a read-only database item exception.
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        /// <summary>
        /// Plain insert with no update fallback. An insert that fails, for example on a key that
        /// already exists, is caught and gives 0. Null or empty IDs return 0 without a write.
        /// </summary>
        public async Task<int> InsertItemString<T>(T item) where T : IBusinessStringEntity
        {
            try
            {
                if (item.ID != null && item.ID != "")
                {
                    return await database.InsertAsync(item);
                }
                else
                {
                    return 0;
                }
            }
            catch (SQLiteException ex)
            {
                // This exception happens when you have Microsoft Skype installed on the device.
                // It interferes with the lower level data file access and you'll get a sqlite attempt
                // to write to a read-only database item exception.
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        /// <summary>
        /// Like DeleteItem: a blank T carrying only the string ID is enough for a delete by primary
        /// key.
        /// </summary>
        public async Task<int> DeleteItemString<T>(string id) where T : IBusinessStringEntity, new()
        {
            try
            {
                var item = new T();
                item.ID = id;
                return await database.DeleteAsync(item);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }


        /// <summary>
        /// Counts with raw SQL, using the class name of T as the quoted table name. Errors give 0.
        /// </summary>
        public async Task<int> CountString<T>() where T : IBusinessStringEntity, new()
        {
            try
            {
                var tableName = typeof(T).Name;
                //can't use the count function with a dynamic generic (ATM)

                var retValue = await database.ExecuteScalarAsync<int>(String.Format("select count(*) from \"{0}\"", tableName));

                return retValue;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }


        /// <summary>
        /// Lets you count the items of a table, optionally for a single company.
        /// </summary>
        /// <param name="tablename">What table is to be counted?</param>
        /// <param name="companyCode">Which company is counted? Leave empty to count all.</param>
        /// <returns></returns>
        public async Task<int> Count (string tablename, string companyCode)
        {
            // A null or empty companyCode counts the whole table. Otherwise only rows whose
            // CompanyCode equals it are counted, with the code bound as a parameter.
            try
            {
                // This allows us to count without a filter for a particular company
                if (!string.IsNullOrEmpty(companyCode))
                {
                    string filter = "CompanyCode";

                    return await database.ExecuteScalarAsync<int>(String.Format("select count(*) from \"{0}\" where {1} = ?", tablename, filter), companyCode);
                }

                return await database.ExecuteScalarAsync<int>(String.Format("select count(*) from \"{0}\"", tablename));
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }


        /// <summary>
        /// This replaces the old clean table stuff
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="list"></param>
        /// <returns>The number of records deleted</returns>
        public async Task<int> DeleteMissingRecords(string tablename, string[] list)
        {
            // Keeps only rows whose ID appears in list and deletes every other row of the table,
            // across all companies. Example: list {"A","B"} runs delete from "T" where ID not in
            // ('A','B'). The IDs are written into the SQL as literals by QuoteList rather than
            // bound, so the statement grows with the list.
            var recordsDeleted = 0;
            try
            {
                await database.RunInTransactionAsync((connection) =>
                {
                    string sList = QuoteList(list);

                    //clean up the records not present in the latest sync
                    string sql = String.Format("delete from \"{0}\" where ID not in ({1})",
                        tablename, sList);

                    // recordsDeleted is captured by the callback and read after the transaction
                    // completes. An exception inside the callback rolls the delete back, and the
                    // method returns 0.
                    recordsDeleted = connection.Execute(sql);
                });

                return recordsDeleted;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }



        /// <summary>
        /// Same as DeleteMissingRecords but limited to one company, so rows of other companies are
        /// untouched even when their IDs are not in list.
        /// </summary>
        public async Task<int> DeleteMissingCompanyRecords(string tablename, string[] list, string companyCode)
        {
            var recordsDeleted = 0;
            try
            {
                await database.RunInTransactionAsync((connection) =>
                {
                    string sList = QuoteList(list);

                    //clean up the records not present in the latest sync
                    string sql = String.Format("delete from \"{0}\" where ID not in ({1}) and CompanyCode = ?",
                        tablename, sList);

                    recordsDeleted = connection.Execute(sql, companyCode);
                });

                return recordsDeleted;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }


        /// <summary>
        /// Deletes one company's sales orders that are not in list, but only those with OrderType
        /// 'S' and with IsDirty and IsNew both 0. Orders edited or created locally therefore
        /// survive the cleanup.
        /// </summary>
        public async Task<int> DeleteAgingSalesOrders(string[] list, string companyCode, double days = 180)
        {
            var recordsDeleted = 0;
            try
            {
                await database.RunInTransactionAsync((connection) =>
                {
                    string sList = QuoteList(list);

                    //clean up the records not present in the latest sync
                    string sql = String.Format("delete from SalesOrder where IsDirty = 0 and IsNew = 0 and ID not in ({0}) and OrderType = 'S' and CompanyCode = ?",
                        sList);

                    recordsDeleted = connection.Execute(sql, companyCode);
                });

                return recordsDeleted;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }


        public async Task<int> DeleteAgingInvoices(string[] list, string companyCode, double days = 180)
        {
            var recordsDeleted = 0;
            try
            {
                // The cutoff is midnight of today's local date minus days. With the default 180,
                // only invoices dated before the day 180 days ago can go.
                DateTime dtPast = DateTime.Now.Date.AddDays(-days);

                await database.RunInTransactionAsync((connection) =>
                {
                    string sList = QuoteList(list);

                    //clean up the records not present in the latest sync
                    string sql = String.Format("delete from Invoice where ID not in ({0}) and CompanyCode = ? and InvoiceDate < ?",
                        sList);

                    // The cutoff is bound as a yyyy-MM-dd string, so the comparison with
                    // InvoiceDate is textual. It orders correctly only when InvoiceDate is stored
                    // in a form that sorts the same way.
                    recordsDeleted = connection.Execute(sql, companyCode, dtPast.ToString("yyyy-MM-dd"));
                }).ConfigureAwait(false);

                return recordsDeleted;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        /// <summary>
        /// Turns the IDs into a comma-separated list of SQL string literals, doubling embedded
        /// single quotes and writing null as ''. Example: {"A", "O'K", null} becomes 'A','O''K',''.
        /// An empty array gives an empty string, so callers build not in (), which SQLite accepts
        /// and treats as true for every row. A null array makes Select throw, which the callers
        /// catch and turn into 0.
        /// </summary>
        private static string QuoteList(string[] list)
        {
            return string.Join(",", list.Select(s => "'" + (s ?? "").Replace("'", "''") + "'"));
        }

    
        #endregion

        /// <summary>
        /// Removes sales order lines whose SalesOrderNo matches no SalesOrder ID. A line with a
        /// NULL SalesOrderNo is kept, because NOT IN yields NULL for it. There is no try/catch
        /// here, so SQLite errors reach the caller.
        /// </summary>
        public async Task<int> DeleteOrphanedItems()
        {
            string sQuery = @"delete from ""SalesOrderItem"" where SalesOrderNo not in (select distinct ID from ""SalesOrder"")";

            return await database.ExecuteAsync(sQuery).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs caller-supplied SQL and maps each result row to T by column name. A null args array
        /// is replaced with an empty one, so the call binds no parameters. Errors give an empty
        /// list.
        /// </summary>
        public async Task<List<T>> QueryString<T>(string query, params object[] args)where T: new()
        {
            if (args == null)
                args = new object[0];

            try
            {
                return await database.QueryAsync<T>(query, args).ConfigureAwait(false);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }
            return new List<T>();
        }

        /// <summary>
        /// Returns the first column of the first row as T. On error it returns new T(), which is 0
        /// for numeric types and a fresh object, not null, for classes.
        /// </summary>
        public async Task<T> QueryStringNonList<T>(string query, params object[] args) where T : new()
        {
            if (args == null)
                args = new object[0];

            try
            {
                return await database.ExecuteScalarAsync<T>(query, args).ConfigureAwait(false);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }
            return new T();
        }


        /// <summary>
        /// Works on a batch of at most limit sales orders whose ItemCount is -1, taken in ID order
        /// after skipping offset. For each one it recomputes ItemCount and an ItemsAsString summary
        /// that joins each line's ItemCode and QuantityOrdered with four spaces, one line per row,
        /// in no guaranteed order. Example: lines A qty 2 and B qty 5 give "A    2" and "B    5" on
        /// separate lines and ItemCount 2, while an order with no lines gets ItemCount 0 and a NULL
        /// ItemsAsString. Once updated, an order no longer has ItemCount -1.
        /// </summary>
        public async Task UpdateOrderItemCounts(int offset = 0, int limit = 100)
        {
            string query = "update SalesOrder set ItemsAsString = (select group_concat(SalesOrderItem.ItemCode || '    ' || SalesOrderItem.QuantityOrdered, '\n') ItemsAsString from SalesOrderItem where SalesOrderItem.SalesOrderNo = SalesOrder.ID), ItemCount = (select count(*) ItemCount from SalesOrderItem where SalesOrderItem.SalesOrderNo = SalesOrder.ID) where SalesOrder.ID in (select ID from SalesOrder where ItemCount = ? order by ID limit ? offset ?)";

           
            // The three arguments fill the placeholders in order: -1 for ItemCount, then limit,
            // then offset. Errors are not caught here.
            await database.ExecuteAsync(query, -1, limit, offset).ConfigureAwait(false);
        }

        /// <summary>
        /// Same batching as UpdateOrderItemCounts, applied to Invoice and its InvoiceItem lines
        /// joined on InvoiceNo.
        /// </summary>
        public async Task UpdateInvoiceItemCounts(int offset = 0, int limit = 100)
        {
            string query = "update Invoice set ItemsAsString = (select group_concat(InvoiceItem.ItemCode || '    ' || InvoiceItem.QuantityOrdered, '\n') ItemsAsString from InvoiceItem where InvoiceItem.InvoiceNo = Invoice.ID), ItemCount = (select count(*) ItemCount from InvoiceItem where InvoiceItem.InvoiceNo = Invoice.ID) where Invoice.ID in (select ID from Invoice where ItemCount = ? order by ID limit ? offset ?)";

            await database.ExecuteAsync(query, -1, limit, offset).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a non-query statement and returns the number of rows changed. Any error gives 0.
        /// </summary>
        public async Task<int> ExecuteQuery(string query, params object[] args)
        {
            if (args == null)
                args = new object[0];

            try
            {
                return await database.ExecuteAsync(query, args).ConfigureAwait(false);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }
            return 0;

        }

        /// <summary>
        /// Runs a scalar query on the connection. Both a null result and any error yield
        /// default(T), so 0 or null cannot be told apart from a failure.
        /// </summary>
        public async Task<T> ExecuteScalarAsync<T>(string query, params object[] args)
        {
            if (args == null)
                args = new object[0];

            try
            {
                var result = await database.ExecuteScalarAsync<T>(query, args).ConfigureAwait(false);

                if (result == null)
                    return default(T);
                else
                    return result;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Goes through this class's ExecuteScalarAsync, which already maps errors to 0, then
        /// round-trips the value through ToString and long.TryParse. For a long this returns the
        /// same number; for example, 42 stays 42.
        /// </summary>
        public async Task<long> ExecuteLongAsync(string query, params object[] args)
        {
            if (args == null)
                args = new object[0];

            try
            {
                var result = await this.ExecuteScalarAsync<long>(query, args).ConfigureAwait(false);
                long result1;

                long.TryParse(result.ToString(), out result1);


                return result1;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;

        }

        /// <summary>
        /// Same pattern for decimal. The value is formatted and parsed back with the current
        /// culture on both sides, so the number read comes back unchanged, or 0 if parsing fails.
        /// </summary>
        public async Task<decimal> ExecuteDecimalAsync(string query, params object[] args)
        {
            if (args == null)
                args = new object[0];

            try
            {
                var result = await this.ExecuteScalarAsync<decimal>(query, args).ConfigureAwait(false);
                decimal result1;

                decimal.TryParse(result.ToString(), out result1);


                return result1;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;

        }

        /// <summary>
        /// Unlike the long and decimal versions, this calls the connection directly, so errors are
        /// caught here and give 0. The count(*) query in IsMultiBinEnabled4Whse runs through this
        /// method.
        /// </summary>
        public async Task<int> ExecuteIntAsync(string query, params object[] args)
        {
            if (args == null)
                args = new object[0];

            try
            {
                var result = await database.ExecuteScalarAsync<int>(query, args).ConfigureAwait(false);
                int result1;

                int.TryParse(result.ToString(), out result1);

                return result1;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return 0;

        }

        /// <summary>
        /// Returns the scalar as a string. The result is null on error and also when the query
        /// yields NULL or no row.
        /// </summary>
        public async Task<string> ExecuteStringAsync(string query, params object[] args)
        {
            if (args == null)
                args = new object[0];

            try
            {
                return await database.ExecuteScalarAsync<string>(query, args).ConfigureAwait(false);
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }

            return null;

        }


        // Helpers...
        public async Task<List<Model.TableSyncDateStamp>> TableSyncDateStamps(string companyCode)
        {
            // Loads every TableSyncDateStamp row and filters in memory, keeping rows whose
            // CompanyCode equals companyCode by case-sensitive ordinal comparison. Rows with a
            // null CompanyCode are skipped, and a null argument returns an empty list.
            var dateItems = await GetItems<Model.TableSyncDateStamp>();

            return dateItems.Where(i => i.CompanyCode!=null &&  i.CompanyCode.Equals(companyCode)).ToList();
        }


        /// <summary>
        /// Reads only the newest SyncDate with SyncType 1, using order by desc limit 1. With no
        /// such row the scalar comes back 0, which selects the fallback message. Errors are not
        /// caught here.
        /// </summary>
        public async Task<string> LastDatabaseSync()
        {      
            // Make quick work of it with a single sql statement... saves fetching 3000 records.
            var lastSyncUnix = await database.ExecuteScalarAsync<long>("select SyncDate from SyncHistory where SyncType = ? order by SyncDate desc limit 1", 1).ConfigureAwait(false);

            if (lastSyncUnix > 0)
            {
               
                var lastSyncDate = lastSyncUnix.FromUnixTime();
                // Humanize(1) keeps only the largest time unit, so an age of 3 days 5 hours reads
                // as "3 days". The difference is taken from UtcNow, so FromUnixTime must yield a
                // UTC time for the age to come out right.
                var dtString = (DateTime.UtcNow - lastSyncDate).Humanize(1);

                return string.Format("It has been {0} since the data was read from Sage.", dtString);
            }

            return "No sync can be found on this device.";
        }


        // private members


        class ColumnInfo
        {
            public int cid { get; set; }

            public string name { get; set; }
        }

        #region Public Members...

        public async Task<bool> UDFFieldExists(string fieldName, string tableName)
        {
            bool isExist = false;

            try
            {
                var t =  await database.QueryAsync<ColumnInfo>(string.Format("PRAGMA table_info({0})", tableName), "");

                return t.FirstOrDefault(f => f.name.NullToEmptyString().Equals(fieldName, StringComparison.InvariantCultureIgnoreCase)) != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("UDFFieldExists error: {0}", ex.Message);
            }




            return isExist;
        }


        /// <summary>
        /// Counts Warehouse rows for this company whose ERPCode is warehouseCode and whose
        /// IsMultiBin is true, bound as 1. One or more matching rows means multi-bin is on.
        /// ExecuteIntAsync already maps errors to 0, which reads as disabled.
        /// </summary>
        public async Task<bool> IsMultiBinEnabled4Whse(string companyCode, string warehouseCode)
        {
            //if its enabled for this company then return it as true
            bool isEnabled = false;

            try
            {
                var result = await ExecuteIntAsync("select count(*) as MultiBin from Warehouse where CompanyCode = ? and ERPCode = ? and IsMultiBin = ?", companyCode, warehouseCode, true);


                isEnabled = result > 0;

            }
            catch
            {
            }


            return isEnabled;
        }


        #endregion

    }
}
