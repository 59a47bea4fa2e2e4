/*
 * Binds a notification list to a view model built around the page's list view, reloads that list
 * whenever the page appears, and handles a delete menu action.
 */
using NorriNo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : VCContentPage
    {
        public NotificationPage ()
		{
            InitializeComponent ();

            // The view model receives the list view control itself, so it must be created after
            // InitializeComponent has built that control.
            this.BindingContext = new NotificationViewModel(NotificationListView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((NotificationViewModel)this.BindingContext).RefreshList();
        }

        public void OnDelete(object sender, System.EventArgs e)
        {
            var mi = ((MenuItem)sender);
            NotificationViewModel viewModel = (this.BindingContext as NotificationViewModel);
            // The menu item's CommandParameter must be a NotificationItem; only items with
            // IsDestructive set are deleted, and any other item shows an alert instead.
            if (((NotificationViewModel.NotificationItem) mi.CommandParameter).IsDestructive)
            {
                viewModel.DeleteNotification(((NotificationViewModel.NotificationItem) mi.CommandParameter));
            } else
            {
                DisplayAlert("Delete", "You must read the message before deleting.", "OK");
            }
        }
    }
}
