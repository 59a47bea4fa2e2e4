/*
 * Stores a JSON account string as an AES-encrypted file and keeps the AES key, IV, a format
 * version and an HMAC of the plaintext in a Xamarin.Auth AccountStore entry. SaveAccountAsJSON
 * loads or creates that entry, hashes the new JSON and, only when the hash differs from the stored
 * one, saves the entry first and then writes the encrypted file. LoadAccountAsJSON reads the entry
 * and the file, decrypts the file, then recomputes the HMAC and discards the text if it does not
 * match the stored value. Both public methods log and swallow exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using NorriNo.Business;
using NorriNo.Toolkit;
using Xamarin.Auth;


// .mop - Metadata Object Persistence file
// Use a .mop file extension to reduce the likelihood of inappropriate viewing/editing

namespace NorriNo.Droid.Business
{
    /// <summary>
    /// Shared state lives in two places that must stay in step: the AccountStore entry, with hex
    /// key, IV and HMAC, and the encrypted file on disk.
    /// </summary>
    public class AccountDataStore : IAccountDataStore
    {
        /// <summary>
        /// The encrypted file's name, placed in the directory returned by GetAccountStorageDir.
        /// </summary>
        static string orgConFilename = "bort.mop";
       
        /// <summary>
        /// Service name under which the Account entry is saved and looked up.
        /// </summary>
        static string KeyStoreName = "norrino";

        static string AccountStorePassword = "<account-store-password>";

        #region xamarin.auth / xamarin.essentials
        /// <summary>
        /// Returns the first Account saved for the service, or null when none exists, which Save
        /// treats as "create new secrets".
        /// </summary>
        private Account getSecretData()
        {
            return AccountStore.Create(Android.App.Application.Context, AccountStorePassword).FindAccountsForService(KeyStoreName).FirstOrDefault();
        }

        /// <summary>
        /// Creates a fresh entry with a random AES key and IV from GetAlgorithm(null, null), each
        /// hex-encoded so it fits the string-only Properties dictionary.
        /// </summary>
        private Account createSecretData()
        {
            // Make some data up to put into the METADATA, but we really just need key and IV
            AesManaged algorithm = GetAlgorithm(null,null);
            
            Account account = new Account
            {
                Username = "orgCons"
            };


            // "1.0.0" is the only version that both LoadAccountAsJSON and SaveAccountAsJSON
            // accept.
            account.Properties.Add("version", "1.0.0");
            account.Properties.Add("key", ByteArrayToString(algorithm.Key));
            account.Properties.Add("iv", ByteArrayToString(algorithm.IV));
            // Stays blank until SaveAccountAsJSON stores the hash of the first JSON it writes.
            account.Properties.Add("hmac", "");

            return account;
        }

        /// <summary>
        /// Logs and rethrows, so a failed save stops SaveAccountAsJSON before the file is encrypted
        /// with secrets that were not stored.
        /// </summary>
        private void saveSecretData(Account accountData)
        {
            try
            {
                AccountStore.Create(Android.App.Application.Context, AccountStorePassword).Save(accountData, KeyStoreName);
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception trying to save to keychain/store: {0}", ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// BitConverter gives dash-separated uppercase pairs; for example {0x0A, 0xFF} becomes
        /// "0A-FF" and then "0AFF".
        /// </summary>
        private static string ByteArrayToString(byte[] ba)
        {
            string hex = BitConverter.ToString(ba);
            return hex.Replace("-", "");
        }

        /// <summary>
        /// Inverse of ByteArrayToString. For example, "0AFF" gives {0x0A, 0xFF}. An odd-length
        /// string makes the final Substring(i, 2) throw.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }


        /// <summary>
        /// Returns the decrypted JSON, or null when there is no entry, an unknown or missing
        /// version, no file, an HMAC mismatch, or any exception.
        /// </summary>
        public string LoadAccountAsJSON()
        {
            string result = null;

            try
            {
                //
                // First - load/recreate Key & IV from securely stored data
                //
                Account accountData = getSecretData();


                if (accountData != null)
                {
                    if (accountData.Properties.TryGetValue("version", out string version))
                    {
                        if (version == "1.0.0")
                        {
                            string basePath = GetAccountStorageDir();

                            //
                            // Read and decrypt contents of file to string
                            //
                            string filename = Path.Combine(basePath, orgConFilename);

                            if (File.Exists(filename))
                            {
                                byte[] cipherBytes = File.ReadAllBytes(filename);

                                // A wrong key or corrupt data makes decryption throw, and the
                                // outer catch then turns that into a null result.
                                result = decryptData(cipherBytes, accountData);

                                // After file is decrypted successfully check the file-level HMAC
                                string storedHMAC = accountData.Properties["hmac"]; // wish this was a base64 string
                                // Uses the AES key bytes as the HMAC key, just as
                                // SaveAccountAsJSON does, and compares the two values as uppercase
                                // hex strings.
                                string localHMAC = computeHMAC(StringToByteArray(accountData.Properties["key"]), result);
                                if (storedHMAC != localHMAC)
                                {
                                    Logger.LogError("HMACs don't match on decrypted blog: {0}", orgConFilename);
                                    // Decrypted text that fails the HMAC check is never returned.
                                    result = null;  // discard the invalid data
                                }
                            }
                            else
                            {
                                Logger.LogInfo("OrgCon file does not exist: {0}", filename);
                            }
                        }
                        else
                        {
                            Logger.LogError("Unknown crypto version # in vault: {0}", version);
                        }
                    }
                    else
                    {
                        // Version missing or unreadable
                        Logger.LogError("accountData loaded, but version key missing!");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and never reach the caller, so callers only see null.
                Logger.LogError("Error in LoadAccountAsJSON: {0}", ex);
            }

            return result;    
        }

        #region Crypto helper functions
        /// <summary>
        /// HMAC-SHA256 yields 32 bytes, which become a 64-character hex string.
        /// </summary>
        private string computeHMAC(byte[] key, byte[] baseStringBytes)
        {
            var hmac = new HMACSHA256(key);
            byte[] hashBytes = hmac.ComputeHash(baseStringBytes);
            return ByteArrayToString(hashBytes);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the string, so the Load and Save paths hash the same bytes for
        /// the same text.
        /// </summary>
        public string computeHMAC(byte[] key, string baseString)
        {
            // convert orgcon to byte array implicitly UTF8
            byte[] baseStringBytes = Encoding.UTF8.GetBytes(baseString);

            return computeHMAC(key, baseStringBytes);
        }
        #endregion 


        /// <summary>
        /// Order matters: the AccountStore entry with its new HMAC is saved before the file is
        /// written, so the file on disk never uses secrets that failed to save.
        /// </summary>
        public void SaveAccountAsJSON(string jsonString)
        {
            try
            {
                //
                // First - load/recreate Key & IV from securely stored data
                //
                Account accountData = getSecretData();

                // A missing entry or a missing version both lead to fresh random secrets, so any
                // earlier file can no longer be decrypted.
                if (accountData == null)
                {
                    // the data is somewhat arbitrary - just create it if it's not there
                    accountData = createSecretData();
                }
                else if (!accountData.Properties.TryGetValue("version", out string version))
                {
                    // This really should never happen unless we change the storage type
                    Logger.LogError("accountData loaded, but version key missing - regenerating");
                    accountData = createSecretData();
                }
                
                // Reads the version again because accountData may have been replaced in either
                // branch above.
                accountData.Properties.TryGetValue("version", out string verStr);

                if(verStr == "1.0.0")
                {

                    //
                    // Compute stored string HMAC
                    //
                    byte[] orgConStringBytes = Encoding.UTF8.GetBytes(jsonString);
                    // The HMAC of the new JSON, keyed with the stored AES key, acts as a change
                    // detector before anything is written.
                    string jsonHmac = computeHMAC(StringToByteArray(accountData.Properties["key"]), orgConStringBytes);

                    // Check against accountData HMAC - we don't want to rewrite
                    // the file unnecessarily, but we definitely want to rewrite the vault
                    if (accountData.Properties["hmac"] != jsonHmac)
                    {
                        // Write the orgcon data HMAC to the vault metadata
                        accountData.Properties["hmac"] = jsonHmac;

                        // write the metadata (credential storage) first in case it fails
                        // with throttling, failure, otherwise we won't be able to decrypt
                        // what we save
                        saveSecretData(accountData);

                        //
                        // Encrypt string to file
                        //
                        byte[] encrBytes = Encrypt(jsonString, accountData);

                        // The directory is created if needed, so the write below has a
                        // destination.
                        string basePath = GetAccountStorageDir();

                        string filename = Path.Combine(basePath, orgConFilename);

                        // Replaces any previous file completely with the new ciphertext.
                        File.WriteAllBytes(filename, encrBytes);
                    }
                }
                else
                {
                    // if this ever happens, it should be after a thought-out release
                    throw new Exception("cannot save - storage version unknown");
                }
            }
            catch (Exception ex)
            {
                // Failures, including the unknown-version exception above, are only logged, so the
                // caller cannot tell that the save did not happen.
                Logger.LogError("Error in SaveAccountAsJSON: {0}", ex);
            }
        }
        #region Crypto Helper functions

        /// <summary>
        /// Rebuilds the key and IV from their hex strings in accountData, encrypts the UTF-8 bytes
        /// and returns the raw ciphertext.
        /// </summary>
        private static byte[] Encrypt(string textToEncrypt, Account accountData)
        {
            string keyStr = accountData.Properties["key"];
            string ivStr = accountData.Properties["iv"];

            byte[] keyBytes = StringToByteArray(keyStr);
            byte[] ivBytes = StringToByteArray(ivStr);

            // Key and IV are not null here, so GetAlgorithm uses them rather than generating new
            // ones.
            AesManaged algorithm = GetAlgorithm(keyBytes, ivBytes);

            // finally encrypt it
            if(textToEncrypt == null ||textToEncrypt == "")
            { 
                return null;
            }

            byte[] result;
            using (var encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV))
            {
                var inputBytes = Encoding.UTF8.GetBytes(textToEncrypt);

                result = InMemoryCrypt(inputBytes, encryptor);
            }

            return result;
        }

        /// <summary>
        /// Mirror of Encrypt: the same hex key and IV, then UTF-8 decoding of the plaintext bytes.
        /// </summary>
        private string decryptData(byte[] cipherBytes, Account accountData)
        {
            string keyStr = accountData.Properties["key"];
            string ivStr = accountData.Properties["iv"];

            byte[] keyBytes = StringToByteArray(keyStr);
            byte[] ivBytes = StringToByteArray(ivStr);

            string result = null;
            AesManaged algorithm = GetAlgorithm(keyBytes, ivBytes);
           
            byte[] decryptedBytes;
            using (var decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV))
            {
                decryptedBytes = InMemoryCrypt(cipherBytes, decryptor);
            }
            result = Encoding.UTF8.GetString(decryptedBytes);

            return result;
        }

        //
        // if keyBytes null, generate random
        //
        private static AesManaged GetAlgorithm(byte[] keyBytes, byte[] ivBytes)
        {
            // The size checks only log warnings; the key length actually used is that of the bytes
            // assigned below, or of the generated key.
            var algorithm = new AesManaged();
            if (algorithm.KeySize != 256)
            {
                Logger.LogWarning("Expected 256, got {0} for AesManaged.KeySize", algorithm.KeySize);
            }
            if (algorithm.BlockSize != 128)
            {
                Logger.LogWarning("Expected 128, got {0} for AesManaged.BlockSize", algorithm.BlockSize);
            }

            // A null key means "create new secrets": both key and IV are generated, and ivBytes is
            // ignored.
            if (keyBytes == null)
            {
                algorithm.GenerateKey();
                algorithm.GenerateIV();
            }
            else
            {
                algorithm.Key = keyBytes;

                algorithm.IV = ivBytes;
            }

            return algorithm;
        }

        /// <summary>
        /// Disposing the CryptoStream flushes the final block and its padding into memory, which is
        /// why ToArray is called only after the using block. MemoryStream.ToArray still works after
        /// the stream is closed.
        /// </summary>
        private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
        {
            var memory = new MemoryStream();

            using (var stream = new CryptoStream(memory, transform, CryptoStreamMode.Write))
            {
                stream.Write(data, 0, data.Length);
            }

            return memory.ToArray();
        }
        #endregion

        /// <summary>
        /// Takes the parent of FilesDir and appends "/databases"; for example, ".../files" becomes
        /// ".../databases".
        /// </summary>
        private string GetAccountStorageDir()
        {
            // /data/user/0/com.norrino.android.client/files != context.filesDir.path (/data/data...)
            string docPath = Android.App.Application.Context.FilesDir.Path;

            string basePath = docPath.Substring(0, docPath.LastIndexOf('/')) + "/databases";

            Directory.CreateDirectory(basePath);

            return basePath;
        }
    }
}
