/*
 * Pairs one organization's auth token Guid with its OrgCon, read from authToken and
 * organizationConfig.
 */
using Newtonsoft.Json;
using System;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class AuthResponseItem
    {
        [JsonProperty("authToken")]
        public Guid AuthToken { get; set; }

        [JsonProperty("organizationConfig")]
        public OrgCon OrgCon { get; set; }
    }
}
