using System;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Validators
{
    public sealed class ServiceItemValidator
    {
        public static void ValidateServiceItem(OrgCon orgCon, Job job, ServiceItem serviceItem)
        {
            // Disabled and Optional never block a clock event, whatever job or item is given.
            if (orgCon.ServiceItemSetting == ServiceItemSetting.Disabled
                || orgCon.ServiceItemSetting == ServiceItemSetting.Optional)
            {
                return;
            }

            bool required = false;
            if (orgCon.ServiceItemSetting == ServiceItemSetting.Required)
            {
                required = true;
            }
            else if (orgCon.ServiceItemSetting == ServiceItemSetting.Custom)
            {
                // A null job passes a null Guid, so the rule lookup depends on GetRule's handling
                // of that.
                ServiceItemRule rule = ServiceItemRule.GetRule(orgCon, job?.Guid);
                // check if job has specific service item rule
                if (rule != null)
                {
                    // Only a Required rule type makes the item mandatory; any other rule type for
                    // the job leaves it optional.
                    if (rule.RuleType == ServiceItemRuleType.Required)
                    {
                        required = true;
                    }
                }
                // if job rule does not exist, check if there's a global rule
                else if (orgCon.ServiceItemSetting == ServiceItemSetting.Required 
                    && orgCon.AvailableServiceItems.Count > 0 
                    && serviceItem == null)
                {
                        required = true;
                }
            }

            // Even when required, the check only applies if the org offers service items.
            if (required && orgCon.AvailableServiceItems.Count > 0 && serviceItem == null)
            {
                throw new ValidationException("Service item is required");
            }
        }
    }
}
