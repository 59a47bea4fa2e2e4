using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using NorriNo.Business;
using NorriNo.Models;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Validators;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    /// <summary>
    /// One clock event: a row of the week list, or the event page that views, creates (also for a
    /// group selection) or edits it, or shows a stored offline event read-only.
    /// </summary>
    public class ClockEventViewModel : BaseClockEventViewModel
    {
        readonly bool _isNew;
        readonly List<Group> _selectedGroups;
        readonly List<Employee> _selectedEmployees;
        readonly Action _completedHandler;
        readonly Guid? _employeeGuid;
        // Set while the constructor fills the fields, so the setters don't recompute in between.
        bool _initializing = true;

        public ClockEvent ClockEvent { get; private set; }

        public ClockInOutFormViewModel ClockInFormViewModel { get; } = new ClockInOutFormViewModel();
        public ClockInOutFormViewModel ClockOutFormViewModel { get; } = new ClockInOutFormViewModel();

        public ICommand SaveNewEventCommand { get; private set; }
        public ICommand SaveEditedEventCommand { get; private set; }

        #region Bound properties
        private bool _manualEntryEventToggleVisible;
        public bool ManualEntryEventToggleVisible
        {
            get { return _manualEntryEventToggleVisible; }
            set { SetProperty(ref _manualEntryEventToggleVisible, value); }
        }

        private bool _isManualEntryEvent;
        public bool IsManualEntryEvent
        {
            get { return _isManualEntryEvent; }
            set
            {
                SetProperty(ref _isManualEntryEvent, value);
                UpdateVisibility();
                UpdateDuration();
            }
        }

        private bool _clockInTimeVisible;
        public bool ClockInTimeVisible
        {
            get { return _clockInTimeVisible; }
            set { SetProperty(ref _clockInTimeVisible, value); }
        }

        private bool _clockInDateVisible = true;
        public bool ClockInDateVisible
        {
            get { return _clockInDateVisible; }
            set { SetProperty(ref _clockInDateVisible, value); }
        }

        private bool _clockOutDateTimeVisible;
        public bool ClockOutDateTimeVisible
        {
            get { return _clockOutDateTimeVisible; }
            set { SetProperty(ref _clockOutDateTimeVisible, value); }
        }

        private DateTime _clockInDate;
        public DateTime ClockInDate
        {
            get { return _clockInDate; }
            set { SetProperty(ref _clockInDate, value); UpdateDuration(); }
        }

        private TimeSpan _clockInTime;
        public TimeSpan ClockInTime
        {
            get { return _clockInTime; }
            set { SetProperty(ref _clockInTime, value); UpdateDuration(); }
        }

        private DateTime _clockOutDate;
        public DateTime ClockOutDate
        {
            get { return _clockOutDate; }
            set { SetProperty(ref _clockOutDate, value); UpdateDuration(); }
        }

        private TimeSpan _clockOutTime;
        public TimeSpan ClockOutTime
        {
            get { return _clockOutTime; }
            set { SetProperty(ref _clockOutTime, value); UpdateDuration(); }
        }

        private TimeSpan _manualEntryTime;
        public TimeSpan ManualEntryTime
        {
            get { return _manualEntryTime; }
            set { SetProperty(ref _manualEntryTime, value); UpdateDuration(); }
        }

        private int _duration;
        /// <summary>
        /// Minutes.
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { SetProperty(ref _duration, value); }
        }

        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
            set
            {
                base.IsEnabled = value;
                ClockInFormViewModel.IsEnabled = value;
                ClockOutFormViewModel.IsEnabled = value;
            }
        }

        public override bool IsLoading
        {
            get { return base.IsLoading; }
            set
            {
                base.IsLoading = value;
                (SaveNewEventCommand as Command)?.ChangeCanExecute();
                (SaveEditedEventCommand as Command)?.ChangeCanExecute();
            }
        }
        #endregion

        /// <summary>
        /// An existing event, or a new one of the current employee when clockEvent is null.
        /// </summary>
        public ClockEventViewModel(ClockEvent clockEvent)
        {
            var account = AccountManager.Instance.CurrentAccount;
            ClockEvent = clockEvent;
            _isNew = clockEvent == null;
            _employeeGuid = clockEvent != null ? clockEvent.EmployeeGuid : account.EmployeeGuid;

            CreateCommands();

            if (_isNew)
            {
                InitializeNewEvent();
                return;
            }

            var inDetails = clockEvent.ClockInDetails;
            _isManualEntryEvent = inDetails.ClockMethod == ClockMethod.ManualEntry;
            if (_isManualEntryEvent)
            {
                ClockInDate = clockEvent.ManualUserEventDate?.Date ?? clockEvent.ClockInTimestamp.UtcDateTime.Date;
                ManualEntryTime = TimeSpan.FromMinutes(clockEvent.ManualDuration ?? 0);
            }
            else
            {
                SetClockIn(clockEvent.ClockInTimestamp);
                SetClockOut(clockEvent.ClockOutTimestamp ?? DateTimeOffset.Now);
            }

            bool editable = account.OrgCon.Employee.CanEditOwnTimesheet;
            InitializeSelection(editable, clockEvent.JobGuid, clockEvent.ServiceItemGuid);
            SetFormValues(ClockInFormViewModel, inDetails);
            SetFormValues(ClockOutFormViewModel, clockEvent.ClockOutDetails);

            ManualEntryEventToggleVisible = false;
            FinishInitialization(editable, clockEvent.ClockOutTimestamp != null);
        }

        /// <summary>
        /// A stored offline event, read-only: the clock in and clock out as they were queued.
        /// </summary>
        public ClockEventViewModel(ProcessedOfflineEvent offlineEvent)
        {
            var primary = offlineEvent.GetPrimaryEvent();
            _employeeGuid = primary?.EmployeeGuid;
            CreateCommands();

            JObject inBody = ParseBody(offlineEvent.ClockInEvent);
            JObject outBody = ParseBody(offlineEvent.ClockOutEvent);

            SetClockIn(primary != null ? primary.CreateDate : DateTimeOffset.Now);
            if (offlineEvent.ClockOutEvent != null)
            {
                SetClockOut(offlineEvent.ClockOutEvent.CreateDate);
            }

            var jobGuid = ParseGuid(inBody?.Value<string>("jobGuid"));
            var serviceItemGuid = ParseGuid(inBody?.Value<string>("serviceItemGuid"));
            InitializeSelection(false, jobGuid, serviceItemGuid);
            SetFormValues(ClockInFormViewModel, inBody);
            SetFormValues(ClockOutFormViewModel, outBody);

            ManualEntryEventToggleVisible = false;
            FinishInitialization(false, offlineEvent.ClockOutEvent != null);
        }

        /// <summary>
        /// Add time for the selected employees of the Groups page; completedHandler closes the
        /// page after saving.
        /// </summary>
        public ClockEventViewModel(List<Group> selectedGroups, List<Employee> selectedEmployees, Action completedHandler)
        {
            _isNew = true;
            _selectedGroups = selectedGroups;
            _selectedEmployees = selectedEmployees;
            _completedHandler = completedHandler;
            _employeeGuid = AccountManager.Instance.CurrentAccount.EmployeeGuid;

            CreateCommands();
            InitializeNewEvent();
        }

        void InitializeNewEvent()
        {
            var account = AccountManager.Instance.CurrentAccount;
            // A new event starts as the hour before now.
            var now = DateTimeOffset.Now;
            now = now.AddSeconds(-now.Second).AddMilliseconds(-now.Millisecond);
            SetClockIn(now.AddHours(-1));
            SetClockOut(now);
            ManualEntryTime = TimeSpan.Zero;

            // The company decides whether events are entered as hours only, as times, or either.
            var mode = account.OrgCon.AppSettings.CreateEventDurationMode;
            _isManualEntryEvent = mode == CreateEventDurationModeEnum.OnlyDuration;
            ManualEntryEventToggleVisible = mode == CreateEventDurationModeEnum.AllowBoth;

            InitializeSelection(true, null, null);
            FinishInitialization(true, true);
        }

        void FinishInitialization(bool editable, bool hasClockOut)
        {
            _hasClockOut = hasClockOut;
            _initializing = false;
            IsEnabled = editable;
            UpdateVisibility();
            UpdateDuration();
        }

        bool _hasClockOut;

        void CreateCommands()
        {
            SaveNewEventCommand = new Command(async () => { await SaveAsync(true); }, () => !IsLoading);
            SaveEditedEventCommand = new Command(async () => { await SaveAsync(false); }, () => !IsLoading);
        }

        void SetClockIn(DateTimeOffset time)
        {
            var local = time.ToLocalTime();
            ClockInDate = local.Date;
            ClockInTime = new TimeSpan(local.Hour, local.Minute, 0);
        }

        void SetClockOut(DateTimeOffset time)
        {
            var local = time.ToLocalTime();
            ClockOutDate = local.Date;
            ClockOutTime = new TimeSpan(local.Hour, local.Minute, 0);
        }

        /// <summary>
        /// Job and service item lists; the selectors open only when the event can be edited.
        /// </summary>
        void InitializeSelection(bool editable, Guid? jobGuid, Guid? serviceItemGuid)
        {
            InitializeJobs();
            if (editable)
            {
                EnableJobSelector();
                EnableSericeItemSelector();
            }
            UpdateSelectedJobByGuid(jobGuid);
            UpdateSelectedServiceItemByGuid(serviceItemGuid);
            if (!editable)
            {
                SelectJobCommand = null;
                SelectServiceItemCommand = null;
            }
        }

        void UpdateVisibility()
        {
            if (_initializing)
            {
                return;
            }
            ClockInDateVisible = true;
            ClockInTimeVisible = !IsManualEntryEvent;
            ClockOutDateTimeVisible = !IsManualEntryEvent && _hasClockOut;
        }

        void UpdateDuration()
        {
            if (_initializing)
            {
                return;
            }
            if (IsManualEntryEvent)
            {
                Duration = (int)ManualEntryTime.TotalMinutes;
            }
            else if (_hasClockOut)
            {
                Duration = (int)((ClockOutDate.Date + ClockOutTime) - (ClockInDate.Date + ClockInTime)).TotalMinutes;
            }
            else
            {
                Duration = (int)(DateTime.Now - (ClockInDate.Date + ClockInTime)).TotalMinutes;
            }
        }

        /// <summary>
        /// Both forms get the fields the company assigns for the selected job and service item.
        /// </summary>
        protected override void InitializeCustomFields()
        {
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }
            var orgCon = account.OrgCon;
            Guid employeeGuid = _employeeGuid ?? account.EmployeeGuid;
            SetCustomFields(ClockInFormViewModel, orgCon.GetCustomFields(true, employeeGuid, SelectedJob?.Guid, SelectedServiceItem?.Guid, orgCon.MemberOfGroups, true));
            SetCustomFields(ClockOutFormViewModel, orgCon.GetCustomFields(false, employeeGuid, SelectedJob?.Guid, SelectedServiceItem?.Guid, orgCon.MemberOfGroups, true));

            ClockInFormViewModel.ClockReportViewModel.EditorLabel = "Report";
            ClockInFormViewModel.ClockReportViewModel.CharLimit = ReportValidator.MaxReportLength;
            ClockInFormViewModel.ClockReportViewModel.IsVisible = orgCon.GetClockInReportSetting() != ClockReportSetting.Disabled;
            ClockOutFormViewModel.ClockReportViewModel.EditorLabel = "Report";
            ClockOutFormViewModel.ClockReportViewModel.CharLimit = ReportValidator.MaxReportLength;
            ClockOutFormViewModel.ClockReportViewModel.IsVisible = orgCon.GetClockOutReportSetting() != ClockReportSetting.Disabled;
        }

        /// <summary>
        /// Rebuilds the form's field view models; values already entered are kept by field Guid.
        /// </summary>
        static void SetCustomFields(ClockInOutFormViewModel form, List<BaseCustomField> customFields)
        {
            var pairs = form.GetCustomFieldPairs();
            form.RemoveAllViewModels();
            var displayFormat = AccountManager.Instance.CurrentAccount?.OrgCon.Settings.CustomFieldDisplayFormat;
            foreach (var cf in customFields)
            {
                var pair = pairs.FindCustomField(cf.Guid);
                var value = pair?.CustomFieldValue;
                if (cf.GetType() == typeof(TextCustomField))
                {
                    var vm = new TextCustomFieldValueViewModel(cf as TextCustomField);
                    if (value != null)
                        vm.Value = (value as TextCustomFieldValue).Value;
                    form.AddViewModel(vm);
                }
                else if (cf.GetType() == typeof(NumberCustomField))
                {
                    var vm = new NumberCustomFieldValueViewModel(cf as NumberCustomField);
                    if (value != null)
                        vm.Value = (value as NumberCustomFieldValue).ValueString;
                    form.AddViewModel(vm);
                }
                else if (cf.GetType() == typeof(ListCustomField))
                {
                    var vm = new ListCustomFieldValueViewModel(cf as ListCustomField, displayFormat);
                    if (value != null)
                        vm.SelectedItem = (value as ListCustomFieldValue).Value;
                    form.AddViewModel(vm);
                }
            }
        }

        static void SetFormValues(ClockInOutFormViewModel form, ClockEventDetails details)
        {
            if (details == null)
            {
                return;
            }
            form.ClockReportViewModel.EditorValue = details.Report?.Value;
            if (details.CustomFieldValues != null)
            {
                form.SetCustomFieldValues(details.CustomFieldValues);
            }
        }

        static void SetFormValues(ClockInOutFormViewModel form, JObject body)
        {
            if (body == null)
            {
                return;
            }
            form.ClockReportViewModel.EditorValue = body.Value<string>("report");
            form.SetCustomFieldData(AccountManager.Instance.CurrentAccount, body["customFieldData"]?.ToString());
        }

        static JObject ParseBody(PelbeRa.Core.Models.OfflineEvent offlineEvent)
        {
            if (offlineEvent?.EventDetailsJsonString == null)
            {
                return null;
            }
            try
            {
                return JObject.Parse(offlineEvent.EventDetailsJsonString);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return null;
            }
        }

        static Guid? ParseGuid(string text)
        {
            Guid guid;
            return Guid.TryParse(text, out guid) ? guid : (Guid?)null;
        }

        #region Save
        async System.Threading.Tasks.Task SaveAsync(bool create)
        {
            if (SetBusy() == false)
                return;

            try
            {
                var inPairs = ClockInFormViewModel.GetCustomFieldPairs();
                var outPairs = ClockOutFormViewModel.GetCustomFieldPairs();
                if (IsManualEntryEvent)
                {
                    NorriNoService.Instance.ValidateDurationOnlyParams(SelectedJob, SelectedServiceItem);
                }
                else
                {
                    NorriNoService.Instance.ValidateClockInParams(ClockInFormViewModel.ClockReportViewModel.EditorValue, SelectedJob, SelectedServiceItem, inPairs);
                    NorriNoService.Instance.ValidateClockOutParams(ClockOutFormViewModel.ClockReportViewModel.EditorValue, outPairs);
                }

                var events = new List<ClockEvent>();
                if (create)
                {
                    var employeeGuids = _selectedEmployees != null ? _selectedEmployees.Select(e => e.Guid).ToList()
                                                                   : new List<Guid> { (Guid)_employeeGuid };
                    foreach (var employeeGuid in employeeGuids)
                    {
                        events.Add(BuildEvent(null, employeeGuid, ClockMethod.Edit, inPairs, outPairs));
                    }
                }
                else
                {
                    var method = ClockEvent.ClockInDetails.ClockMethod == ClockMethod.ManualEntry ? ClockMethod.Edit : ClockEvent.ClockInDetails.ClockMethod;
                    events.Add(BuildEvent(ClockEvent.Guid, ClockEvent.EmployeeGuid, method, inPairs, outPairs));
                }

                ShowLoadingText("Saving event. Please wait...");
                if (create)
                {
                    await NorriNoService.Instance.CreateClockEvents(events);
                }
                else
                {
                    await NorriNoService.Instance.EditClockEvents(events);
                }
                HideLoadingText();

                NotificationCenter.Send("EventChangedNotification");
                NotificationCenter.Send("Alert", new AlertNotification
                {
                    Title = "Success",
                    Message = create ? "Event created." : "Event saved.",
                    OnCompleted = () =>
                    {
                        if (_completedHandler != null)
                        {
                            _completedHandler();
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(true); });
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                HideLoadingText();
                NotificationCenter.Send<Exception>("Error", ex);
            }

            ClearBusy();
        }

        /// <summary>
        /// A manual entry carries its date and duration only (ConstrainParams pins it to the date);
        /// otherwise the entered clock in and clock out times.
        /// </summary>
        ClockEvent BuildEvent(Guid? guid, Guid employeeGuid, ClockMethod timedMethod, CustomFieldPairList inPairs, CustomFieldPairList outPairs)
        {
            var clockEvent = new ClockEvent
            {
                Guid = guid,
                EmployeeGuid = employeeGuid,
                JobGuid = SelectedJob?.Guid,
                ServiceItemGuid = SelectedServiceItem?.Guid
            };

            var method = IsManualEntryEvent ? ClockMethod.ManualEntry : timedMethod;
            FillDetails(clockEvent.ClockInDetails, method, ClockInFormViewModel.ClockReportViewModel.EditorValue, inPairs);
            FillDetails(clockEvent.ClockOutDetails, method, ClockOutFormViewModel.ClockReportViewModel.EditorValue, outPairs);

            if (IsManualEntryEvent)
            {
                clockEvent.ClockInTimestamp = new DateTimeOffset(ClockInDate.Date);
                clockEvent.ManualDuration = (int)ManualEntryTime.TotalMinutes;
                clockEvent.ManualUserEventDate = ClockInDate.Date;
            }
            else
            {
                clockEvent.ClockInTimestamp = new DateTimeOffset(ClockInDate.Date + ClockInTime);
                if (_hasClockOut)
                {
                    clockEvent.ClockOutTimestamp = new DateTimeOffset(ClockOutDate.Date + ClockOutTime);
                }
            }
            clockEvent.ConstrainParams();
            return clockEvent;
        }

        static void FillDetails(ClockEventDetails details, ClockMethod method, string report, CustomFieldPairList pairs)
        {
            var api = NorriNoService.Instance.API;
            details.ClockMethod = method;
            if (!string.IsNullOrEmpty(report))
            {
                details.Report = new ClockEventReport { Type = ClockEventReport.ReportType.Text, Value = report };
            }
            details.CustomFieldValues = pairs.GetCustomFieldValues();
            details.AppVersion = api.ClientVersion;
            details.DeviceModel = api.DeviceModel;
            details.OSVersion = api.DeviceOsVersion;
            details.SetAppPlatform(api.ClientPlatform);
        }
        #endregion
    }
}
