/*
 * Platform providers of SQLite database connections, one synchronous and one async; only the async
 * one can reset its connection pool.
 */
namespace Evtetro.WMS.Sync.Data
{
    public interface ISQLite
    {
        SQLite.SQLiteConnection GetConnection();
        string GetDatabasePath();
        string GetDocumentsPath();
    }

    public interface ISQLiteAsync
    {
        SQLite.SQLiteAsyncConnection GetConnection();

        string GetDatabasePath();
        void ResetPool();
    }

}
