/*
 * Login reply listing organization entries, each with its own token and config, read from orgs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class AuthResponse : BaseResponse
    {
        [JsonProperty("orgs")]
        public List<AuthResponseItem> Orgs { get; set; }
    }
}
