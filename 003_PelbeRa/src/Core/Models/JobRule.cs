/*
 * JSON model of a job rule held in public fields: a setting, plus an optional rule type and job
 * guid.
 */
using System;
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class JobRule
    {

	    [JsonProperty("setting")]
	    public JobRuleSetting Setting;

		[JsonProperty("ruleType")]
		public JobRuleType? RuleType;

		[JsonProperty("jobGuid")]
		public Guid? JobGuid;

    }
}
