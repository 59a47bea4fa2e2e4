/*
 * Clocks a set of selected employees in together, using the group and employee selections held by
 * the base class. The command validates the report, job, service item and custom fields. When the
 * signed-in employee is among those selected, it runs a geofence check. It then gets a location,
 * calls the service's group clock-in and turns the returned success count into a message or an
 * error. Initialize passes null job and service item GUIDs to the base setup. OnPropertyChanged
 * resets geofences when the selected job changes while the current user is in the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Exceptions;
using NorriNo.Models;
using NorriNo.Resx;
using NorriNo.Toolkit;
using PelbeRa.Core.Models;
using PelbeRa.Core.Exceptions;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class GroupClockInViewModel : BaseGroupClockViewModel
    {
        #region Public Properties

        public override bool IsLoading
        {
            get { return base.IsLoading; }
            set
            {
                base.IsLoading = value;
                ((Command)ClockInCommand).ChangeCanExecute();
            }
        }

        public ICommand ClockInCommand { get; private set; }

        #endregion

        public GroupClockInViewModel (List<PelbeRa.Core.Models.Group> selectedGroups, List<Employee> selectedEmployees, Action completedHandler) : base(selectedGroups, selectedEmployees, completedHandler)
        {
            ClockGroupDescription = "Clocking In " + GenerateClockListString();
            ClockInCommand = new Command(async () =>
            {
                try
                {
                    ShowLoadingText("Please wait.");
                    CustomFieldPairList customFieldData = ClockFormViewModel.GetCustomFieldPairs();
                    NorriNoService.Instance.ValidateClockInParams(ClockFormViewModel.ClockReportViewModel.EditorValue, SelectedJob, SelectedServiceItem, customFieldData);
                    List<Guid> selectedEmployeeGuids = GetSelectedEmployeeGuids();
                    Account currentAccount = AccountManager.Instance.CurrentAccount;
                    // Remembered so that geofences are reset after success only when the current
                    // user was part of this clock-in.
                    bool clockingInCurrentAccount = false;

                    if (currentAccount != null && selectedEmployeeGuids.Contains(currentAccount.EmployeeGuid))
                    {
                        // ClockingIn is set on the account before the geofence check and the
                        // service call run.
                        currentAccount.ClockingIn = true;
                        clockingInCurrentAccount = true;
                        // A false result ends the command after hiding the loading text, with no
                        // clock-in and no error alert.
                        if (!await CheckGeofences(true, currentAccount))
                        {
                            HideLoadingText();
                            return;
                        }
                    }

#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
                    Location location = await GetLocationAsync();
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
                    ChangeLoadingText("Please wait. Clocking in...");

                    // Returns how many employees were clocked in; the same report, job, service
                    // item, custom fields and location go with every selected GUID.
                    int groupedSucessCount = await NorriNoService.Instance.GroupClockIn(selectedEmployeeGuids, ClockFormViewModel.ClockReportViewModel.EditorValue,
                            SelectedJob, SelectedServiceItem, customFieldData, location);
                    // The recent lists are updated only after the service call returns, so a
                    // thrown error leaves them unchanged.
                    UpdateRecentJobList();
                    UpdateRecentServiceItemList();

                    string successMessagePart = "";
                    // Full and partial success give the same message. For example, 3 of 5 reads
                    // "Clocked in 3 employees", and 0 of 5 throws to the generic catch. With an
                    // empty selection, 0 equals the count, so the success branch wins.
                    if (groupedSucessCount == selectedEmployeeGuids.Count)
                        successMessagePart = string.Format("Clocked in {0} employees", groupedSucessCount);
                    else if (groupedSucessCount == 0)
                        throw new Exception("Unable to clock in any employees");
                    else
                        successMessagePart = string.Format("Clocked in {0} employees", groupedSucessCount);

                    if (clockingInCurrentAccount)
                    {
                        LocationService.Instance.SetGeofences(currentAccount, SelectedJob?.Guid);
                    }

                    HideLoadingText();
                    // _completedHandler runs only once the user dismisses the success alert.
                    NotificationCenter.Send("Alert", new AlertNotification { Title = "Success", Message = successMessagePart, OnCompleted = _completedHandler });
                }
                catch (PermissionRequiredException)
                {
                    // Reset the ui. The user cancelled the alert box.
                    HideLoadingText();
                }
                catch (PelbeRa.Core.Exceptions.ValidationException ex)
                {
                    HideLoadingText();
                    NotificationCenter.Send("Error", ex);
                }
                catch (APIException ex)
                {
                    try
                    {
                        // The configuration refresh is attempted first, and a failure there is
                        // only logged. The error is still shown, and Initialize then rebuilds the
                        // form.
                        await NorriNoService.Instance.RefreshOrgConAsync();
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }

                    HideLoadingText();
                    NotificationCenter.Send("Error", ex);
                    Initialize();
                }
                catch (Exception ex)
                {
                    HideLoadingText();
                    NotificationCenter.Send("Error", ex);
                }
            },
            () =>
            {
                return !IsLoading;
            });
        }

        /// <summary>
        /// Ignores its arguments and always passes nulls to the base before applying job rules,
        /// service item rules and custom fields. A current account is required, since its OrgCon is
        /// read with no null check.
        /// </summary>
        protected override void Initialize(Guid? jobGuid = null, Guid? serviceItemGuid = null)
        {
            base.Initialize(null, null);
            ApplyJobRules(null);
            ApplyServiceItemRules(null);
            InitializeCustomFields();
            
            Account account = AccountManager.Instance.CurrentAccount;
            // The report editor is hidden only when the clock-in report setting is Disabled.
            ClockFormViewModel.ClockReportViewModel.IsVisible = account.OrgCon.GetClockInReportSetting() != PelbeRa.ClockReportSetting.Disabled;

            // Reset the multi clock in geofence distance list.
            LocationService.Instance.SetGeofences(account, SelectedJob?.Guid);
        }

        protected override void InitializeCustomFields()
        {
            Account account = AccountManager.Instance.CurrentAccount;

            List<Guid> extraSearchGuids = new List<Guid>();
            foreach (var groupGuid in account.OrgCon.MemberOfGroups)
            {
                extraSearchGuids.Add(groupGuid);
            }

            // Fields are resolved for the signed-in employee and its groups rather than for each
            // selected employee, with the current job and service item if any and admin-only
            // fields excluded.
            var customFields = account.OrgCon.GetCustomFields(clockIn: true, employeeGuid: account.EmployeeGuid, jobGuid: SelectedJob?.Guid, serviceItemGuid: SelectedServiceItem?.Guid, groupGuids: extraSearchGuids, ignoreAdminOnlyFields: true);
            SetCustomFields(customFields);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only a SelectedJob change triggers the reset, and only when the current account's
            // employee is among the selected GUIDs.
            if (propertyName == "SelectedJob" && AccountManager.Instance.CurrentAccount != null && GetSelectedEmployeeGuids().Contains(AccountManager.Instance.CurrentAccount.EmployeeGuid))
            {
                LocationService.Instance.SetGeofences(AccountManager.Instance.CurrentAccount, SelectedJob?.Guid);
            }
        }
    }
}
