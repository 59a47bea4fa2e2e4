// Stand-in for Xamarin.Auth (Account, AccountStore on Android): accounts per service kept in one file in the
// app's files, encrypted with a key derived from the store password (a wrong password cannot read it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Android.Content;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        const string FileName = "accounts.store";
        static readonly object fileLock = new object();

        readonly string path;
        readonly string password;

        AccountStore(string path, string password)
        {
            this.path = path;
            this.password = password;
        }

        public static AccountStore Create(Context context, string password)
        {
            return new AccountStore(Path.Combine(context.FilesDir.Path, FileName), password);
        }

        class Entry
        {
            public string ServiceId { get; set; }
            public Account Account { get; set; }
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (fileLock)
                return Read().Where(e => e.ServiceId == serviceId).Select(e => e.Account).ToList();
        }

        // Saving an account replaces the service's account of the same user name.
        public void Save(Account account, string serviceId)
        {
            lock (fileLock)
            {
                var entries = Read();
                entries.RemoveAll(e => e.ServiceId == serviceId && e.Account.Username == account.Username);
                entries.Add(new Entry { ServiceId = serviceId, Account = account });
                Write(entries);
            }
        }

        List<Entry> Read()
        {
            if (!File.Exists(path))
                return new List<Entry>();
            var bytes = File.ReadAllBytes(path);
            var salt = bytes.Take(16).ToArray();
            var iv = bytes.Skip(16).Take(16).ToArray();
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(salt);
                var plain = aes.DecryptCbc(bytes.Skip(32).ToArray(), iv);
                return JsonSerializer.Deserialize<List<Entry>>(Encoding.UTF8.GetString(plain));
            }
        }

        void Write(List<Entry> entries)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(salt);
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(entries)), aes.IV);
                File.WriteAllBytes(path, salt.Concat(aes.IV).Concat(cipher).ToArray());
            }
        }

        byte[] DeriveKey(byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
        }
    }
}
