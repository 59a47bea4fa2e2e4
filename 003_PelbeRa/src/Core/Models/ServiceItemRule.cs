/*
 * JSON model of a service item rule, with GetRule choosing the rule that applies to the org's
 * employee for a given job.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ServiceItemRule
    {

	    [JsonProperty("ruleType")]
	    public ServiceItemRuleType RuleType;

	    [JsonProperty("jobGuid", NullValueHandling = NullValueHandling.Ignore)]
	    public Guid? JobGuid;

	    [JsonProperty("serviceItemGuid")]
	    public Guid? ServiceItemGuid;

        /// <summary>
        /// Looks up the employee's list in orgCon.ServiceItemRules. A rule whose JobGuid equals
        /// jobGuid returns at once; otherwise the last rule with a null JobGuid is the fallback.
        /// Example: rules [A(job X), B(null)] with jobGuid Y return B, with no list the result is
        /// null.
        /// </summary>
        public static ServiceItemRule GetRule(OrgCon orgCon, Guid? jobGuid)
        {
			         
            List<ServiceItemRule> rules;
            if(orgCon.ServiceItemRules.TryGetValue(orgCon.Employee.Guid, out rules))
            {

                ServiceItemRule backup = null;
                for(int i = 0; i < rules.Count; i++)
                {
                    ServiceItemRule rule = rules[i];            
                    if(rule.JobGuid == jobGuid)
                    {
                        return rule;
                    }
                    else if (rule.JobGuid == null)
                    {
                        backup = rule;
                    }
                }

                if(backup != null)
                {
                    return backup;
                }

			}

			return null;
		}
    }
}
