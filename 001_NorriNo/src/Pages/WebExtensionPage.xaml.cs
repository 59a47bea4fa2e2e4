using System;
using System.Diagnostics.CodeAnalysis;
using NorriNo.Business;
using NorriNo.Controls;
using NorriNo.Toolkit;
using NorriNo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebExtensionPage : VCContentPage
	{
		public WebExtensionPage(string title, string url, bool cameraPermissions, bool isModal)
		{
			InitializeComponent();

			// The view model owns the URL and camera flag; the XAML bindings read from it.
			BindingContext = new WebExtensionViewModel(url, cameraPermissions);

			Title = title;

			if (isModal)
			{
				var closeButton = new ToolbarItem
				{
					Text = "Close",
					IconImageSource = "ic_close_white.png"
				};
				closeButton.Clicked += OnCloseButtonClicked;
				ToolbarItems.Add(closeButton);
			}
		}

		void OnWebViewNavigated(object sender, EventArgs args)
		{
			// Hides the loader and overlay after any navigation completes, including a failed one.
			LoadingIndicator.IsRunning = false;
			((WebExtensionViewModel)BindingContext).ShowNonWebViewUI = false;
		}

		void OnWebViewNavigating(object sender, WebNavigatingEventArgs args)
		{
			// Open local modal web extension URL provided as a normal url in the form:
			//		"norrinoclockout:"		Opens the clock page in clock out for the user's current job or work site
			//		"norrinoclockin:"			Opens the clock page in clock in mode; can accept optional query string parameters

			if (args.Url.StartsWith("norrinoclockout:"))
			{
				// Open clock page in clock out mode
				Business.Navigation.NavigateToClockPage();

				// Prevent browsing to this URL (should not be permitted in the WebView at all)
				args.Cancel = true;
				return;
			}
			else if (args.Url.StartsWith("norrinoclockin:"))
			{
				// Example web extension URL:	norrinoclockin:?jobGuid=FF9-9C42-4729-A993-9F738D9ECB5D&serviceItemGuid=B18-8A27-18AC-E44D-A22F21E31E26

				var url = args.Url;

				// Either id stays null when its parameter is absent or not a GUID, and the clock
				// page then gets no preselection for it.
				Guid? jobGuid = null, serviceItemGuid = null;

				var jobGuidStr = String.Empty;
				var serviceItemGuidStr = String.Empty;

				var jobIdx = url.IndexOf("jobGuid=");
				var serviceItemIdx = url.IndexOf("serviceItemGuid=");

				if (jobIdx > -1)
				{
					// The 8 skips the "jobGuid=" prefix; at most 36 characters are taken.
					jobGuidStr = url.Substring(jobIdx + 8, Math.Min(36, url.Length - jobIdx - 8));
					if (Guid.TryParse(jobGuidStr, out Guid parsedJobGuid))
						jobGuid = parsedJobGuid;
				}

				if (serviceItemIdx > -1)
				{
					// The 16 skips "serviceItemGuid="; the same 36-character rule applies as for
					// jobGuid.
					serviceItemGuidStr = url.Substring(serviceItemIdx + 16, Math.Min(36, url.Length - serviceItemIdx - 16));
					if (Guid.TryParse(serviceItemGuidStr, out Guid parsedServiceItemGuid))
						serviceItemGuid = parsedServiceItemGuid;
				}

				// Open clock page in clock in mode
				Business.Navigation.NavigateToClockPage(jobGuid, serviceItemGuid);

				// Prevent browsing to this URL (should not be permitted in the WebView at all)
				args.Cancel = true;
				return;
			}
			else if (args.Url.Contains("_vc_open_external_"))
            {
				// Open the URL in the native browser
				Device.BeginInvokeOnMainThread(async () => 
				{ 
					try
                    {
						await Browser.OpenAsync(args.Url, BrowserLaunchMode.External);
					}
					catch (Exception ex)
                    {
						// Failures to open the browser are only logged; the web view stays on its
						// current page either way.
						Logger.LogInfo("WebExtensionPage.OnWebViewNavigating(_vc_open_external_) - exception opening browser {0}", ex);
                    }
				});

                // Prevent browsing to this URL (should not be permitted in the WebView at all)
                args.Cancel = true;
				return;
			}
		}

		void OnCloseButtonClicked(object sender, EventArgs args)
		{
			// Guards against popping when the page was pushed non-modally and the modal stack is
			// empty.
			if (Navigation.ModalStack.Count == 0)
				return;

			Navigation.PopModalAsync();
		}

        private void VCWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {

        }
    }
}
