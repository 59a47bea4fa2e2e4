/*
 * Clocks a set of selected employees out together. The command validates the report and custom
 * fields and gets a location. When the signed-in employee is among those selected, it then runs a
 * geofence check and may add a geofence-warning flag. It calls the service's group clock-out with
 * every selected GUID and turns the success count into a message, or into an error when the count
 * is zero. API errors trigger a configuration refresh and then Initialize. Unlike clock-in, no job
 * or service item is sent, and custom fields are looked up without them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Exceptions;
using NorriNo.Models;
using NorriNo.Resx;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Exceptions;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class GroupClockOutViewModel : BaseGroupClockViewModel
    {
        #region Public Properties

        public override bool IsLoading
        {
            get { return base.IsLoading; }
            set
            {
                base.IsLoading = value;
                ((Command)ClockOutCommand).ChangeCanExecute();
            }
        }

        public ICommand ClockOutCommand { get; private set; }

        #endregion

        public GroupClockOutViewModel(List<PelbeRa.Core.Models.Group> selectedGroups, List<Employee> selectedEmployees, Action completedHandler) : base(selectedGroups, selectedEmployees, completedHandler)
        {
            ClockGroupDescription = "Clocking Out " + GenerateClockListString();
            ClockOutCommand = new Command(async () =>
            {
                try
                {
                    ShowLoadingText("Please wait.");
                    CustomFieldPairList customFieldData = ClockFormViewModel.GetCustomFieldPairs();
                    NorriNoService.Instance.ValidateClockOutParams(ClockFormViewModel.ClockReportViewModel.EditorValue, customFieldData);
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
                    Location location = await GetLocationAsync();
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
                    ChangeLoadingText("Please wait. Clocking out...");
                    string successMessagePart = "";
                    List<Guid> selectedEmployeeGuids = GetSelectedEmployeeGuids();
                    // Flags start empty and gain GeofenceWarning only when the account carries a
                    // geofence warning after passing the check; they reach the service cast to
                    // int.
                    ClockEvent.ClockOutFlags flags = 0;
                    Account currentAccount = AccountManager.Instance.CurrentAccount;
                    if (currentAccount != null && selectedEmployeeGuids.Contains(currentAccount.EmployeeGuid))
                    {
                        // The location has already been fetched by this point, the reverse of the
                        // clock-in order; a false result ends the command after hiding the loading
                        // text.
                        if (!await CheckGeofences(false, currentAccount))
                        {
                            HideLoadingText();
                            return;
                        }
                        if (currentAccount.GeofenceWarning)
                        {
                            flags |= ClockEvent.ClockOutFlags.GeofenceWarning;
                        }
                        // ClockingOut is set only after the geofence check passes.
                        currentAccount.ClockingOut = true;
                    }

                    int groupedSucessCount = await NorriNoService.Instance.GroupClockOut(selectedEmployeeGuids, ClockFormViewModel.ClockReportViewModel.EditorValue, customFieldData, location, (int)flags);
                    // Same count rule as clock-in: 4 of 4 and 2 of 4 both read "Clocked out N
                    // employees", while 0 from a non-empty selection throws to the generic catch.
                    if (groupedSucessCount == selectedEmployeeGuids.Count)
                        successMessagePart = string.Format("Clocked out {0} employees", groupedSucessCount);
                    else if (groupedSucessCount == 0)
                        throw new Exception("Unable to clock out any employees");
                    else
                        successMessagePart = string.Format("Clocked out {0} employees", groupedSucessCount);

                    HideLoadingText();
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
                        // A refresh failure is only logged; the error is still shown, and
                        // Initialize rebuilds the form either way.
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
        /// Runs base setup with default arguments, then loads custom fields, then hides the report
        /// editor only when the clock-out report setting is Disabled.
        /// </summary>
        protected override void Initialize(Guid? jobGuid = null, Guid? serviceItemGuid = null)
        {
            base.Initialize();
            InitializeCustomFields();
            Account account = AccountManager.Instance.CurrentAccount;
            ClockFormViewModel.ClockReportViewModel.IsVisible = account.OrgCon.GetClockOutReportSetting() != PelbeRa.ClockReportSetting.Disabled;
        }
        protected override void InitializeCustomFields()
        {
            Account account = AccountManager.Instance.CurrentAccount;
            ClockState employeeClockState = account.OrgCon.CurrentState.ClockState;

            // Fields are requested for clock-out with no job or service item, keyed to the
            // configuration's employee and its member groups, with admin-only fields excluded.
            var customFields = account.OrgCon.GetCustomFields(clockIn: false, employeeGuid: account.OrgCon.Employee.Guid, jobGuid: null, serviceItemGuid: null, groupGuids: account.OrgCon.MemberOfGroups, ignoreAdminOnlyFields: true);
            SetCustomFields(customFields);
        }
    }
}
