/*
 * Base view model for clock-event screens. It tracks a selected job and service item, keeps their
 * selector labels and description flags in step, and opens modal search and description pages.
 * Setting SelectedJob always rebuilds the service item list and reapplies the service item rules,
 * so a job change can clear or force the service item. ApplyJobRules and ApplyServiceItemRules use
 * the organization's rules to decide whether each selector command is created, cleared or left
 * alone. UpdateSelectedJob and UpdateServiceItem both end by calling InitializeCustomFields. All
 * state is read from AccountManager.Instance.CurrentAccount.OrgCon at the moment of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Controls;
using static NorriNo.Controls.ItemSearchPage;
using NorriNo.Helpers;
using NorriNo.Models;
using NorriNo.Pages;
using PelbeRa;
using PelbeRa.Core.Models;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public abstract class BaseClockEventViewModel : BaseContentViewModel
    {
        /// <summary>
        /// Selector label shown whenever the selection is null.
        /// </summary>
        protected const string NoJobSelectedText = "None";
        protected const string NoServiceItemSelectedText = "None";

        // Backing variables
        private string _jobSelectorText;
        private string _serviceItemSelectorText;
        private bool _hasJobDescription;
        private bool _hasServiceItemDescription;
        private Job _selectedJob;
        private ServiceItem _selectedServiceItem;
        private bool _jobsVisible;
        /// <summary>
        /// Passed straight to AppHelper.BuildAvailableJobList as a field, not through the property,
        /// so the build itself raises no property-changed notification for AvailableJobs.
        /// </summary>
        private List<SearchableItem> _availableJobs = new List<SearchableItem>();
        private bool _serviceItemsVisible;
        private List<SearchableItem> _availableServiceItems = new List<SearchableItem>();

        // Commands
        private ICommand _selectJobsCommand;
        private ICommand _selectedSericeItemCommand;

        private bool _isEnabled;

        public string JobSelectorText
        {
            get { return _jobSelectorText; }
            set { SetProperty(ref _jobSelectorText, value); }
        }
        public string ServiceItemSelectorText
        {
            get { return _serviceItemSelectorText; }
            set { SetProperty(ref _serviceItemSelectorText, value); }
        }
        public bool HasJobDescription
        {
            get { return _hasJobDescription; }
            set { SetProperty(ref _hasJobDescription, value); }
        }
        public bool HasServiceItemDescription
        {
            get { return _hasServiceItemDescription; }
            set { SetProperty(ref _hasServiceItemDescription, value); }
        }
        public Job SelectedJob
        {
            get { return _selectedJob; }
            // SetProperty's result is ignored. Assigning the same job still rebuilds the service
            // item list and reapplies the rules. With ServiceItemBehaviorSetting.UseRules, this
            // can replace or clear the service item for the new job.
            set
            {
                SetProperty(ref _selectedJob, value);
                InitializeServiceItems();
                ApplyServiceItemRules();
            }
        }
        public ServiceItem SelectedServiceItem
        {
            get { return _selectedServiceItem; }
            set { SetProperty(ref _selectedServiceItem, value); }
        }
        public bool JobsVisible
        {
            get { return _jobsVisible; }
            set { SetProperty(ref _jobsVisible, value); }
        }
        public bool ServiceItemsVisible
        {
            get { return _serviceItemsVisible; }
            set { SetProperty(ref _serviceItemsVisible, value); }
        }
        public List<SearchableItem> AvailableJobs
        {
            get { return _availableJobs; }
            set { SetProperty(ref _availableJobs, value); }
        }
        public List<SearchableItem> AvailableServiceItems
        {
            get { return _availableServiceItems; }
            set { SetProperty(ref _availableServiceItems, value); }
        }
        public ICommand SelectJobCommand
        {
            get { return _selectJobsCommand; }
            set { SetProperty(ref _selectJobsCommand, value); }
        }
        public ICommand SelectServiceItemCommand
        {
            get { return _selectedSericeItemCommand; }
            set { SetProperty(ref _selectedSericeItemCommand, value); }
        }
        public ICommand ShowJobDescriptionCommand { get; private set; }
        public ICommand ShowServiceItemDescriptionCommand { get; private set; }

        public BaseClockEventViewModel()
        {
            // This assignment already runs InitializeServiceItems and ApplyServiceItemRules, so a
            // current account with an OrgCon must exist before the view model is built. Under
            // UseRules it can reach InitializeCustomFields, so an override runs before the derived
            // constructor body has run.
            SelectedJob = null;
            SelectedServiceItem = null;
            JobSelectorText = NoJobSelectedText;
            ServiceItemSelectorText = NoServiceItemSelectedText;

            var orgCon = AccountManager.Instance.CurrentAccount.OrgCon;

            // The page is pushed modally inside a VCNavigationPage. ClearBusy and IsLoading =
            // false run once PushModalAsync completes, which is when the page is shown, not when
            // it is closed.
            ShowJobDescriptionCommand = new Command(async () =>
            {
                if (SelectedJob != null)
                {
                    // The title uses the organization's JobDisplayFormat, matching the text built
                    // in UpdateSelectedJob.
                    var itemDescriptionPage = new ItemDescriptionPage(SelectedJob.GetDisplayValue(orgCon.Settings.JobDisplayFormat), SelectedJob.Description);

                    IsLoading = true;
                    if (SetBusy() == false)
                        return;

                    await Navigation.PushModalAsync(new VCNavigationPage(itemDescriptionPage));

                    ClearBusy();
                    IsLoading = false;
                }
            }, canExecute: () => !IsLoading);
            // Mirrors the job description command, but the title uses ServiceItemDisplayFormat.
            ShowServiceItemDescriptionCommand = new Command(async () =>
            {
                if (SelectedServiceItem != null)
                {
                    IsLoading = true;

                    var itemDescriptionPage = new ItemDescriptionPage(SelectedServiceItem.GetDisplayValue(orgCon.Settings.ServiceItemDisplayFormat), SelectedServiceItem.Description);

                    if (SetBusy() == false)
                        return;

                    await Navigation.PushModalAsync(new VCNavigationPage(itemDescriptionPage));

                    ClearBusy();
                    IsLoading = false;
                }
            }, canExecute: () => !IsLoading);
        }

        /// <summary>
        /// Called after every job or service item update so subclasses can rebuild fields that
        /// depend on the current selection. It may run during base construction.
        /// </summary>
        protected abstract void InitializeCustomFields();

        /// <summary>
        /// An unknown, non-null guid becomes an "Unassigned Job" placeholder with the same guid, so
        /// the reference is kept and labelled. A known guid selects the real job. A null guid
        /// passes GetJob's result through unchanged.
        /// </summary>
        protected void UpdateSelectedJobByGuid(Guid? jobGuid)
        {
            var job = AccountManager.Instance.CurrentAccount.OrgCon.GetJob(jobGuid);
            if (job == null && jobGuid != null)
            {
                UpdateSelectedJob(MakeUnassignedJob((Guid)jobGuid));
            }
            else
            {
                UpdateSelectedJob(job);
            }
        }
        /// <summary>
        /// Assigning SelectedJob first triggers the service item rebuild and rules. The label and
        /// description flag are then computed from the job now stored.
        /// </summary>
        protected void UpdateSelectedJob(Job selectedJob)
        {
            var orgCon = AccountManager.Instance.CurrentAccount.OrgCon;

            SelectedJob = selectedJob;
            JobSelectorText = SelectedJob != null ? SelectedJob.GetDisplayValue(orgCon.Settings.JobDisplayFormat) : NoJobSelectedText;
            // True only if the employee may view job details and the job has a non-empty
            // description. The placeholder job has a description, so the flag can be true for it.
            HasJobDescription = orgCon.Employee.CanViewJobDetails == true && String.IsNullOrEmpty(SelectedJob?.Description) == false;

            InitializeCustomFields();
        }

        protected void EnableJobSelector()
        {
            // Replaces any earlier command on each call. The search page's callback sets the
            // chosen job and then pops the modal search page.
            SelectJobCommand = new Command(async () =>
            {
                IsLoading = true;

                var itemSearchPage = new ItemSearchPage(AvailableJobs,
                    async (item) =>
                    {
                        // Each AvailableJobs entry is expected to hold a Job in Value, because the
                        // cast happens with no check.
                        UpdateSelectedJob((Job)item.Value);
                        await Navigation.PopModalAsync();
                    },
                    "Job")
                {
                    Title = "Select Job"
                };

                // The search page is built before the busy check, so it is discarded if SetBusy
                // fails.
                if (SetBusy() == false)
                    return;

                await Navigation.PushModalAsync(new VCNavigationPage(itemSearchPage));

                ClearBusy();
                IsLoading = false;
            }, canExecute: () => !IsLoading);
        }

        /// <summary>
        /// Same resolution as UpdateSelectedJobByGuid. An unknown, non-null guid yields an
        /// "Unassigned Service Item" placeholder.
        /// </summary>
        protected void UpdateSelectedServiceItemByGuid(Guid? serviceItemGuid)
        {
            var serviceItem = AccountManager.Instance.CurrentAccount.OrgCon.GetServiceItem(serviceItemGuid);
            if (serviceItem == null && serviceItemGuid != null)
            {
                UpdateServiceItem(MakeUnassignedServiceItem((Guid)serviceItemGuid));
            }
            else
            {
                UpdateServiceItem(serviceItem);
            }
        }
        protected void UpdateServiceItem(ServiceItem selectedServiceItem)
        {
            var orgCon = AccountManager.Instance.CurrentAccount.OrgCon;

            SelectedServiceItem = selectedServiceItem;
            ServiceItemSelectorText = SelectedServiceItem != null ? SelectedServiceItem.GetDisplayValue(orgCon.Settings.ServiceItemDisplayFormat) : NoServiceItemSelectedText;
            // True only if the employee may view service item details and the item has a non-empty
            // description.
            HasServiceItemDescription = orgCon.Employee.CanViewServiceItemDetails == true && String.IsNullOrEmpty(SelectedServiceItem?.Description) == false;

            InitializeCustomFields();
        }

        protected void EnableSericeItemSelector()
        {
            // Built the same way as the job selector, over AvailableServiceItems. The chosen item
            // goes through UpdateServiceItem before the page is popped.
            SelectServiceItemCommand = new Command(async () =>
            {
                IsLoading = true;

                var itemSearchPage = new ItemSearchPage(AvailableServiceItems,
                    async (item) =>
                    {
                        UpdateServiceItem((ServiceItem)item.Value);
                        await Navigation.PopModalAsync();
                    },
                    "Service"
                )
                {
                    Title = "Select Service Item"
                };

                if (SetBusy() == false)
                    return;

                await Navigation.PushModalAsync(new VCNavigationPage(itemSearchPage));

                ClearBusy();
                IsLoading = false;
            }, canExecute: () => !IsLoading);
        }

        public override bool IsLoading
        {
            get
            {
                return base.IsLoading;
            }
            set
            {
                // The base value is stored first, so the !IsLoading canExecute checks see the new
                // value when bound controls re-query. The selector commands are null-checked
                // because the rules may clear them or may never create them. The description
                // commands are assigned in the constructor.
                base.IsLoading = value;

                if (SelectJobCommand != null)
                    (SelectJobCommand as Command).ChangeCanExecute();
                if (SelectServiceItemCommand != null)
                    (SelectServiceItemCommand as Command).ChangeCanExecute();
                (ShowJobDescriptionCommand as Command).ChangeCanExecute();
                (ShowServiceItemDescriptionCommand as Command).ChangeCanExecute();
            }
        }

        public virtual bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        protected void InitializeJobs()
        {
            AppHelper.BuildAvailableJobList(_availableJobs, SelectedJob, false, true);

            // Visible when jobs are not disabled and at least one is available, or whenever a job
            // is specified. Example: JobSetting.Disabled with IsJobSpecified true gives visible.
            // Enabled with an empty list and nothing specified gives hidden.
            JobsVisible = (AccountManager.Instance.CurrentAccount?.OrgCon.GetJobSetting() != JobSetting.Disabled && AvailableJobs.Count > 0) ||
                AccountManager.Instance.CurrentAccount?.OrgCon.IsJobSpecified() == true;
        }

        protected void InitializeServiceItems()
        {
            var orgCon = AccountManager.Instance.CurrentAccount?.OrgCon;

            // The clock page's list leaves out items the job's assignments block. A false result
            // means the current selection no longer fits, so the selection is cleared.
            if (AppHelper.BuildAvailableServiceItemList(_availableServiceItems, SelectedServiceItem, SelectedJob?.Guid, false, false, true) == false)
            {
                UpdateServiceItem(null);
            }

            // Under UseRules the list shows even when empty, since rules may decide the item.
            // Otherwise it shows only when the setting is not Disabled and the list has items.
            ServiceItemsVisible = (orgCon.ServiceItemSetting != ServiceItemSetting.Disabled && AvailableServiceItems.Count > 0) || orgCon.ServiceItemBehaviorSetting == ServiceItemBehaviorSetting.UseRules;
        }

        protected Job MakeUnassignedJob(Guid jobGuid)
        {
            // Code 0 and Active status let the placeholder display like a normal job while keeping
            // the original guid.
            return new Job { Guid = jobGuid, Code = 0, Name = "Unassigned Job", Description = "Viewing this job has been blocked by job assignments.", Status = JobStatus.Active };
        }
        protected ServiceItem MakeUnassignedServiceItem(Guid serviceItemGuid)
        {
            return new ServiceItem { Guid = serviceItemGuid, Code = 0, Name = "Unassigned Service Item", Description = "Viewing this service item has been blocked by service item assignments.", Status = ServiceItemStatus.Active };
        }

        /// <summary>
        /// Does nothing when the current employee has no job rule. In that case no job is set and
        /// the selector is not enabled. A custom rule with a Specified guid forces that job and
        /// clears the selector. Otherwise, a resolvable initial job is selected, and failing that
        /// the selector is enabled.
        /// </summary>
        protected void ApplyJobRules(Guid? initialJobGuid = null)
        {
            var account = AccountManager.Instance.CurrentAccount;
            var initialJob = account.OrgCon.GetJob(initialJobGuid);

            if (account.OrgCon.JobRules.TryGetValue(account.OrgCon.Employee.Guid, out var rule))
            {
                if (rule.Setting == JobRuleSetting.Custom && rule.RuleType == JobRuleType.Specified && rule.JobGuid != null)
                {
                    // Cleared before the job is set, so the IsLoading refreshes triggered during
                    // the update skip this command.
                    SelectJobCommand = null;
                    var job = account.OrgCon.GetJob(rule.JobGuid);
                    if (job != null)
                    {
                        UpdateSelectedJob(job);
                    }
                    else
                    {
                        UpdateSelectedJob(MakeUnassignedJob((Guid)rule.JobGuid));
                    }

                    return;
                }

                if (initialJob != null)
                {
                    // The selector is not enabled on this path, so SelectJobCommand keeps whatever
                    // value it already had.
                    UpdateSelectedJob(initialJob);
                    return;
                }

                EnableJobSelector();
            }
        }

        /// <summary>
        /// Without UseRules, only a resolvable initial item is applied and the current selection is
        /// otherwise kept. With UseRules, the rule for the selected job decides. Specified selects
        /// a fixed item, or hides the list when it has no guid. Any other rule type rebuilds the
        /// list and enables the selector. No rule clears and hides the selection unless a
        /// resolvable initial item exists. Called from SelectedJob's setter, the initial guid is
        /// null.
        /// </summary>
        protected void ApplyServiceItemRules(Guid? initialServiceItemGuid = null)
        {
            var account = AccountManager.Instance.CurrentAccount;
            var serviceItem = account.OrgCon.GetServiceItem(initialServiceItemGuid);

            if (account.OrgCon.ServiceItemBehaviorSetting != ServiceItemBehaviorSetting.UseRules)
            {
                if (serviceItem != null)
                {
                    UpdateSelectedServiceItemByGuid(initialServiceItemGuid);
                }
                return;
            }

            // Cleared first so that only the non-Specified branch re-creates a service item
            // selector.
            SelectServiceItemCommand = null;
            ServiceItemsVisible = true;

            var rule = ServiceItemRule.GetRule(account.OrgCon, SelectedJob?.Guid);

            if (rule != null)
            {
                if (rule.RuleType == ServiceItemRuleType.Specified)
                {
                    // An unknown guid still selects a placeholder rather than nothing.
                    UpdateSelectedServiceItemByGuid(rule.ServiceItemGuid);

                    if (rule.ServiceItemGuid == null)
                    {
                        ServiceItemsVisible = false;
                        return;
                    }
                }
                else
                {
                    // This rebuild replaces the list InitializeServiceItems built in the same job
                    // change.
                    var success = AppHelper.BuildAvailableServiceItemList(_availableServiceItems, SelectedServiceItem, SelectedJob?.Guid, false, false, true);

                    EnableSericeItemSelector();

                    // A false result means the current selection is not in the rebuilt list. It is
                    // replaced by the initial item when that resolves, otherwise cleared.
                    if (success == false)
                    {
                        if (serviceItem != null)
                        {
                            UpdateSelectedServiceItemByGuid(initialServiceItemGuid);
                            return;
                        }

                        UpdateServiceItem(null);
                    }
                }
            }
            else
            {
                if (serviceItem != null)
                {
                    UpdateSelectedServiceItemByGuid(initialServiceItemGuid);
                    return;
                }

                // With no rule, there is nothing to choose from, so the list is hidden after the
                // selection is cleared.
                UpdateServiceItem(null);
                ServiceItemsVisible = false;
            }
        }
    }
}
