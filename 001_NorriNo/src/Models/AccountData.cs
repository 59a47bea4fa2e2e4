/*
 * Serialized store of all accounts keyed by guid, plus the guid of the current account, which may
 * be null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorriNo.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class AccountData
    {
        [JsonProperty("currentAccount")]
        public Guid? CurrentAccount { get; set; }
        [JsonProperty("accounts")]
        public Dictionary<Guid, Account> Accounts { get; set; } = new Dictionary<Guid, Account>();
    }
}
