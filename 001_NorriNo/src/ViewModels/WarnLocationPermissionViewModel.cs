/*
 * Drives the GPS permission page: it explains why location is collected, checks the device's
 * permission state through LocationService, and shows matching instructions, a settings button and
 * a done button. Initialize recomputes the whole page from the account's forced-GPS, terms and
 * continuous-tracking settings. It runs again on app resume, on location radio changes and
 * whenever the terms checkbox changes. The done and back commands close the modal and call the
 * completion callback with true or false, then drop it. goToAppSettings, chosen alongside the
 * message, tells the settings button which settings screen to open.
 */
using System ;
using System.Windows.Input ;

using Xamarin.Forms ;

using NorriNo.Business ;
using NorriNo.Models ;
using NorriNo.Notifications ;
using NorriNo.Toolkit ;

namespace NorriNo.ViewModels
{
  public sealed class WarnLocationPermissionViewModel : BaseContentViewModel
  {

    /// <summary>
    /// Called after the modal is popped, with true from Done and false from Back; cleared after use
    /// so it runs at most once.
    /// </summary>
    private System.Action<bool> Completed { get ; set ; }
    /// <summary>
    /// True gives the plain "GPS Permission" page, which skips the permission check; false gives
    /// the "Misconfigured" page.
    /// </summary>
    private bool AskMode { get ; set ; }
    /// <summary>
    /// Passed to OpenPermissionSettings. It is set to true only on the Android paths whose message
    /// points at the app's own Permissions screen.
    /// </summary>
    private bool goToAppSettings { get ; set ; }
    private Button DoneButton { get ; set ; }
    private ScrollView MainScrollView { get ; set ; }

    #region Properties

    private string _pageTitle ;
    public string PageTitle {
      get { return _pageTitle ; }
      set { SetProperty(ref _pageTitle, value) ; }
    }

    private FormattedString _informationText ;
    public FormattedString InformationText {
      get { return _informationText ; }
      set { SetProperty(ref _informationText, value) ; }
    }

    private FormattedString _warningText ;
    public FormattedString WarningText {
      get { return _warningText ; }
      set { SetProperty(ref _warningText, value) ; }
    }

    private FormattedString _settingsText ;
    public FormattedString SettingsText {
      get { return _settingsText ; }
      set { SetProperty(ref _settingsText, value) ; }
    }

    private bool _settingButtonIsVisible ;
    public bool SettingButtonIsVisible {
      get { return _settingButtonIsVisible ; }
      set { SetProperty(ref _settingButtonIsVisible, value) ; }
    }

    private bool _backButtonIsVisible ;
    public bool BackButtonIsVisible {
      get { return _backButtonIsVisible ; }
      set { SetProperty(ref _backButtonIsVisible, value) ; }
    }

    private bool _isNotificationVisible ;
    public bool IsNotificationVisible {
      get { return _isNotificationVisible ; }
      set { SetProperty(ref _isNotificationVisible, value) ; }
    }

    private bool _tosVisible ;
    public bool TosVisible {
      get { return _tosVisible ; }
      set { SetProperty(ref _tosVisible, value) ; }
    }

    #endregion

    /// <summary>
    /// Set in Initialize before any message is built; the span builders read it for their
    /// highlighted words.
    /// </summary>
    private double mediumFont;
    #region  Initialize first Message

    /// <summary>
    /// Rebuilds InformationText from scratch, so the Android sentence appended below is never added
    /// twice on repeated calls. forcedMode picks between the bypass warning and the text saying
    /// clocking is blocked.
    /// </summary>
    private void setInfoMessage(bool forcedMode) {

      IsNotificationVisible = false;
      InformationText = new FormattedString {
        Spans = {
            new Span {
              Text="Your company has asked that your GPS location be gathered while you are working and clocked in.  This app collects location data to enable the clock in and out geo tagging feature, the continuous tracking feature, & the geo-fencing feature even when the app is not in use.  No data will be collected when you are clocked out.  "
            },
        }
      };


      if (Device.RuntimePlatform == Device.Android) {
        IsNotificationVisible = true;
        InformationText.Spans[0].Text += "A notification will be present as a reminder to you, when your location is being tracked.";
      }


      if (!forcedMode) {
        WarningText = new FormattedString {
          Spans = {
              new Span {
                Text="You can click \"Ignore and Continue\" to bypass this check but your position will be recorded as \"User Disallowed Access\" if permission is denied."
              },
          }
        };
      } else {
        WarningText = new FormattedString {
          Spans = {
              new Span {
                Text="Your account is configured to not allow clocking in or out until the settings are correct."
              },
          }
        };
      }
    }

    // Settings section for enabling Always Access feature which allows for background gps collection.
    private FormattedString getAlwaysAllowIOSMessage() {
      return new FormattedString {
        Spans = {
            new Span {
              Text="For the app to continue working properly in the background you need to change your settings.  Press \"Open Settings\" below and change the \"Location\" setting to \""
            },
            new Span {
              Text="Always Allow",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="\"."
            },
          }
      };
    }

    // Settings section for enabling While In Use feature which allows for gps collection to work while the app is the default displayed app.
    private FormattedString getWhileInUseIOSMessage() {
      return new FormattedString {
        Spans = {
            new Span {
              Text="For the app to continue working properly in the background you need to change your settings.  Press \"Open Settings\" below and change the \"Location\" setting to \""
            },
            new Span {
              Text="While In Use",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="\"."
            },
          }
      };
    }

    // Settings section for enabling high accuracy gps collection for android and iOS.
    private FormattedString getHighAccuracyIOSMessage() {
      return new FormattedString {
        Spans = {
            new Span {
              Text="For the app to work properly you need to change your settings.  Press \"Open Settings\" below and change the \"Location\" setting \""
            },
            new Span {
              Text="Precise Location",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="\" to ON."
            },
          }
      };
    }

    // iOS only.  Tell the user exactly where to go to enable GPS access.
    private FormattedString getLocationOffIOSMessage() {
      return new FormattedString {
        Spans = {
            new Span {
              Text="For the app to work properly you need to change your settings.  Close this app and open the iPhone \"Settings\" app.  From the top menu select \""
            },
            new Span {
              Text="Privacy",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="\" and then select \""
            },
            new Span {
              Text="Location Services",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="\".  Move the slider to ON."
            },
          }
      };
    }

    // Android Only.
    // Tell the user to go to the app section and enable GPS access.
    private FormattedString getAndroidLocationAppSetting() {
      return new FormattedString {
        Spans = {
            new Span {
              Text="For the app to work properly you need to change your settings.  Press \"Open Settings\" below and change the "
            },
            new Span {
              Text="Permissions",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text=" setting to enable "
            },
            new Span {
              Text="Location",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="."
            },
          }
      };
    }

    // Android Only.
    // Tell the user to go to the app section and enable the proper GPS Location.
    private FormattedString getAlwaysAllowAdroidMessage() {
      return new FormattedString {
        Spans = {
            new Span {
              Text="For the app to continue working properly in the background you need to change your settings.  Press \"Open Settings\" below and change the "
            },
            new Span {
              Text="Permissions -> Location",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text=" setting to "
            },
            new Span {
              Text="Allow All The Time",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="."
            },
          }
      };
    }

    // Android Only.
    // Tells the user to enable the base GPS Location system.
    private FormattedString getAndroidLocationEnableSetting() {
      return new FormattedString {
        Spans = {
            new Span {
              Text="For the app to work properly you need to change your settings.  Press \"Open Settings\" below and change the "
            },
            new Span {
              Text="Location",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text=" setting to "
            },
            new Span {
              Text="On",
              FontSize = mediumFont,
              ForegroundColor = Color.Red,
              FontAttributes = FontAttributes.Bold
            },
            new Span {
              Text="."
            },
          }
      };
    }

    #endregion

    #region Commands
    public ICommand SettingsCommand { get ; private set ; }
    public ICommand GoBackCommand { get ; private set ; }
    public ICommand DoneCommand { get ; private set ; }
    #endregion

    public WarnLocationPermissionViewModel(System.Action<bool> completed, Button doneButton, ScrollView mainScrollView, bool askMode) {
      Completed = completed ;
      DoneButton = doneButton ;
      MainScrollView = mainScrollView ;
      AskMode = askMode ;
      goToAppSettings = false;

      // Reads goToAppSettings when it runs, so it uses the value from the latest Initialize.
      SettingsCommand = new Command(() => {
        DependencyService.Get<IPlatformInfo>().OpenPermissionSettings(goToAppSettings) ;
      }, () => { return !IsLoading ; }) ;

      // The modal is popped before the callback gets false; nulling Completed stops any second
      // invocation.
      GoBackCommand = new Command(async () => {
        await Business.Navigation.PopModalAsync(true);
        Completed?.Invoke(false);
        Completed = null ;
      }, () => { return !IsLoading ; }) ;

      DoneCommand = new Command(async () => {
        // Logs the choice unless the button reads "Continue", the text used when the settings are
        // correct.
        if(DoneButton.Text != "Continue") {
          NorriNo.Toolkit.Logger.LogInfo("WarnLocationPermissionViewModel - User selected " + DoneButton.Text);
        }

        Account account = AccountManager.Instance.CurrentAccount ;
        // Terms acceptance is written and saved only while it is still pending, using the current
        // checkbox state.
        if ( account != null && !account.TosAccepted) {
          account.TosAccepted = tosChecked;
          AccountManager.Instance.Save();
        }

        await Business.Navigation.PopModalAsync(true) ;
        Completed?.Invoke(true);
        Completed = null ;
      }, () => { return !IsLoading ; }) ;


      // Both notifications re-run Initialize so the page follows settings the user changed outside
      // the app.
      NotificationCenter.Subscribe(this, "OnResumeNotification", OnResumeNotified);
      NotificationCenter.Subscribe<GeolocationRadioStateChangedNotification>(this, "GeolocationRadioStateChanged", OnGeolocationRadioStateChanged);

      // Runs once here to set the first page state; the commands above are already created by
      // then.
      Initialize();
    }

    ~WarnLocationPermissionViewModel()
    {
      NotificationCenter.Unsubscribe(this, "OnResumeNotification") ;
      NotificationCenter.Unsubscribe(this, "GeolocationRadioStateChanged") ;
    }

    private void Initialize() {

      // The loading text is hidden again before each of the three exits below.
      ShowLoadingText("Checking Settings...");

      // Get geofence settings from accout.
      bool ForceGPSPermissions = false;
      bool TosPending = true;
      bool IsContinuousTrackingEnabled = false;
      Account account = AccountManager.Instance.CurrentAccount ;
      if ( account != null ) {
        ForceGPSPermissions = account.OrgCon.AppSettings.ForceGPSPermissions ;
        // True while the account has not yet accepted the terms; with no account it stays true.
        TosPending = !account.TosAccepted;
        IsContinuousTrackingEnabled = account.OrgCon.IsContinuousTrackingEnabled();
      }
      
      // Converts the named "Medium" font size to a number for the highlighted spans.
      mediumFont = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
      setInfoMessage(ForceGPSPermissions);

      // The terms section is shown while acceptance is pending, including when there is no
      // account.
      if(!TosPending) {
        TosVisible = false;
      } else {
        TosVisible = true;
      }

      // Ask mode hides Back and the warning, and shows Done only once the terms are accepted or
      // checked; it returns before any permission check.
      if (AskMode) {

        PageTitle = "GPS Permission" ;
        BackButtonIsVisible = false;
        WarningText = null;
        DoneButton.Text = "Done";
        if(TosPending && !tosChecked) {
          DoneButton.IsVisible = false;
        } else {
          DoneButton.IsVisible = true;
        }
        HideLoadingText();
        return ;
      } else {
        PageTitle = "GPS Permission Misconfigured" ;
        // On the misconfigured page, unchecked pending terms hide every action and instruction
        // until the checkbox is ticked.
        if(TosPending && !tosChecked) {
          SettingButtonIsVisible = false;
          DoneButton.IsVisible = false;
          BackButtonIsVisible = false;
          SettingsText = null;
          WarningText = null;
          HideLoadingText();
          return;
        }
      }

      // Bypass defaults that the permission result below can change.
      DoneButton.Text = "Ignore and Continue";
      BackButtonIsVisible = true;
      DoneButton.IsVisible = true;

      LocationService.PermssionCheckEnum result = LocationService.Instance.ArePermissionsSetCorrectly() ;
      SettingButtonIsVisible = true ;
      // Forced accounts get no bypass button; only the Correct branch shows it again, as
      // "Continue".
      if(ForceGPSPermissions) {
        DoneButton.IsVisible = false;
      }
      if(result == LocationService.PermssionCheckEnum.Correct) {
        WarningText = null ;
      }

      // Each result picks the instruction text and, on Android, the settings target. For example,
      // NeedsPermission on iOS with continuous tracking asks for "Always Allow", and without it
      // for "While In Use".
      if (result == LocationService.PermssionCheckEnum.NeedsAlwaysAvailableEnabled) {
        if (Device.RuntimePlatform == Device.iOS) {
          SettingsText = getAlwaysAllowIOSMessage() ;
        } else {
          goToAppSettings = true;
          SettingsText = getAlwaysAllowAdroidMessage() ;
        }
      } else if (result == LocationService.PermssionCheckEnum.NeedsHighAccuracy) {
        // This message is used on both platforms; on Android the button opens the system
        // location settings.
        goToAppSettings = false;
        // Used on both platforms; on Android the button opens the system location settings.
        SettingsText = getHighAccuracyIOSMessage() ;
      } else if (result == LocationService.PermssionCheckEnum.NeedsPermission) {
        if (Device.RuntimePlatform == Device.iOS) {
          if(IsContinuousTrackingEnabled) {
            SettingsText = getAlwaysAllowIOSMessage() ;
          } else {
            SettingsText = getWhileInUseIOSMessage() ;
          }
        } else {
          goToAppSettings = true;
          if(IsContinuousTrackingEnabled) {
            SettingsText = getAlwaysAllowAdroidMessage() ;
          } else {
                SettingsText = getAndroidLocationAppSetting() ;
          }
        }
      } else if (result == LocationService.PermssionCheckEnum.NeedsEnabling) {
        if (Device.RuntimePlatform == Device.iOS) {
          // No settings button on iOS here, because the message tells the user to open the
          // Settings app by hand.
          SettingButtonIsVisible = false ;
          SettingsText = getLocationOffIOSMessage() ;
        } else {
          goToAppSettings = false;
          SettingsText = getAndroidLocationEnableSetting() ;
        }
      } else if(result == LocationService.PermssionCheckEnum.Correct) {
        // tell the user things are ok
        DoneButton.Text = "Continue";
        DoneButton.IsVisible = true;
        SettingButtonIsVisible = false;
        SettingsText = new FormattedString {
          Spans = {
            new Span {
              Text="Your settings are now correct!"
            },
          }
        } ;
      }
      HideLoadingText();
    }

    /// <summary>
    /// Queued on the main thread because Initialize changes bound properties and the Done button.
    /// </summary>
    private void OnResumeNotified(object sender) {
      Device.BeginInvokeOnMainThread(() => {
        Initialize() ;
      }) ;
    }

    private void OnGeolocationRadioStateChanged(object sender, GeolocationRadioStateChangedNotification notif) {
      Device.BeginInvokeOnMainThread(() => {
        Initialize() ;
      }) ;
    }

    #region Logic

    /// <summary>
    /// Current state of the terms checkbox; Initialize reads it to show or hide Done, and
    /// DoneCommand saves it as the acceptance.
    /// </summary>
    private bool tosChecked = false;

    /// <summary>
    /// Re-runs Initialize so Done appears or hides. When checked it scrolls down 100, plus 160 on
    /// the misconfigured page; for example, from ScrollY 50 that page scrolls to 310. The forced
    /// layout then reflects the changed visibility.
    /// </summary>
    public void CheckboxChanged(bool value) {
      tosChecked = value;
      Initialize();
      if(value) {
        // We want to scroll down a bit when we check the checkbox to show the continue button.
        double scrollTarget = MainScrollView.ScrollY + 100;
        if(!AskMode) {
          scrollTarget += 160;
        }
        MainScrollView.ScrollToAsync(0, scrollTarget, true);
      }
      MainScrollView.ForceLayout();
    }

    #endregion

  }
}
