/*
 * Loads a given URL into the XAML-defined web view under a given title, stops the loading
 * indicator once navigation completes, and pops the top modal page when closed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[DesignTimeVisible(false)]
	public partial class WebViewPage : VCContentPage
	{
        public WebViewPage(string title, string url)
        {
			InitializeComponent();

			Title = title;

			WebView.Source = url;
		}

		void OnWebViewNavigated(object sender, EventArgs args)
		{
			LoadingIndicator.IsRunning = false;
		}

		//
		//	Toolbar button event handlers
		// 
		void OnCloseButtonClicked(object sender, EventArgs args)
		{
			// With no modal page open, closing does nothing.
			if (Navigation.ModalStack.Count == 0)
				return;

			Navigation.PopModalAsync();
		}
	}
}
