/*
 * Drives a page that hosts a web view for a given URL. When camera access is required, the URL is
 * loaded only after that access is confirmed. The constructor sets a loading state and calls
 * Start. Start either shows the web view at once or checks the camera permission on the UI thread.
 * If access is denied, it shows a platform-specific explanation and the settings button.
 * ShowWebView sets the bindable source and marks the view as loaded, after which Start does
 * nothing. Start is public, so calling it again after a denial repeats the permission check.
 */
namespace NorriNo.ViewModels
{
    using System;
    using System.Windows.Input;
    using NorriNo.Business;
    using NorriNo.Helpers;
    using NorriNo.Models;
    using NorriNo.Toolkit;
    using NorriNo.ViewModels;
    using Xamarin.Forms;

    /// <summary>
    /// View model for extensions that rely on a webview.
    /// </summary>
    public class WebExtensionViewModel : BaseContentViewModel
    {
        #region Properties
        public FormattedString InformationText
        {
            get { return _informationText; }
            set { SetProperty(ref _informationText, value); }
        }

        public bool ShowLoading
        {
            get { return _showLoading; }
            set { SetProperty(ref _showLoading, value); }
        }

        public bool ShowNonWebViewUI
        {
            get{ return _showNonWebViewUI; }
            set{ SetProperty(ref _showNonWebViewUI, value); }
        }

        public bool ShowSettingsButton
        {
            get { return _showSettingsButton; }
            set { SetProperty(ref _showSettingsButton, value); }
        }

        public bool IsWebViewVisible 
        {  
            get{ return _isWebViewVisible; }
            set{ SetProperty(ref _isWebViewVisible, value); }
        }

        public String WebViewSource
        {
            get { return _webViewSource; }
            set{ SetProperty(ref _webViewSource, value); }
        }

        /// <summary>
        /// Opens the platform's permission settings through the registered IPlatformInfo. It can
        /// run only while IsLoading is false.
        /// </summary>
        public ICommand SettingsCommand { get; private set; }
        #endregion

        #region Private Variables
        FormattedString _informationText;
        bool _showLoading;
        bool _showNonWebViewUI;
        bool _showSettingsButton;
        bool _isWebViewVisible = false; 
        String _webViewSource = null;
        /// <summary>
        /// URL held back until ShowWebView copies it into WebViewSource. Until then the web view
        /// has no source.
        /// </summary>
        string _desiredUrl;
        /// <summary>
        /// Set once the URL has been handed to the web view, so later Start calls return right
        /// away.
        /// </summary>
        bool _webViewLoaded = false;
        /// <summary>
        /// Whether camera access must be confirmed before the URL is loaded.
        /// </summary>
        bool _cameraPermissions = false;
        #endregion

        public WebExtensionViewModel(string url, bool cameraPermissions)
        {
            _desiredUrl = url;
            ShowLoading = true;
            ShowSettingsButton = false;
            InformationText = new FormattedString { Spans = { new Span { Text = "Loading..."} } };
            ShowNonWebViewUI = true;
            // Set before Start runs on the next line, because Start reads it to decide whether a
            // permission check is needed.
            _cameraPermissions = cameraPermissions;
            SettingsCommand = new Command(() => DependencyService.Get<IPlatformInfo>().OpenPermissionSettings(true), () => !IsLoading);
            Start();
        }

        /// <summary>
        /// Explanation shown on iOS when camera access is missing, with the word "On" in bold red.
        /// </summary>
        FormattedString getIOSCameraSettingsMessage()
        {
            return new FormattedString
            {
                Spans =
                {
                    new Span { Text = "For this feature to work properly you need to change your settings.  Press \"Open Settings\" below and change the \"Camera\" setting to \""},
                    new Span { Text = "On", ForegroundColor = Color.Red, FontAttributes = FontAttributes.Bold },
                    new Span { Text = "\"."},
                }
            };
        }

        /// <summary>
        /// Explanation used on every platform other than iOS. It names the permissions the user
        /// must turn on, which depend on the Android SDK level.
        /// </summary>
        FormattedString getAndroidCameraSettingsMessage()
        {
            bool isAndroid13 = false;
            // SDK level 33 or higher selects the "Photos and Videos" wording. For example, level
            // 32 gives "Camera and Storage".
            if(AppGlobals.Instance.vCDependencyService.GetAndroidSdkInt() >= 33)
                isAndroid13 = true;

            var formmatedMessage = new FormattedString
            {
                Spans =
                {
                    new Span { Text = "For this feature to work properly you need to change your settings.  Press \"Open Settings\" below and change the "},
                }
            };
            if (!isAndroid13)
                formmatedMessage.Spans.Add(new Span { Text = "Camera and Storage", ForegroundColor = Color.Red, FontAttributes = FontAttributes.Bold }); 
            else
                formmatedMessage.Spans.Add(new Span { Text = "Camera and Photos and Videos", ForegroundColor = Color.Red, FontAttributes = FontAttributes.Bold }); 

            formmatedMessage.Spans.Add(new Span { Text = " settings to "});

            formmatedMessage.Spans.Add(new Span { Text = "On", ForegroundColor = Color.Red, FontAttributes = FontAttributes.Bold});

            formmatedMessage.Spans.Add(new Span { Text = "."});

            return formmatedMessage;
        }


        public void Start()
        {
            if(_webViewLoaded)
                return; //There's Nothing we need to do here.

            if(!_cameraPermissions)
            {
                ShowWebView();
                return;
            }

            // The permission check and the property updates after it run on the UI thread. Start
            // returns before the check finishes, so callers see the loading state until then.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Passes true to AppHelper.CheckCameraPermission. If the result is false, the view
                // hides the loading state and shows the settings prompt instead of the page.
                if (await AppHelper.CheckCameraPermission(true))
                {
                    ShowWebView();
                }
                else
                {
                    // The web view stays hidden while the settings explanation and button are
                    // shown.
                    ShowLoading = false;
                    ShowSettingsButton = true;
                    IsWebViewVisible = false;
                    
                    if (Device.RuntimePlatform == Device.iOS)
                        InformationText = getIOSCameraSettingsMessage();
                    else
                        InformationText = getAndroidCameraSettingsMessage();
                }
            });
        }

        /// <summary>
        /// Called directly when no camera permission is needed, or after the check succeeds. The
        /// source is assigned before the view becomes visible.
        /// </summary>
        public void ShowWebView()
        {
            WebViewSource = this._desiredUrl;
            IsWebViewVisible = true;
            _webViewLoaded = true;
        }
    }
}
