// Stand-in for the account store (an account with properties, kept per service); accounts are kept in a file in the app's documents folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Evtetro.WMS.Desktop
{
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; private set; }
        public Dictionary<string, string> Properties { get; private set; }
    }

    /// <summary>
    /// Accounts of each service, saved as JSON in the app's documents folder. Saving an account
    /// replaces the one with the same user name.
    /// </summary>
    public static class SecureStorageAccountStore
    {
        private class StoredAccount
        {
            public string Username { get; set; }
            public Dictionary<string, string> Properties { get; set; }
        }

        private static readonly object Gate = new object();

        public static Task<IEnumerable<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            lock (Gate)
            {
                IEnumerable<Account> accounts = Load(serviceId).Select(a => new Account(a.Username, a.Properties)).ToList();
                return Task.FromResult(accounts);
            }
        }

        public static Task SaveAsync(Account account, string serviceId)
        {
            lock (Gate)
            {
                var stored = Load(serviceId);
                stored.RemoveAll(a => a.Username == account.Username);
                stored.Add(new StoredAccount { Username = account.Username, Properties = account.Properties });
                File.WriteAllText(PathOf(serviceId), JsonSerializer.Serialize(stored));
            }
            return Task.CompletedTask;
        }

        private static List<StoredAccount> Load(string serviceId)
        {
            var path = PathOf(serviceId);
            if (!File.Exists(path))
                return new List<StoredAccount>();
            return JsonSerializer.Deserialize<List<StoredAccount>>(File.ReadAllText(path));
        }

        private static string PathOf(string serviceId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), serviceId + ".accounts.json");
        }
    }
}
