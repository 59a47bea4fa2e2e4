using System;
using System.IO;

using Newtonsoft.Json;
using NorriNo.Business;
using NorriNo.Models;
using NorriNo.Toolkit;

namespace NorriNo.Droid.Business
{
    /// <summary>
    /// Credentials or accounts an older app version left in the app's files; AccountManager
    /// migrates them once and then clears them.
    /// </summary>
    public class LegacyDataStore : ILegacyDataStore
    {
        static string legacyFilename = "legacydata.json";

        private string GetLegacyPath()
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.Path, legacyFilename);
        }

        /// <summary>
        /// Never null; isValid is false when there is no (readable) legacy data.
        /// </summary>
        public LegacyData CheckForLegacyData()
        {
            try
            {
                string path = GetLegacyPath();
                if (File.Exists(path))
                {
                    LegacyData legacyData = JsonConvert.DeserializeObject<LegacyData>(File.ReadAllText(path));
                    if (legacyData != null)
                    {
                        legacyData.isValid = legacyData.useAccounts ? legacyData.accountsDictionary != null : !string.IsNullOrEmpty(legacyData.username);
                        return legacyData;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return new LegacyData { isValid = false };
        }

        public void ClearLegacyData()
        {
            File.Delete(GetLegacyPath());
        }
    }
}
