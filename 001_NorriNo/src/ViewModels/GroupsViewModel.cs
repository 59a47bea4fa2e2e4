using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Models;
using NorriNo.Pages;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Responses;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    /// <summary>
    /// The supervisor's groups: each managed group as a header row followed by its employees with
    /// their clock status. The selection feeds group clock in, clock out and add time.
    /// </summary>
    public class GroupsViewModel : BaseContentViewModel
    {
        public ObservableCollection<BaseGroupsListViewModel> Groups { get; } = new ObservableCollection<BaseGroupsListViewModel>();

        public ICommand RefreshCommand { get; private set; }
        public ICommand ToggleSelectAllCommand { get; private set; }
        public ICommand ClockInCommand { get; private set; }
        public ICommand ClockOutCommand { get; private set; }
        public ICommand AddTimeCommand { get; private set; }

        public GroupsViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                await RefreshGroupStatusAsync(false);
            }, () => !IsLoading);

            ToggleSelectAllCommand = new Command(() =>
            {
                // Selects everything unless everything is already selected, then clears all.
                var headers = Groups.OfType<GroupsListGroupViewModel>().ToList();
                bool allSelected = Groups.All(row => row.IsSelected);
                foreach (var header in headers)
                {
                    header.IsSelected = !allSelected;
                }
            }, () => !IsLoading);

            ClockInCommand = new Command(async () =>
            {
                await OpenSelectionPage((groups, employees) => new GroupClockInPage(groups, employees, OnPageCompleted));
            }, () => !IsLoading);

            ClockOutCommand = new Command(async () =>
            {
                await OpenSelectionPage((groups, employees) => new GroupClockOutPage(groups, employees, OnPageCompleted));
            }, () => !IsLoading);

            AddTimeCommand = new Command(async () =>
            {
                await OpenSelectionPage((groups, employees) => new ClockEventPage(groups, employees, OnPageCompleted));
            }, () => !IsLoading);
        }

        public override bool IsLoading
        {
            get { return base.IsLoading; }
            set
            {
                base.IsLoading = value;
                (RefreshCommand as Command)?.ChangeCanExecute();
                (ToggleSelectAllCommand as Command)?.ChangeCanExecute();
                (ClockInCommand as Command)?.ChangeCanExecute();
                (ClockOutCommand as Command)?.ChangeCanExecute();
                (AddTimeCommand as Command)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// The clock page pushed from here returns to the list, which refreshes on appearing.
        /// </summary>
        void OnPageCompleted()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync(true);
            });
        }

        async Task OpenSelectionPage(Func<List<Group>, List<Employee>, Page> createPage)
        {
            var selectedGroups = Groups.OfType<GroupsListGroupViewModel>().Where(g => g.IsSelected).Select(g => (Group)g.Value).ToList();
            // An employee in several groups is taken once.
            var selectedEmployees = Groups.OfType<GroupsListGroupItemViewModel>().Where(e => e.IsSelected).Select(e => (Employee)e.Value)
                                          .GroupBy(e => e.Guid).Select(g => g.First()).ToList();

            if (selectedEmployees.Count == 0)
            {
                NotificationCenter.Send("Alert", new AlertNotification { Title = "No Selection", Message = "Please select at least one employee." });
                return;
            }

            if (SetBusy() == false)
                return;
            try
            {
                await Navigation.PushAsync(createPage(selectedGroups, selectedEmployees), true);
            }
            catch (Exception ex)
            {
                NotificationCenter.Send<Exception>("Error", ex);
            }
            ClearBusy();
        }

        /// <summary>
        /// Reloads the clock status of every managed employee (from the server when online, from
        /// the stored state otherwise) and rebuilds the list. After the first run the current
        /// selection is kept.
        /// </summary>
        public async Task RefreshGroupStatusAsync(bool firstRun)
        {
            Account account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }

            var selectedGroupGuids = new HashSet<Guid>();
            var selectedEmployeeGuids = new HashSet<Guid>();
            if (!firstRun)
            {
                foreach (var row in Groups.Where(r => r.IsSelected))
                {
                    if (row.Value is Group group)
                        selectedGroupGuids.Add(group.Guid);
                    else if (row.Value is Employee employee)
                        selectedEmployeeGuids.Add(employee.Guid);
                }
            }

            ShowLoadingText("Loading groups. Please wait...");
            List<GroupStatusResponseItem> statusList;
            try
            {
                statusList = await NorriNoService.Instance.GetAllGroupStatus();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                HideLoadingText();
                NotificationCenter.Send<Exception>("Error", ex);
                // The list still shows the stored state.
                statusList = NorriNoService.Instance.GetOfflineGroupStatus(null);
            }

            var statusByEmployee = new Dictionary<Guid, GroupStatusResponseItem>();
            foreach (var status in statusList)
            {
                statusByEmployee[status.EmployeeGuid] = status;
            }

            var orgCon = account.OrgCon;
            Groups.Clear();
            foreach (var group in orgCon.ManagedGroups)
            {
                var header = new GroupsListGroupViewModel
                {
                    Name = group.Name,
                    Type = BaseGroupsListViewModel.ModelType.Group,
                    Value = group,
                    // Set while the group has no rows yet, so each member keeps its own selection.
                    IsSelected = selectedGroupGuids.Contains(group.Guid)
                };
                Groups.Add(header);

                foreach (var employee in group.Employees ?? new List<Employee>())
                {
                    statusByEmployee.TryGetValue(employee.Guid, out var status);
                    var clockState = status != null ? status.ClockState : employee.ClockState;
                    var item = new GroupsListGroupItemViewModel
                    {
                        Name = employee.GetFullName(),
                        Type = BaseGroupsListViewModel.ModelType.Employee,
                        Value = employee,
                        ClockState = clockState,
                        Detail = GetStatusText(orgCon, clockState, status),
                        TextColor = clockState == ClockState.ClockedIn ? "Green" : "Red",
                        IsSelected = selectedEmployeeGuids.Contains(employee.Guid)
                    };
                    header.Items.Add(item);
                    Groups.Add(item);
                }
            }

            HideLoadingText();
        }

        /// <summary>
        /// For example "Clocked In at 8:05 AM - 12 - Paving", or "Clocked Out".
        /// </summary>
        static string GetStatusText(OrgCon orgCon, ClockState clockState, GroupStatusResponseItem status)
        {
            if (clockState != ClockState.ClockedIn)
            {
                return "Clocked Out";
            }

            string text = "Clocked In";
            if (status?.ClockInTime != null)
            {
                text += " at " + status.ClockInTime.Value.ToLocalTime().ToString("h:mm tt");
            }
            var job = orgCon.GetJob(status?.JobGuid);
            if (job != null)
            {
                text += " - " + job.GetDisplayValue(orgCon.Settings.JobDisplayFormat);
            }
            return text;
        }
    }
}
