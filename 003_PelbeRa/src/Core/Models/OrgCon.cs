using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeRa.Helpers.Converters;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// The /orgcon endpoint returns the state of the employee upon the initial login.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(OrgConConverter))]
    public sealed class OrgCon
    {
        /// <summary>
        /// The server side version number for this serialized data
        /// it should be within a valid range
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }
        [JsonProperty("customerGuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? CustomerGuid { get; set; }

        /// <summary>
        /// Our domain, this is used to construct the URL
        /// example: https://{domain}.norrino.com
        /// </summary>
        [JsonProperty("domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Security token, required in all requests to endpoints, but not in
        /// login or test.
        /// </summary>
        [JsonProperty("accessKey")]
        public Guid? accessKey { get; set; }

        /// <summary>
        /// Company name, as it appears in the login form.
        /// </summary>
        [JsonProperty("companyName")]
        public String CompanyName { get; set; }

        /// <summary>
        /// Company-wide settings for this logged in employee
        /// </summary>
        [JsonProperty("companySettings")]
        public CompanySettings CompanySettings { get; set; }

        /// <summary>
        /// Settings regarding job requirements for this employee
        /// </summary>
        [JsonProperty("jobCodeRequiredForClockIn")]
        public JobSetting JobSetting { get; set; }

        /// <summary>
        /// Setting regarding service item requirements for this employee
        /// </summary>
        [JsonProperty("serviceItemRequired")]
        public ServiceItemSetting ServiceItemSetting { get; set; }

        /// <summary>
        /// Setting regarding service item behavior for this employee
        /// </summary>
        [JsonProperty("serviceItemCodeBehavior")]
        public ServiceItemBehaviorSetting ServiceItemBehaviorSetting { get; set; }

        /// <summary>
        /// Information about this employee
        /// </summary>
        [JsonProperty("employee")]
        public Employee Employee { get; set; }

        /// <summary>
        /// Carries no JsonProperty, so with opt-in serialization the JSON serializer never reads or
        /// writes it; it keeps the defaults set in the constructor unless code assigns it.
        /// </summary>
        public Settings Settings { get; set; }

        /// <summary>
        /// What is the current clocked in status
        /// </summary>
        [JsonProperty("currentState")]
        public State CurrentState { get; set; }

        /// <summary>
        /// List of jobs this employee and org has access to at this time
        /// </summary>
        [JsonProperty("availableJobs")]
        public List<Job> AvailableJobs { get; set; }

        /// <summary>
        /// List of additional jobs that are visible when clocking out (used with "Show All Jobs At Once" job setting)
        /// </summary>
        [JsonProperty("additionalJobs")]
        public List<Job> AdditionalJobs { get; set; }

        /// <summary>
        /// List of additional service items that are visible when clocking out
        /// </summary>
        [JsonProperty("additionalServiceItems")]
        public List<ServiceItem> AdditionalServiceItems { get; set; }

        /// <summary>
        /// An mapping of employee guid to the job related employee rules
        ///  Only available on Bi-Directional devices
        /// </summary>
        [JsonProperty("jobRules", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<Guid, JobRule> JobRules { get; set; }

        /// <summary>
        /// List of service items this employee and org has access to at this time
        /// </summary>
        [JsonProperty("availableServiceItems")]
        public List<ServiceItem> AvailableServiceItems { get; set; }

        /// <summary>
        /// A mapping of service item guid to the job related service item rules
        /// Only available on Bi-Directional devices
        /// </summary>
        [JsonProperty("serviceItemRules", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<Guid, List<ServiceItemRule>> ServiceItemRules { get; set; }

        /// <summary>
        /// List of groups this employee has access to at this time
        /// </summary>
        [JsonProperty("managedGroups")]
        public List<Group> ManagedGroups { get; set; }

        /// <summary>
        /// List of groups this employee is a member of
        /// </summary>
        [JsonProperty("memberOfGroups")]
        public List<Guid> MemberOfGroups { get; set; }

        /// <summary>
        /// List of Custom Fields this organization can have
        /// </summary>
        [JsonProperty("customFields")]
        [JsonConverter(typeof(CustomFieldListConverter))]
        public List<BaseCustomField> CustomFields { get; set; }

        /// <summary>
        /// App preferences - Settings for staring the embedded webapp
        /// </summary>
        [JsonProperty("AppSettings")]
        public AppSettings AppSettings { get; set; }

        /// <summary>
        /// Geofencing details for this organization
        /// </summary>
        [JsonProperty("geofences")]
        public Geofences Geofences { get; set; }

        /// <summary>
        /// List of user hide buttons.
        /// </summary>
        [JsonProperty("HideMenu")]
        public HideMenu HideMenu { get; set; }

        /// <summary>
        /// Create a new OrgCon
        /// </summary>
        public OrgCon()
        {
            // Lists and dictionaries start empty so the lookup and sort helpers can loop over them
            // without null checks when the payload omits them.
            this.CompanySettings = new CompanySettings();
            AvailableJobs = new List<Job>();
            JobRules = new Dictionary<Guid, JobRule>();
            AvailableServiceItems = new List<ServiceItem>();
            ServiceItemRules = new Dictionary<Guid, List<ServiceItemRule>>();
            ManagedGroups = new List<Group>();
            MemberOfGroups = new List<Guid>();
            CustomFields = new List<BaseCustomField>();
            this.Settings = new Settings();
            this.HideMenu = new HideMenu();
            // AppSettings stays null until the payload supplies it, so callers must check it
            // before use.
            this.AppSettings = null;
        }
        #region SDK helper functions

        /// <summary>
        /// Helper function to return the effective clock in report setting
        /// since Employee level settings of none will not cause a report to be produced
        /// </summary>
        public ClockReportSetting GetClockInReportSetting()
        {
            // A value of Employee defers to the employee's own setting; any other value is the
            // org-wide answer.
            ClockReportSetting setting = this.Settings.ClockInReportSetting;
            if (setting == ClockReportSetting.Employee)
            {
                // Needs Employee and its Settings to be set, or this throws.
                setting = this.Employee.Settings.ClockInReportSetting;
            }
            return setting;
        }

        /// <summary>
        /// Helper function to return the effective clock out report setting
        /// since Employee level settings of none will not cause a report to be produced
        /// </summary>
        public ClockReportSetting GetClockOutReportSetting()
        {
            ClockReportSetting setting = this.Settings.ClockOutReportSetting;
            if (setting == ClockReportSetting.Employee)
            {
                setting = this.Employee.Settings.ClockOutReportSetting;
            }

            return setting;
        }

        /// <summary>
        /// Helper function to return the effective location settings preference
        /// </summary>
        public LocationSettingsPreference GetLocationSettingsPreference()
        {
            LocationSettingsPreference setting = this.Settings.LocationSettings.SettingsPreference;

            if (setting == LocationSettingsPreference.Employee)
            {
                setting = this.Employee.Settings.LocationSettings.SettingsPreference;
            }

            return setting;
        }

        /// <summary>
        /// Helper function to return the effective continuous tracking setting
        /// </summary>
        public ContinuousTrackingSetting GetContinuousTrackingSetting()
        {
            // Whether to defer is decided by the org's SettingsPreference, not by this setting's
            // own value.
            ContinuousTrackingSetting setting = this.Settings.LocationSettings.ContinuousTrackingSetting;

            if (this.Settings.LocationSettings.SettingsPreference == LocationSettingsPreference.Employee)
            {
                setting = this.Employee.Settings.LocationSettings.ContinuousTrackingSetting;
            }

            return setting;
        }

        /// <summary>
        /// Helper function to return the effective offline clock setting
        /// </summary>
        public OfflineClockSetting GetOfflineClockSetting()
        {
            OfflineClockSetting setting = this.Settings.OfflineClockSetting;
            if (setting == OfflineClockSetting.Employee)
            {
                setting = this.Employee.Settings.OfflineClockSetting;
            }
            return setting;
        }

        /// <summary>
        /// Helper function to return the effective horizontal accuracy
        /// </summary>
        public double GetGpsAccuracy()
        {
            // Same as continuous tracking: the org's SettingsPreference decides, so an org
            // preference of Employee takes the employee's accuracy even when the org value is set.
            double accuracy = this.Settings.LocationSettings.GpsAccuracy;
            if (this.Settings.LocationSettings.SettingsPreference == LocationSettingsPreference.Employee)
            {
                accuracy = this.Employee.Settings.LocationSettings.GpsAccuracy;
            }

            return accuracy;
        }

        /// <summary>
        /// Helper function to return the effective GPS timeout
        /// </summary>
        public double GetGpsTimeout()
        {
            double timeout = this.Settings.LocationSettings.GpsTimeout;
            if (this.Settings.LocationSettings.SettingsPreference == LocationSettingsPreference.Employee)
            {
                timeout = this.Employee.Settings.LocationSettings.GpsTimeout;
            }

            return timeout;
        }

        /// <summary>
        /// Helper function to determine whether or not location tracking is enabled
        /// </summary>
        public bool IsLocationTrackingEnabled()
        {
            return GetLocationSettingsPreference() == LocationSettingsPreference.Enabled;
        }

        /// <summary>
        /// Helper function to determine whether or not continuous tracking is enabled
        /// </summary>
        public bool IsContinuousTrackingEnabled()
        {
            return GetContinuousTrackingSetting() == ContinuousTrackingSetting.Enabled;
        }

        /// <summary>
        /// Helper function to determine whether or not offline clock is enabled
        /// </summary>
        public bool IsOfflineClockEnabled()
        {
            return GetOfflineClockSetting() == OfflineClockSetting.Enabled;
        }

        /// <summary>
        /// Get the company domain
        /// </summary>
        public string GetCompanyURL()
        {
            // Domain is not checked; a null domain yields ".norrino.com".
            return $"{Domain}.norrino.com";
        }

        /// <summary>
        /// Get the job that coresponds to the given guid
        /// </summary>
        /// <param name="guid">The guid to find the job by</param>
        /// <returns>Job if it is found, null if not</returns>
        public Job GetJob(Guid? guid)
        {
            Job job = null;
            // A null guid returns null without scanning; otherwise the first match in
            // AvailableJobs wins and AdditionalJobs are not searched.
            if (guid != null)
            {
                foreach (var j in AvailableJobs)
                {
                    if (j.Guid.Equals(guid))
                    {
                        job = j;
                        break;
                    }
                }
            }
            return job;
        }

        /// <summary>
        /// Get the JobSetting that applies to the current employee
        /// </summary>
        public JobSetting GetJobSetting()
        {
            JobRule rule;
            // An employee rule always overrides the org-level JobSetting; the org value is only
            // the fallback when there is no rule.
            if (JobRules.TryGetValue(this.Employee.Guid, out rule))
            {
                if (rule.Setting == JobRuleSetting.Disabled)
                {
                    return JobSetting.Disabled;
                }
                else if (rule.Setting == JobRuleSetting.Optional)
                {
                    return JobSetting.Optional;
                }
                else if (rule.Setting == JobRuleSetting.Required)
                {
                    return JobSetting.Required;
                }
                // if the rule setting is custom, figure this out based off the rule type
                else if (rule.Setting == JobRuleSetting.Custom)
                {
                    if (rule.RuleType == JobRuleType.Optional)
                    {
                        return JobSetting.Optional;
                    }
                    else if (rule.RuleType == JobRuleType.Required)
                    {
                        return JobSetting.Required;
                    }
                    else if (rule.RuleType == JobRuleType.Specified)
                    {
                        // A Specified rule with no job guid falls back to Disabled rather than
                        // Required.
                        if (rule.JobGuid != null)
                        {
                            // return our mandated JobSetting
                            return JobSetting.Required;
                        }
                        return JobSetting.Disabled;
                    }
                }
                // Any rule setting or rule type not handled above counts as Disabled.
                return JobSetting.Disabled;
            }

            return JobSetting;
        }

        /// <summary>
        /// Is the Job Selection List Specified for this user?
        /// </summary>
        public bool IsJobSpecified()
        {
            JobRule rule;
            if (JobRules.TryGetValue(this.Employee.Guid, out rule))
            {
                if (rule.Setting == JobRuleSetting.Custom && rule.RuleType == JobRuleType.Specified && rule.JobGuid != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the service item that coresponds to the given guid
        /// </summary>
        /// <param name="guid">The guid to find the service item by</param>
        /// <returns>ServiceItem if it is found, null if not</returns>
        public ServiceItem GetServiceItem(Guid? guid)
        {
            ServiceItem serviceItem = null;
            if (guid != null)
            {
                foreach (var s in AvailableServiceItems)
                {
                    if (s.Guid.Equals(guid))
                    {
                        serviceItem = s;
                        break;
                    }
                }
            }
            return serviceItem;
        }

        /// <summary>
        /// Get the custom field that coresponds to the given name
        /// </summary>
        /// <param name="name">The name to find the custom field by</param>
        /// <returns>CustomField if it is found, null if not</returns>
        public BaseCustomField GetCustomField(string name)
        {
            BaseCustomField foundCustomField = null;
            // Compares with ordinal, case-sensitive Equals; a field with a null Name throws here.
            foreach (var customField in CustomFields)
            {
                if (customField.Name.Equals(name))
                {
                    foundCustomField = customField;
                    break;
                }
            }
            return foundCustomField;
        }

        /// <summary>
        /// Determine if the given custom fields guid have access to the given features
        /// </summary>
        public bool isCustomFieldAssigned(BaseCustomField customField, Guid? employeeGuid, List<Guid> groupGuids, Guid? jobGuid, Guid? serviceItemGuid, bool useServiceItemFilter)
        {
            // If the admin set the GlobalOn field to true, always allow access to the custom field.
            if (customField.GlobalOn)
            {
                // GlobalOn skips every enable and exclude list, including the exclusions applied
                // below.
                return true;
            }

            bool isAssigned = false;

            // IncludeAllItems counts only when the service item filter is on; with the filter off
            // it is ignored.
            if (useServiceItemFilter && customField.IncludeAllItems == true)
            {
                isAssigned = true;
            }

            // Any single match on job, employee, group or service item is enough to assign the
            // field.
            if (!isAssigned)
            {
                // Check the other rules when not included in all items since this takes priority
                if (jobGuid != null && customField.EnabledJobs.Contains(jobGuid))
                {
                    isAssigned = true;
                }
                if (employeeGuid != null && customField.EnabledEmployees.Contains(employeeGuid.Value))
                {
                    isAssigned = true;
                }

                if (groupGuids != null)
                {
                    for (var i = 0; i < groupGuids.Count; i++)
                    {
                        if (customField.EnabledGroups.Contains(groupGuids[i]))
                        {
                            isAssigned = true;
                        }
                    }
                }

                if (useServiceItemFilter && serviceItemGuid != null)
                {
                    if (customField.EnabledServiceItems.Contains(serviceItemGuid))
                    {
                        isAssigned = true;
                    }
                }
            }

            // With the filter off, exclusion lists are never consulted, so an excluded employee
            // still gets a field enabled for them.
            if (!useServiceItemFilter)
            {
                return isAssigned;
            }
            else
            {
                if (!isAssigned)
                {
                    return false;
                }

                // With the filter on, any exclusion match vetoes the assignment, even when
                // IncludeAllItems set it.
                if (jobGuid != null && customField.ExcludeJobs.Contains(jobGuid.Value))
                {
                    return false;
                }
                if (employeeGuid != null && customField.ExcludeEmployees.Contains(employeeGuid.Value))
                {
                    return false;
                }
                if (groupGuids != null)
                {
                    for (var i = 0; i < groupGuids.Count; i++)
                    {
                        if (customField.ExcludeGroups.Contains(groupGuids[i]))
                        {
                            return false;
                        }
                    }
                }
                if (serviceItemGuid != null)
                {
                    if (customField.ExcludeServiceItems.Contains(serviceItemGuid.Value))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Get the Custom Fields that apply to this employees
        /// </summary>
        public List<BaseCustomField> GetCustomFields(bool clockIn, Guid employeeGuid, Guid? jobGuid, Guid? serviceItemGuid, List<Guid> groupGuids, bool ignoreAdminOnlyFields = false)
        {
            var collectedCustomFields = new List<BaseCustomField>();

            foreach (var customField in CustomFields)
            {
                // Admin-only fields are dropped first, before assignment is checked.
                if (ignoreAdminOnlyFields && customField.AdminOnly)
                {
                    continue;
                }

                // A field must be web enabled, assigned and enabled for this direction; for
                // example, a field enabled only for clock-out is skipped when clockIn is true.
                if (customField.WebEnabled && isCustomFieldAssigned(customField, employeeGuid, groupGuids, jobGuid, serviceItemGuid, CompanySettings.Prefs.CustomFieldServiceItemAssignmentsEnabled))
                {
                    if ((clockIn && customField.ClockInEnabled) || (!clockIn && customField.ClockOutEnabled))
                    {
                        collectedCustomFields.Add(customField);
                    }
                }
            }

            return collectedCustomFields;
        }

        /// <summary>
        /// Cache for the merged list; it is not reset when AvailableJobs, AdditionalJobs or the
        /// sort order change later.
        /// </summary>
        private List<Job> _allVisibleJobs = null;
        /// <summary>
        /// Get the entire list of visible jobs for this user regardless of rules
        /// </summary>
        public List<Job> getAllVisibleJobs()
        {
            // Evaluate and sort the list of visible jobs if we haven't done so already
            if (_allVisibleJobs != null)
            {
                return _allVisibleJobs;
            }

            if (AdditionalJobs == null || AdditionalJobs.Count == 0)
            {
                // Without additional jobs this returns the live AvailableJobs list unsorted and
                // uncached, so callers holding it see later changes.
                return AvailableJobs;
            }

            // Copies so sorting and adding never reorder or grow AvailableJobs itself.
            List<Job> allJobs = new List<Job>(AvailableJobs);
            foreach (var additionalJob in AdditionalJobs)
            {
                allJobs.Add(additionalJob);
            }

            sortJobs(allJobs);

            // Store the allVisibleJobs so we don't have to do this again
            _allVisibleJobs = allJobs;

            return _allVisibleJobs;
        }

        private List<ServiceItem> _allVisibleServiceItems = null;
        /// <summary>
        /// Get the entire list of visible service items regardless of rules
        /// </summary>
        public List<ServiceItem> getAllVisibleServiceItems()
        {
            // Evaluate and sort the list of visible service items if we haven't done so already
            if (_allVisibleServiceItems != null)
            {
                return _allVisibleServiceItems;
            }

            if (AdditionalServiceItems == null || AdditionalServiceItems.Count == 0)
            {
                // Like jobs, this returns the live list unsorted and does not cache it.
                return AvailableServiceItems;
            }

            List<ServiceItem> allServiceItems = new List<ServiceItem>(AvailableServiceItems);
            foreach (var additionalServiceItem in AdditionalServiceItems)
            {
                allServiceItems.Add(additionalServiceItem);
            }

            sortServiceItems(allServiceItems);

            // Store the allVisibleServiceItems so we don't have to do this again
            _allVisibleServiceItems = allServiceItems;

            return _allVisibleServiceItems;
        }

        /// <summary>
        /// Perform a sort on the given jobs based on the org settings
        /// </summary>
        /// <param name="jobList">Job list</param>
        public void sortJobs(List<Job> jobList)
        {
            if (Settings.JobSortOrder == JobSortOrder.IdAsc)
            {
                // Codes compare as numbers, so 2 sorts before 10.
                jobList.Sort((x, y) => x.Code.CompareTo(y.Code));
            }
            else if (Settings.JobSortOrder == JobSortOrder.Name)
            {
                // string.Compare uses the current culture; nulls sort first.
                jobList.Sort((x, y) => string.Compare(x.Name, y.Name));
            }
        }

        /// <summary>
        /// Perform a sort on the given service items based on the org settings
        /// </summary>
        /// <param name="serviceItemList">Service item list</param>
        public void sortServiceItems(List<ServiceItem> serviceItemList)
        {
            if (Settings.ServiceItemOrder == ServiceItemOrder.IdAsc)
            {
                serviceItemList.Sort((x, y) => Nullable.Compare(x.Code, y.Code));
            }
            else if (Settings.ServiceItemOrder == ServiceItemOrder.Name)
            {
                serviceItemList.Sort((x, y) => string.Compare(x.Name, y.Name));
            }
        }

        /// <summary>
        /// Perform a sort on the given lists based onthe org setting
        /// </summary>
        public void sortLists()
        {
            // EMPLOYEES
            foreach (var group in ManagedGroups)
            {
                if (Settings.EmployeeSortOrder == EmployeeSortOrder.IdAsc)
                {
                    // Phone ids are compared as numbers when both parse, so "9" comes before "10".
                    group.Employees.Sort((x, y) => CompareCodes(x.PhoneId, y.PhoneId));
                }
                else if (Settings.EmployeeSortOrder == EmployeeSortOrder.First)
                {
                    group.Employees.Sort((x, y) => string.Compare(x.FirstName, y.FirstName));
                }
                else if (Settings.EmployeeSortOrder == EmployeeSortOrder.Last)
                {
                    group.Employees.Sort((x, y) => string.Compare(x.LastName, y.LastName));
                }
            }

            // JOBS
            sortJobs(AvailableJobs);

            // SERVICE ITEMS
            sortServiceItems(AvailableServiceItems);


            // Iterate through all the custom fields and sort them alone with their lists
            for (var i = 0; i < CustomFields.Count; i++)
            {
                var field = CustomFields[i];
                // Only list-type fields have items to reorder; the fields themselves keep their
                // order.
                if (field.Type == CustomFieldType.List)
                {
                    // Relies on every field of type List having been built as a ListCustomField,
                    // or the cast throws.
                    var listCF = (ListCustomField)field;
                    if (Settings.CustomFieldOrder == CustomFieldOrder.IdAsc)
                    {
                        listCF.ListItems.Sort((x, y) => x.Code.CompareTo(y.Code));
                    }
                    else if (Settings.CustomFieldOrder == CustomFieldOrder.Name)
                    {
                        listCF.ListItems.Sort((x, y) => string.Compare(x.Name, y.Name));
                    }
                }
            }
        }

        // Helper method that sorts numerically if possible but if not, sorts alphabetically
        private int CompareCodes(string x, string y)
        {
            double xNum, yNum;
            // When only one side parses, both are compared as strings, so mixed lists may not be
            // ordered consistently.
            if (double.TryParse(x, out xNum) && double.TryParse(y, out yNum))
            {
                return xNum.CompareTo(yNum);
            }
            else
            {
                return string.Compare(x, y);
            }
        }

        #endregion
    }
}
