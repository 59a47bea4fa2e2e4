/*
 * Carries a fresh OrgCon read from the organizationConfig JSON key.
 */
using Newtonsoft.Json;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public sealed class RefreshOrgResponse : BaseResponse
    {
        [JsonProperty("organizationConfig")]
        public OrgCon OrgCon { get; set; }
    }
}
