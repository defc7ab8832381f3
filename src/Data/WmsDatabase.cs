/*
 * Wraps one synchronous SQLite connection as the data service. It offers get, save, delete and
 * count helpers for entities with int keys and with string keys, raw-SQL helpers that splice table
 * names and placeholder lists into queries, a cached default-setup row, and PutAwayData, which
 * loads a downloaded setup package into local tables. Construction opens the connection and
 * creates the eight tables, and ResetDatabase drops and recreates them. Most operations hold a
 * static lock and turn exceptions into an empty result (0, default or an empty list), so callers
 * cannot tell a failure from an empty table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Data;
using Evtetro.WMS.Sync.Data;
using SQLite;
using XLabs.Ioc;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Services;
using Company = Evtetro.WMS.Desktop.DataAccess.Company;
using Modification = Evtetro.WMS.Desktop.DataAccess.Modification;
using PortalDevice = Evtetro.WMS.Desktop.DataAccess.PortalDevice;

namespace Evtetro.WMS.Data
{
    public class WmsDatabase : IDataService
    {
        
        /// <summary>
        /// Static, so calls are serialized across every WmsDatabase instance, even though each
        /// instance holds its own connection.
        /// </summary>
        static object locker = new object();
        SQLiteConnection database;
        public WmsDatabase()
        {
            
            // The XLabs resolver must already have an ISQLite registered when this constructor
            // runs.
            var connection = Resolver.Resolve<ISQLite>();
            database = connection.GetConnection();
             // CreateTable leaves existing tables and rows in place, so running this on every
             // construction keeps the data.
             CreateTables();
        }

        public WmsDatabase(ISQLite connection)
        {
            database = connection.GetConnection();
            CreateTables();
        }
        private void CreateTables()
        {
            database.CreateTable<DefSetup>();
            database.CreateTable<WMSUser>();
            database.CreateTable<Modification>();
            database.CreateTable<WMSProfile>();
            database.CreateTable<Company>();
            database.CreateTable<PortalDevice>();
            database.CreateTable<Warehouse>();
            database.CreateTable<ChatMessage>();
        }
        public void ResetDatabase()
        {
            database.DropTable<DefSetup>();
            database.DropTable<WMSUser>();
            database.DropTable<Modification>();
            database.DropTable<WMSProfile>();
            database.DropTable<Company>();
            database.DropTable<PortalDevice>();
            database.DropTable<Warehouse>();
            database.DropTable<ChatMessage>();

            
            CreateTables();
            // This assigns through the property, so the setter also runs SaveDefaultSetting. The
            // next read reloads from the now-empty table and gets a fresh DefSetup.
            DefaultSetting = null;
        }

        #region thread records int handling
        /// <summary>
        /// When no row has this key, Get throws, and the catch returns default(T), which is null
        /// for class entities.
        /// </summary>
        public T GetItem<T>(int id) where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                try
                {
                    return database.Get<T>(id);
                }
                catch (SQLiteException ex)
                {
                    return default(T);
                }
                catch (Exception ex)
                {
                    return default(T);
                }
            }
        }

        public IEnumerable<T> GetItems<T>() where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                try
                {
                    // ToList runs the query while the lock is still held.
                    return (from i in database.Table<T>() select i).ToList();
                }
                catch (SQLiteException ex)
                {
                    return new List<T>();
                }
                catch (Exception ex)
                {
                    return new List<T>();
                }
            }
        }

        public int SaveItem<T>(T item) where T : IBusinessEntity
        {
            lock (locker)
            {
                try
                {
                    // An ID of 0 marks a new item. After an update the method returns the item's
                    // ID, but after an insert it returns Insert's row count, not a key.
                    if (item.ID != 0)
                    {

                        // Update's row count is ignored. A nonzero ID with no stored row writes
                        // nothing and still returns the ID.
                        database.Update(item);
                        return item.ID;
                    }
                    else
                    {
                        return database.Insert(item);
                    }
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }

        }

        public int SaveAllItems<T>(IEnumerable<T> items)
        {
            lock (locker)
            {
                try
                {
                    // An empty sequence returns 0 without touching the database. UpdateAll only
                    // changes rows that already exist.
                    if (items.Count() > 0)
                    {
                        return database.UpdateAll(items);
                    }
                    return 0;
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }

                
            }
           
        }

        public int DeleteItem<T>(int id) where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                try
                {
                    // The delete matches on the primary key, so a fresh T carrying only the ID is
                    // enough.
                    return database.Delete<T>(new T { ID = id });
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
        }

        public int DeleteAll(string sTableName, string companyCode = "*")
        {
            try
            {
                // Both "*" and null delete the whole table. Any other code is sent to
                // DeleteAllRecords, so DeleteAll("Invoice","C1") runs: delete from "Invoice" where
                // CompanyCode = ?.
                if(companyCode != null && companyCode != "*")
                {
                    return DeleteAllRecords(sTableName, companyCode);
                }
                database.BeginTransaction();
                // A table name cannot be a bound parameter, so it is quoted into the SQL text.
                string sQuery = string.Format("delete from \"{0}\"", sTableName); 
                var rowsAffected = database.Execute(sQuery);
                database.Commit();
                return rowsAffected;
            }
            catch (SQLiteException ex)
            {
                database.Rollback();
                return 0;
            }
            catch (Exception ex)
            {
                database.Rollback();
                return 0;
            }

        }

        /// <summary>
        /// Deletes only rows of this company whose IsNew equals keepNew. For example, passing false
        /// removes the rows whose IsNew is false.
        /// </summary>
        public int DeleteAllRecords(string sTable, string companyCode, bool keepNew)
        {
            lock (locker)
            {
                try
                {
                    database.BeginTransaction();
                    string sQuery = string.Format("delete from \"{0}\" where CompanyCode = ? and IsNew = ?", sTable);
                    var rowsAffected = database.Execute(sQuery, companyCode, keepNew);
                    database.Commit();
                    return rowsAffected;
                }
                catch (SQLiteException ex)
                {
                    database.Rollback();
                    return 0;
                }
                catch (Exception ex)
                {
                    database.Rollback();
                    return 0;
                }
                
            }
            
        }

        /// <summary>
        /// The default "*" deletes every row. Any other value, including null, adds a CompanyCode
        /// filter, and a null binding matches no rows because CompanyCode = NULL is never true in
        /// SQL.
        /// </summary>
        public int DeleteAllRecords(string sTableName, string companyCode = "*")
        {
            lock(locker)
            {
                try
                {
                    string sCompany = "";
                    // With no filter the args array stays empty, so Execute binds nothing.
                    object[] args = new object[0];
                    if(companyCode != "*")
                    {
                        sCompany = " where CompanyCode = ?";
                        args = new object[] { companyCode };
                    }
                    string sQuery = string.Format("delete from \"{0}\"{1}", sTableName,  sCompany);
                    database.BeginTransaction();
                    var rowsAffected = database.Execute(sQuery, args);
                    database.Commit();
                    return rowsAffected;
                }
                catch (SQLiteException ex)
                {
                    database.Rollback();
                    return 0;
                }
                catch (Exception ex)
                {
                    database.Rollback();
                    return 0;
                }   
            }
        }

        public int Count<T>() where T : new()
        {
            lock(locker)
            {
                try
                {
                    // Table<T>().Count() is sent to SQLite as a count query, not counted in
                    // memory.
                    return database.Table<T>().Count();
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
        }

        #endregion
        #region thread records string handling
        /// <summary>
        /// Same lookup as GetItem, but for entities keyed by a string ID.
        /// </summary>
        public T GetItemString<T>(string id) where T : IBusinessStringEntity, new()
        {
            lock (locker)
            {
                try
                {
                    return database.Get<T>(id);
                }
                catch (SQLiteException ex)
                {
                    return default(T);
                }
                catch (Exception ex)
                {
                    return default(T);
                }
            }
        }

        public IEnumerable<T> GetItemsString<T>() where T : new()
        {
            lock (locker)
            {
                try
                {
                    // The query is returned without being enumerated, so it actually runs when the
                    // caller enumerates it, after the lock has been released.
                    return (from i in database.Table<T>() select i);
                }
                catch (SQLiteException ex)
                {
                    return new List<T>();
                }
                catch (Exception ex)
                {
                    return new List<T>();
                }
            }
        }


        public IEnumerable<T> GetItemsString<T>(string likeCompany) where T : new()
        {
            lock (locker)
            {
                try
                {
                    // The table name comes from typeof(T).Name. Despite the parameter name, the
                    // CompanyCode match is exact equality.
                    return database.Query<T>(string.Format("select * from \"{0}\" where CompanyCode = ?", typeof(T).Name), likeCompany);
                }
                catch (SQLiteException ex)
                {
                    return new List<T>();
                }
                catch (Exception ex)
                {
                    return new List<T>();
                }
            }
        }

        /// <summary>
        /// This is an upsert: an Update that changes 0 rows means no row has this key, so the item
        /// is inserted. A null or empty ID returns 0 and writes nothing.
        /// </summary>
        public int SaveItemString<T>(T item) where T : IBusinessStringEntity
        {
            int iNbRec = 0;
            lock (locker)
            {
                try
                {

                    if (item.ID != null && item.ID != "")
                    {

                        iNbRec = database.Update(item);
                        if (iNbRec == 0)
                            iNbRec = database.Insert(item);
                        return iNbRec;
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
                
            }
        }

        public int SaveAllItemsString<T>(IEnumerable<T> items)
        {
            lock (locker)
            {
                try
                {
                    if (items.Count() > 0)
                    {
                        // UpdateAllString takes no lock itself, so it runs here under the lock
                        // already held.
                        return UpdateAllString(items);
                    }
                    return 0;
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
                
            }
        }

        /// <summary>
        /// RunInTransaction commits only if every item succeeds. Any exception rolls back the whole
        /// batch and returns 0, even after c has grown. Example: 3 items, 2 already stored → 2
        /// updates + 1 insert = 3.
        /// </summary>
        public int UpdateAllString(System.Collections.IEnumerable objects)
        {
            var c = 0;
            try
            {
                database.RunInTransaction(() =>
                {
                    foreach (var r in objects)
                    {
                        var nbRec = database.Update(r);
                        if (nbRec == 0)
                            nbRec = database.Insert(r);
                        
                        c += nbRec;
                    }
                });
                return c;
            }
            catch (SQLiteException ex)
            {
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        public int InsertItemString<T>(T item) where T : IBusinessStringEntity
        {
            lock (locker)
            {
                try
                {

                    if (item.ID != null && item.ID != "")
                    {
                        // A key that already exists makes Insert throw a SQLiteException, which
                        // returns 0.
                        return database.Insert(item);
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
                
            }
        }

        public int DeleteItemString<T>(string id) where T : IBusinessStringEntity, new()
        {
            lock (locker)
            {
                try
                {
                    return database.Delete<T>(new T { ID = id });
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
        }
        #endregion

        #region global scope thread records string and int handling direct access
        public int CountString<T>() where T: new()
        {
            lock (locker)
            {
                try
                {
                    string sTableName = typeof(T).Name;
                    // ExecuteScalar takes the same lock again, which works because C# locks are
                    // re-entrant on the same thread.
                    return ExecuteScalar<int>(string.Format("select count(*) from \"{0}\"", sTableName));
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
        }

        public int Count(string tablename, string companyCode)
        {
            lock (locker)
            {
                try
                {
                    string sCompany = "";
                    object[] args = new object[0];
                    // Unlike DeleteAllRecords, a null or empty companyCode counts the whole table.
                    // Only a nonempty code filters.
                    if (!string.IsNullOrEmpty(companyCode))
                    {
                        sCompany = " where CompanyCode = ?";
                        args = new object[] { companyCode };
                    }
                    string sQuery = string.Format("select count(*) from \"{0}\"{1}", tablename, sCompany);
                    return ExecuteScalar<int>(sQuery, args);
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
        }

        public int DeleteMissingRecords(string tablename, string[] list)
        {
            lock (locker)
            {
                try
                {
                    database.BeginTransaction();
                    // Builds one placeholder per ID, e.g. list {"A","B"} gives: delete from "T"
                    // where ID not in (?,?), with the IDs bound in order.
                    string sList = string.Join(",", list.Select(s => "?").ToArray());
                                
                    string sQuery = string.Format("delete from \"{0}\" where ID not in ({1})", tablename, sList);
                    var rowsAffected = database.Execute(sQuery, list.Cast<object>().ToArray());
                    database.Commit();
                    return rowsAffected;
                }
                catch (SQLiteException ex)
                {
                }
                catch (Exception ex)
                {
                }

                // Reached only when an exception was caught, because the success path returns
                // before this point.
                database.Rollback();
                return 0;
            }
        }

        public int DeleteMissingCompanyRecords(string tablename, string[] list, string companyCode)
        {
            lock (locker)
            {
                try
                {
                    database.BeginTransaction();
                    string sList = string.Join(",", list.Select(s => "?").ToArray());

                    string sQuery = string.Format("delete from \"{0}\" where ID not in ({1}) and CompanyCode = ?", tablename, sList);
                    // The company code goes last to match the trailing placeholder after the ID
                    // list.
                    var args = list.Cast<object>().Concat(new object[] { companyCode }).ToArray();
                    var rowsAffected = database.Execute(sQuery, args);
                    database.Commit();
                    return rowsAffected;
                }
                catch (SQLiteException ex)
                {
                }
                catch (Exception ex)
                {
                }

                database.Rollback();
                return 0;
            }
        }

        public int DeleteAgingInvoices(string[] list, string companyCode, double days = 180)
        {
            lock (locker)
            {
                try
                {
                    // The cutoff is today's date minus days, bound as a yyyy-MM-dd string. It
                    // deletes Invoice rows of this company that are absent from list and have an
                    // InvoiceDate below the cutoff. With days = 180, only invoices older than 180
                    // days are affected.
                    var dt = DateTime.Now.Date;
                    DateTime dtAged = dt.AddDays(-days);
                    database.BeginTransaction();
                    string sList = string.Join(",", list.Select(s => "?").ToArray());

                    string sQuery = string.Format("delete from Invoice where ID not in ({0}) and CompanyCode = ? and InvoiceDate < ?"
                        , sList);
                    var args = list.Cast<object>().Concat(new object[] { companyCode, dtAged.ToString("yyyy-MM-dd") }).ToArray();
                    var rowsAffected = database.Execute(sQuery, args);
                    database.Commit();
                    return rowsAffected;
                }
                catch (SQLiteException ex)
                {
                }
                catch (Exception ex)
                {
                }

                database.Rollback();
                return 0;
            }
        }

        public List<T> QueryString<T>(string query, params object[] args) where T : new()
        {
            lock (locker)
            {
                try
                {
                    // The raw SQL result is mapped onto T by column name.
                    return database.Query<T>(query, args);
                }
                catch (SQLiteException ex)
                {
                    return new List<T>();
                }
                catch (Exception ex)
                {
                    return new List<T>();
                }
            }
        }

        public T ExecuteScalar<T>(string query, params object[] args)
        {
            lock (locker)
            {
                try
                {
                    var cmd = database.CreateCommand(query, args);
                    // On failure this returns default(T), so numeric callers such as CountString
                    // read 0.
                    return cmd.ExecuteScalar<T>();
                }
                catch (SQLiteException ex)
                {
                    return default(T);
                }
                catch (Exception ex)
                {
                    return default(T);
                }
            }
        }

        public long ExecuteLong(string query, params object[] args)
        {
            // ExecuteScalar already yields a long. The string round trip returns 0 when parsing
            // fails.
            var val = ExecuteScalar<long>(query, args);
            long result;
            
            long.TryParse(val.ToString(), out result);
            return result;
        }

        public int ExecuteInt(string query, params object[] args)
        {
            var val = ExecuteScalar<int>(query, args);
            int result;

            int.TryParse(val.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Only SQLiteException is caught here, so any other exception reaches the caller.
        /// </summary>
        public int ExecuteQuery(string query, params object[] args)
        {
            lock (locker)
            {
                try
                {
                    return database.Execute(query, args);
                }
                catch (SQLiteException ex)
                {
                    return 0;
                }
            }
        }

        #endregion

        #region Default Setting and user
        /// <summary>
        /// Cache for the single DefSetup row. It is null until the first read and reset to null by
        /// ResetDatabase.
        /// </summary>
        private DefSetup  _defaulsetting;

        public DefSetup  DefaultSetting
        {
            // Loads lazily on first access and afterwards returns the cached object.
            get
            {
                if (_defaulsetting == null)
                {
                    _defaulsetting = GetDefSetup();
                }
                return _defaulsetting;
            }
            set
            {
                // Assigning a value persists it immediately.
                _defaulsetting = value;
                SaveDefaultSetting(); 
            }
        }
        

        public int SaveDefaultSetting()
        {
            
            // InsertOrReplace keys on DefSetup's primary key, so the stored row is overwritten
            // rather than duplicated.
            return database.InsertOrReplace(_defaulsetting);

        }

        /// <summary>
        /// An empty table yields a new, unsaved DefSetup. Nothing is written until
        /// SaveDefaultSetting runs.
        /// </summary>
        private DefSetup GetDefSetup()
        {
            if (Count<DefSetup>() > 0)
                return database.Table<DefSetup>().FirstOrDefault();
            else
                return new DefSetup();
        }
        #endregion



        #region Setup Data
        public void PutAwayData(WMSSetup setup)
        {
            // Every step, including companies, warehouses and modifications, sits inside this
            // check, so a package with no users changes nothing.
            if (setup.Users.Count > 0)
            {
                var usrs = setup.Users;
                // The Select is used only for its side effect, and ToList forces it to run over
                // every user. Each user's ID becomes its ERPCode.
                usrs.Select(c => { c.ID = c.ERPCode; c.Validated = true;
                    return c;
                }).ToList();

                foreach (var usr in usrs)
                {
                    // Takes the profile of the first user in the package with the same ERPCode.
                    var prof = setup.Users.Where(user => user.ERPCode == usr.ERPCode).Select(user => user.WMSProfile).FirstOrDefault();

                    if (prof != null)
                        usr.ProfileId = prof.ProfileId;
                }
                try
                {
                    // The table is cleared first, so the save that follows inserts every user.
                    DeleteAllRecords("User");
                }
                catch
                {
                }
                SaveAllItemsString(usrs);
                
                // The Profile table is emptied, and nothing in this method refills it.
                DeleteAllRecords("Profile");

                if (setup.Companies.Count > 0)
                {
                    // Both CompanyCode and ID are set from ERPCode.
                    setup.Companies.Select(c => { c.CompanyCode = c.ERPCode; return c; }).ToList();

                    var comps = setup.Companies;
                    comps.Select(c => { c.ID = c.ERPCode; return c; }).ToList();
                    SaveAllItemsString(comps);
                }
                if (setup.Warehouses.Count > 0)
                {
                    // Warehouse keys combine the warehouse and company codes, e.g. "W1" in company
                    // "C1" gives "W1||C1", so the same warehouse code in two companies stays
                    // distinct.
                    setup.Warehouses.Select(c => { c.ID = String.Format("{0}||{1}", c.ERPCode, c.CompanyERPCode); return c; }).ToList();
                    setup.Warehouses.Select(c => { c.CompanyCode = c.CompanyERPCode; return c; }).ToList();
                    DeleteAllRecords("Warehouse");
                    SaveAllItemsString(setup.Warehouses);

                    // The warehouses are also written through the async service on a background
                    // task that is not awaited. PutAwayData returns before it finishes, and errors
                    // only go to the console.
                    var datasync = Resolver.Resolve<IDataAsyncService>();
                    Task.Run(async () =>
                    {
                        try
                        {
                            await datasync.SaveAllItemsString(setup.Warehouses);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("error saving warehouses: {0}", ex.Message);
                        }
                    });
                }

                // A null list leaves both the cache and the table untouched. An empty list clears
                // the table and replaces the cache.
                if (setup.Modifications != null)
                {
                    _modifications = setup.Modifications;

                    DeleteAllRecords("Modification");
                    if (setup.Modifications.Count > 0)
                    {
                        // InsertAll uses the connection directly, so the lock is taken here.
                        lock (locker) { database.InsertAll(setup.Modifications); }
                    }
                }
            }
        }
            
                
        /// <summary>
        /// An in-memory copy that starts empty and is set only by PutAwayData. It is not reloaded
        /// from the Modification table.
        /// </summary>
        List<Modification> _modifications = new List<Modification>();
        public List<Modification> Modifications
        {
            get
            {
                return _modifications;
            }



        } 
        #endregion




    }
}
