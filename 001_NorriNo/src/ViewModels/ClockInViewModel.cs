/*
 * Runs the clock-in screen. The constructor builds ClockInCommand and then calls Initialize with
 * optional job and service item Guids. Initialize either locks the screen when the organisation's
 * settings prevent app clocking, or applies job and service item rules. After that, an employee
 * who is already clocked in is sent straight to the clock page; otherwise custom fields, report
 * editor visibility and geofences are set up. The command validates the input, then checks
 * geofences, reads the location and takes a photo if one is required, clocks in, saves the photo
 * and resets geofences, before navigating away. Changing SelectedJob also resets geofences.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Exceptions;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class ClockInViewModel : BaseClockInOutViewModel
    {
        /// <summary>
        /// Every change of IsLoading re-evaluates the command's CanExecute, so bound controls
        /// follow the loading state. The cast holds because the constructor always assigns a
        /// Command.
        /// </summary>
        public override bool IsLoading
        {
            get
            {
                return base.IsLoading;
            }
            set
            {
                base.IsLoading = value;
                ((Command)ClockInCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Command for attempting to clock in
        /// </summary>
        public ICommand ClockInCommand { get; private set; }

        /// <summary>
        /// The command is created before Initialize runs, so anything during initialisation that
        /// sets IsLoading finds a command to refresh.
        /// </summary>
        public ClockInViewModel(Guid? jobGuid = null, Guid? serviceItemGuid = null)
        {
            ClockInCommand = new Command(async () =>
            {
                try
                {
                    ShowLoadingText("Please wait.");
                    // The pairs are collected once, so the list that is validated is the same list
                    // that is sent to ClockIn.
                    var customFieldData = ClockFormViewModel.GetCustomFieldPairs();
                    // Validation runs before the account is touched. Its ValidationException is
                    // shown to the user without being logged.
                    NorriNoService.Instance.ValidateClockInParams(ClockFormViewModel.ClockReportViewModel.EditorValue, SelectedJob, SelectedServiceItem, customFieldData);
                    var account = AccountManager.Instance.CurrentAccount;
                    // With no current account, nothing after validation runs.
                    if(account != null)
                    {
                        account.ClockingIn = true;
                        var proceed = await CheckGeofences(true, account);
                        // A false result from the geofence check stops before any clock event is
                        // made.
                        if(!proceed)
                        {
                            HideLoadingText();
                            return;
                        }

                        // grab current location for clock event
                        var location = await GetLocationAsync();

                        // grab a clock photo for clock event if necessary
                        Plugin.Media.Abstractions.MediaFile clockPhoto = null;
                        if(account.OrgCon.AppSettings.RequireClockInPhoto)
                        {
                            clockPhoto = await FetchPhoto(true, account);
                            // A null photo is treated as a cancelled capture, and clock-in is
                            // stopped before the service call.
                            if(clockPhoto == null)
                            {
                                // Canceled
                                await ((App)Application.Current).MainPage.DisplayAlert("Photo Required", "You must take a photo before proceeding with clock in.", "Ok");
                                HideLoadingText();
                                return;
                            }
                        }

                        // Shown only once all prompts to the user are done.
                        ChangeLoadingText("Please wait. Clocking in...");
                        await NorriNoService.Instance.ClockIn(ClockFormViewModel.ClockReportViewModel.EditorValue, SelectedJob, SelectedServiceItem, customFieldData, location);

                        // save the clock photo if we have one
                        var clockGuid = account.GetLocalClockEventRootGuidForMainUser();
                        // The Guid is read after ClockIn. If either the Guid or the photo is null,
                        // the photo is skipped and the clock-in still stands.
                        if(clockPhoto != null && clockGuid != null)
                        {
                            SaveClockPhoto(true, (Guid)clockGuid, account, clockPhoto);
                        }

                        // set geofences
                        LocationService.Instance.SetGeofences(account, SelectedJob?.Guid);

                        UpdateRecentJobList();
                        UpdateRecentServiceItemList();
                        HideLoadingText();
                        Navigation.NavigateToClockPage();
                    }
                }
                catch(PermissionRequiredException)
                {
                    HideLoadingText();
                    // Ignore
                }
                catch(APIException e)
                {
                    HideLoadingText();
                    // Closing the notification calls Initialize with no Guids, so the job and
                    // service item preselected in the constructor are not applied again.
                    NotificationCenter.Send("Error", new ExceptionNotification(e)
                    {
                        OnCompleted = () =>
                        {
                            // Try to reinitialize
                            Initialize();
                        },
                    });
                }
                catch(ValidationException e)
                {
                    HideLoadingText();
                    NotificationCenter.Send("Error", (Exception)e);
                }
                catch(Exception e)
                {
                    // Of the catch blocks, only this one logs the exception.
                    HideLoadingText();
                    Logger.LogException(e);
                    NotificationCenter.Send("Error", e);
                }
            }, () =>
            {
                return !IsLoading;
            });

            Initialize(jobGuid, serviceItemGuid);
        }

        protected override void Initialize(Guid? jobGuid = null, Guid? serviceItemGuid = null)
        {
            // The base is initialised without the Guids; they are used only by the rule methods
            // below.
            base.Initialize();
            var account = AccountManager.Instance.CurrentAccount;

            // check clocking blocker rules first
            if(account.OrgCon.AppSettings.PreventAppClock)
            {
                // The screen is locked: the pickers, the button and the report editor are hidden,
                // and an empty list clears the custom fields. The early return skips job rules,
                // navigation and geofences.
                ClockBlocker = true;
                JobsVisible = false;
                ServiceItemsVisible = false;
                ButtonVisible = false;
                SetCustomFields(new List<BaseCustomField>());
                ClockFormViewModel.ClockReportViewModel.IsVisible = false;
                return;
            }

            // Job rules run before service item rules, and both run before InitializeCustomFields,
            // which reads SelectedJob and SelectedServiceItem.
            ApplyJobRules(jobGuid);
            ApplyServiceItemRules(serviceItemGuid);

            ClockBlocker = false;
            ButtonVisible = true;

            // if already clocked in, go directly to clock out page
            if(account.OrgCon.Employee.ClockState == ClockState.ClockedIn)
            {
                Logger.LogInfo("Already Clocked in, going to clock out page");
                // The Guids are passed on to the clock page, and custom fields are not loaded
                // here.
                Navigation.NavigateToClockPage(jobGuid, serviceItemGuid);
            }
            else
            {
                // initialize custom fields
                InitializeCustomFields();

                // The report editor is hidden only when the setting is Disabled.
                ClockFormViewModel.ClockReportViewModel.IsVisible = account.OrgCon.GetClockInReportSetting() != PelbeRa.ClockReportSetting.Disabled;

                // set geofences
                LocationService.Instance.SetGeofences(account, SelectedJob?.Guid);
            }
        }

        protected override void InitializeCustomFields()
        {
            var account = AccountManager.Instance.CurrentAccount;
            // The fields depend on the employee, the selected job and service item (null when
            // none) and the group memberships, so the result follows the current selection.
            var customFields = account.OrgCon.GetCustomFields(true, account.OrgCon.Employee.Guid, SelectedJob?.Guid, SelectedServiceItem?.Guid, account.OrgCon.MemberOfGroups, true);
            SetCustomFields(customFields);
        }

        public override void OnClockStatusRefreshComplete(object sender)
        {
            // A refresh that reports the employee as clocked in forwards to the clock page without
            // a job or service item Guid.
            if(AccountManager.Instance.CurrentAccount.OrgCon.Employee.ClockState == ClockState.ClockedIn)
            {
                Logger.LogInfo("OnClockStatusRefreshComplete() clocked in, auto nav to clock out page");
                Navigation.NavigateToClockPage();
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A new job gets geofences for its Guid, or for null when the job is cleared; this is
            // skipped when there is no current account.
            if(propertyName == nameof(SelectedJob))
            {
                if(AccountManager.Instance.CurrentAccount != null)
                {
                    LocationService.Instance.SetGeofences(AccountManager.Instance.CurrentAccount, SelectedJob?.Guid);
                }
            }
        }
    }
}
