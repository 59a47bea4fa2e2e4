/*
 * Builds the list of pending offline work for the current account and offers commands to sync,
 * delete everything, delete one row, or open a row. RefreshOfflineEvents fills the list on the
 * main thread in three groups: pending server sync packages, offline clock and GPS events, then
 * activity note uploads. Row names come from a guid-to-name map that Initialize builds from the
 * account's own employee and its managed groups. Error flags come from the dictionary delivered
 * with the sync-completed notification. Sync start and completion only reach this view model
 * between SubscribeNotifications and UnsubscribeNotifications, and each of them re-evaluates every
 * command, all of which are disabled while a sync runs.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Windows.Input;

using Xamarin.Forms;

using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Database.Models;
using NorriNo.Models;
using NorriNo.Toolkit;
using PelbeRa.Core.Models;
using PelbeRa.Helpers;

using ProcessedOfflineEvent = PelbeRa.Core.Models.ProcessedOfflineEvent;
using OfflineEvent = PelbeRa.Core.Models.OfflineEvent;

namespace NorriNo.ViewModels
{
  public class OfflineEventsViewModel : BaseViewModel
  {

    #region Properties
    /// <summary>
    /// One display row; Name, EventType and FormattedDate are preformatted strings and HasError
    /// marks a failed sync.
    /// </summary>
    public class EventViewModel
    {
      public string Name { get; set; }
      public string EventType { get; set; }
      public string FormattedDate { get; set; }
      public bool HasError { get; set; }

      /// <summary>
      /// Null for server sync and activity note rows, so EventSelectedCommand does nothing for
      /// them.
      /// </summary>
      public ProcessedOfflineEvent OfflineEvent { get; set; }
    }

    public ObservableCollection<EventViewModel> OfflineEvents { get; } = new ObservableCollection<EventViewModel>();

    private string _lastSyncTime;
    public string LastSyncTime
    {
      get { return _lastSyncTime; }
      set { SetProperty(ref _lastSyncTime, value); }
    }
    #endregion

    #region Commands
    public ICommand SyncCommand { get; private set; }
    public ICommand DeleteEventsCommand { get; private set; }
    public ICommand DeleteEventCommand { get; private set; }
    public ICommand EventSelectedCommand { get; private set; }

    #endregion
    /// <summary>
    /// Maps an offline event UniqueId to an error from the last completed sync; only the presence
    /// of a key is used, to set HasError. Each completion notification replaces the whole
    /// dictionary.
    /// </summary>
    private Dictionary<long, string> _errorDictionary = new Dictionary<long, string>();
    /// <summary>
    /// Guid to display name, used to label clock and GPS rows.
    /// </summary>
    private Dictionary<Guid, string> _employeeGuidNameDictionary = new Dictionary<Guid, string>();

    public OfflineEventsViewModel()
    {

      #region Commands
      SyncCommand = new Command(
        execute: () =>
        {
          // Checks connectivity first; with no internet an alert is shown and no sync starts.
          if (!OfflineEventsManager.Instance.InternetAvailable) {
            Toolkit.NotificationCenter.Send("Alert",
                                  new Toolkit.AlertNotification {
                                    Title = "No internet access",
                                    Message = "Internet is required to sync events"
                                  });
            return;
          }

          // Not awaited; the end of the sync is reported through OfflineSyncCompletedNotification,
          // which refreshes the list.
          OfflineEventsManager.Instance.SyncEventsAsync();
        },
        canExecute: () =>
        {
          return !OfflineEventsManager.Instance.IsSyncing;
        }
      );

      DeleteEventsCommand = new Command(
        execute: async (args) =>
        {
          bool result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Confirm", "Are you sure you want to remove all offline sync events?  Once deleted they cannot be retrieved.", "Yes", "No");
          // On confirmation, removes the offline events, the pending sync packages for the offline
          // sync endpoint and the activity notes, then updates the badge and rebuilds the list
          // from the now empty stores.
          if (result) {
            OfflineEventDatabase.DeleteAll();
            OfflineEventDatabase.DeleteAllIdempotentRequest("timesheet/syncofflineevents");
            ActivityNoteDatabase.DeleteAllActivityNotes();
            OfflineEventsManager.Instance.UpdateBadge();
            RefreshOfflineEvents();
          }
        },
        canExecute: (args) =>
        {
          return !OfflineEventsManager.Instance.IsSyncing;
        }
        );

      DeleteEventCommand = new Command(
        execute: (args) =>
        {
          // Only clock and location rows carry an OfflineEvent; server sync and note rows have
          // none, so they are left to the toolbar's Delete.
          EventViewModel eventView = args as EventViewModel;
          if (eventView?.OfflineEvent != null) {
            // One row can stand for several stored events, so all of its unique ids are deleted.
            // The row is removed directly from the list rather than rebuilding it.
            OfflineEventDatabase.DeleteEvents(eventView.OfflineEvent.GetEventUniqueIds());
            OfflineEventsManager.Instance.UpdateBadge();
            OfflineEvents.Remove(eventView);
          }
        },
        canExecute: (args) =>
        {
          return !OfflineEventsManager.Instance.IsSyncing;
        }
        );

      EventSelectedCommand = new Command(
      execute: async (args) =>
      {
        EventViewModel eventView = args as EventViewModel;
        if (eventView != null) {
          ProcessedOfflineEvent processedEvent = eventView.OfflineEvent;
          if (processedEvent != null) {
            await Business.Navigation.NavigateToClockEventPage(processedEvent);
          }
        }
      },
      canExecute: (args) =>
      {
        return !OfflineEventsManager.Instance.IsSyncing;
      }
      );

      #endregion

      #region Initialize
      Initialize();
      #endregion
    }

    /// <summary>
    /// Reads CurrentAccount and its OrgCon without null checks, so it needs a signed-in account.
    /// The map is cleared first, so names no longer in the account are dropped. Managed group
    /// employees are added after the account's own employee and overwrite any entry with the same
    /// guid.
    /// </summary>
    public void Initialize()
    {
      Account account = AccountManager.Instance.CurrentAccount;

      _employeeGuidNameDictionary.Clear();
      _employeeGuidNameDictionary[account.EmployeeGuid] = account.OrgCon.Employee.GetFullName();
      foreach (Group group in account.OrgCon.ManagedGroups) {
        foreach (Employee employee in group.Employees) {
          _employeeGuidNameDictionary[employee.Guid] = employee.GetFullName();
        }
      }

      RefreshOfflineEvents();

      UpdateLastSyncText();
    }

    /// <summary>
    /// Picks one unit for the time since the last sync. Examples: 45 s gives "45 seconds", 90 s
    /// gives "1 minutes", and 3725 s (TotalHours about 1.03) gives "1 hours".
    /// </summary>
    private void UpdateLastSyncText()
    {
      TimeSpan ts = DateTimeOffset.UtcNow - OfflineEventsManager.Instance.LastSyncTime;

      string typeSuffix = "seconds";
      int number = ts.Seconds;
      if (ts.TotalHours >= 1) {
        typeSuffix = "hours";
        number = (int)ts.TotalHours;
      } else if (ts.Minutes > 0) {
        typeSuffix = "minutes";
        number = ts.Minutes;
      }

      LastSyncTime = string.Format("Last Sync: {0} {1} ago", number, typeSuffix);
    }

    public void SubscribeNotifications()
    {
      // The sync-completed notification carries the per-event error dictionary.
      NotificationCenter.Subscribe(this, "OfflineSyncStartedNotification", OnOfflineSyncStartedNotification);
      NotificationCenter.Subscribe<Dictionary<long, string>>(this, "OfflineSyncCompletedNotification", OnOfflineSyncCompletedNotification);
    }

    public void UnsubscribeNotifications()
    {
      NotificationCenter.Unsubscribe(this, "OfflineSyncStartedNotification");
      NotificationCenter.Unsubscribe<Dictionary<long, string>>(this, "OfflineSyncCompletedNotification");
    }

    private void OnOfflineSyncStartedNotification(object sender)
    {
      // Every command's CanExecute reads IsSyncing, so each one is re-queried on the main thread,
      // where bound buttons are updated.
      Device.BeginInvokeOnMainThread(() =>
      {
        ((Command)SyncCommand).ChangeCanExecute();
        ((Command)DeleteEventsCommand).ChangeCanExecute();
        ((Command)DeleteEventCommand).ChangeCanExecute();
        ((Command)EventSelectedCommand).ChangeCanExecute();
      });
    }

    private void OnOfflineSyncCompletedNotification(object sender, Dictionary<long, string> errorDict)
    {
      // Stored before the refresh below so that the rebuilt rows pick up the new error flags.
      _errorDictionary = errorDict;

      Device.BeginInvokeOnMainThread(() =>
      {
        ((Command)SyncCommand).ChangeCanExecute();
        ((Command)DeleteEventsCommand).ChangeCanExecute();
        ((Command)DeleteEventCommand).ChangeCanExecute();
        ((Command)EventSelectedCommand).ChangeCanExecute();
        // Rebuilds the rows and the "Last Sync" text once the sync has finished.
        RefreshOfflineEvents();
        UpdateLastSyncText();
      });
    }

    /// <summary>
    /// Clears and updates the OfflineEvents list from the database.
    /// </summary>
    public void RefreshOfflineEvents()
    {
      // The whole rebuild is queued on the main thread because OfflineEvents is bound to the UI;
      // callers return before the list changes.
      Device.BeginInvokeOnMainThread(() =>
      {

        // A full replace: the list is cleared, then refilled from the three sources in a fixed
        // order.
        OfflineEvents.Clear();
        Account account = AccountManager.Instance.CurrentAccount;
        // Idempotent Requests (server sync) first
        IEnumerable<IdempotentRequest> idempotents = OfflineEventDatabase.GetIdempotentRequests(
          account.EmployeeGuid,
          "timesheet/syncofflineevents");

        foreach (IdempotentRequest idempotent in idempotents) {

          // Server sync rows have fixed labels and no OfflineEvent, only their creation time.
          OfflineEvents.Add(new EventViewModel
          {
            Name = "Server Sync Package",
            EventType = "Pending",
            FormattedDate = idempotent.CreateDate.ToLocalTime().ToString("MMM d, yyyy, h:mm tt")
          });

        }

        // Offline Events
        var offlineEvents = OfflineEventsManager.Instance.GetOfflineClockEvents(account, false);
        foreach (ProcessedOfflineEvent offlineEventGroup in offlineEvents) {

          // The group's primary event decides the row's name, type, error flag and date.
          OfflineEvent offlineEvent = offlineEventGroup.GetPrimaryEvent();
          EventViewModel event_ = new EventViewModel
          {
            OfflineEvent = offlineEventGroup
          };

          // GPS rows look up the name straight from the event's EmployeeGuid. Other types read
          // "employeeGuid" from the details JSON and show "Unknown" when that guid is not in the
          // map.
          if (offlineEvent.Type == OfflineEvent.EventType.GpsUpdate) {
            event_.Name = _employeeGuidNameDictionary[offlineEvent.EmployeeGuid];
          } else {
            Guid guid = GuidHelper.ParseString(JObject.Parse(offlineEvent.EventDetailsJsonString).Value<string>("employeeGuid"));
            _employeeGuidNameDictionary.TryGetValue(guid, out string name);
            event_.Name = name != null ? name : "Unknown";
          }

          if (offlineEvent.Type == OfflineEvent.EventType.ClockIn) {
            event_.EventType = "Clock In";
          } else if (offlineEvent.Type == OfflineEvent.EventType.ClockOut) {
            event_.EventType = "Clock Out";
          } else if (offlineEvent.Type == OfflineEvent.EventType.GpsUpdate) {
            // For example, a group holding 3 GPS locations shows "3 Locations". Types other than
            // these three leave EventType null.
            event_.EventType = $"{offlineEventGroup.GpsLocations.Count} Locations";
          }

          // Only the primary event's UniqueId is checked against the errors from the last sync.
          if (_errorDictionary.ContainsKey(offlineEvent.UniqueId)) {
            event_.HasError = true;
          }

          event_.FormattedDate = offlineEvent.CreateDate.ToLocalTime().ToString("MMM d, yyyy, h:mm tt");
          OfflineEvents.Add(event_);
        }


        // Activity Notes
        var notes = ActivityNoteDatabase.GetActivityNotes(account.EmployeeGuid);
        foreach (var note in notes) {
          string state = "Unknown";
          // For example, a note in Sending at Progress 40 shows "Sending 40%". States not listed
          // keep "Unknown".
          switch (note.State) {
            case ActivityNoteState.Pending:
              state = "Pending";
              break;
            case ActivityNoteState.Sending:
              state = "Sending " + note.Progress + "%";
              break;
            case ActivityNoteState.Error:
              state = "Error, retrying";
              break;
          }

          OfflineEvents.Add(new EventViewModel
          {
            Name = "Activity Note Upload",
            EventType = state,
            FormattedDate = note.CreateDate.ToLocalTime().ToString("MMM d, yyyy, h:mm tt")
          });
        }
      });
    }
  }
}
