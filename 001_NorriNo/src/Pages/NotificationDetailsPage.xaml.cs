/*
 * Shows one notification: the constructor sets the title and a details view model from the item,
 * and loads its HTML into the web view if there is any. The loading indicator stops once the web
 * view finishes navigating, or at once when there is no HTML.
 */
using System;
using NorriNo.Toolkit;
using NorriNo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailsPage : VCContentPage
    {
        public NotificationDetailsPage(NotificationViewModel.NotificationItem notificationItem)
        {
            InitializeComponent();
            Title = notificationItem.Subject;

            BindingContext = new NotificationDetailsViewModel(notificationItem);
            // Without HTML the web view never navigates, so OnWebViewNavigated would not stop the
            // indicator; the else branch stops it instead.
            if (notificationItem.WebviewContent != null)
            {
                WebView.Source = new HtmlWebViewSource { Html = notificationItem.WebviewContent };
            }
            else
            {
                LoadingIndicator.IsRunning = false;
            }
        }

        private void OnWebViewNavigated(object sender, EventArgs args)
        {
            LoadingIndicator.IsRunning = false;
        }

        private void OnWebViewNavigating(object sender, EventArgs args)
        {
            Logger.LogInfo("NotificationDetails.OnWebViewNavigating", args);
        }

        private void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // Pops only when a modal page is on the stack; the returned task is not awaited.
            if (Navigation.ModalStack.Count == 0)
                return;

            Navigation.PopModalAsync();
        }
    }
}
