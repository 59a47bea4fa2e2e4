using System;
using System.Collections.Generic;

namespace NorriNo.Models
{
    /// <summary>
    /// Class used when user logged out when they had storing periods
    /// but then change their preferences w/ app before logging back in
    /// </summary>
    public class LegacyData
    {
        /// <summary>
        /// Lowercase names are kept as they are because stored data may depend on them.
        /// </summary>
        public bool isValid { get; set; }
        public bool useAccounts { get; set; }
        public string domain { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public Dictionary<Guid, Account> accountsDictionary;
        public Account CurrentAccount;
    }
}
