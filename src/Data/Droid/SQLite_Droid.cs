/*
 * Supplies SQLite connections for the Android build: a synchronous connection to one database file
 * and an asynchronous connection to a second file, both in the folder the runtime reports as
 * MyDocuments. Callers reach them through ISQLite and ISQLiteAsync, and WmsDatabase takes the
 * synchronous one.
 */
using System;
using Evtetro.WMS.Data.Droid;
using Evtetro.WMS.Sync.Data;


namespace Evtetro.WMS.Data.Droid
{
    public class SQLite_Droid : ISQLite
	{
	public SQLite_Droid()
		{}


      
        /// <summary>
        /// Each call opens a new connection, which the caller then owns.
        /// </summary>
        public SQLite.SQLiteConnection GetConnection()
        {
            string db = "wmsuser.db3";
            string dbPath = System.IO.Path.Combine(GetDatabasePath(), db);

            // The false argument makes sqlite-net store DateTime values as text instead of ticks.
            var conn = new SQLite.SQLiteConnection(dbPath, false);

            return conn;
        }
        public string GetDatabasePath()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            return path;
        }

        public string GetDocumentsPath()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            return path;
        }
  }

    public class SQLiteAsync_Droid : ISQLiteAsync
    {
        public SQLiteAsync_Droid()
        { }



        public SQLite.SQLiteAsyncConnection GetConnection()
        {
            string db = "wmsdata.db3";
            string dbPath = System.IO.Path.Combine(GetDatabasePath(), db);

            return new SQLite.SQLiteAsyncConnection(dbPath, false);
        }
        public string GetDatabasePath()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            return path;
        }

        /// <summary>
        /// Clears sqlite-net's shared pool of async connections, so the next GetConnection opens
        /// the file again.
        /// </summary>
        public void ResetPool()
        {
            SQLite.SQLiteAsyncConnection.ResetPool();
        }

    }
}
