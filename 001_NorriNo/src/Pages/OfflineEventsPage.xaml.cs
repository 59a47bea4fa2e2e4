using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NorriNo.ViewModels;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineEventsPage : VCContentPage
    {
        public OfflineEventsPage()
        {
            InitializeComponent();
            // The lifecycle and tap handlers cast BindingContext to OfflineEventsViewModel;
            // assigning another type makes them throw.
            BindingContext = new OfflineEventsViewModel ();
        }

        protected override void OnAppearing()
        {
			base.OnAppearing();
			var vm = (OfflineEventsViewModel)BindingContext;
			// Paired with the unsubscribe in OnDisappearing, so the view model gets notifications
			// only while this page is shown.
			vm.SubscribeNotifications ();
        }

        protected override void OnDisappearing ()
        {
			base.OnDisappearing ();
			var vm = (OfflineEventsViewModel)BindingContext;
			vm.UnsubscribeNotifications ();
        }

		/// <summary>
		/// Called when the user taps a row in the offline events list.
		/// Clears the selection and relays the tap event to the viewmodel.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		private void OnOfflineEventsListItemTapped (object sender, ItemTappedEventArgs args)
		{
            ((ListView)sender).SelectedItem = null;
            var vm = (OfflineEventsViewModel)BindingContext;

            // A tap is ignored while the command reports it cannot run.
            if (vm.EventSelectedCommand.CanExecute(args.Item))
            {
                vm.EventSelectedCommand.Execute(args.Item);
            }
        }

		/// <summary>
		/// Relays a row's Delete action to the viewmodel, which deletes that group only. Server sync
		/// and note rows carry no offline event and are left to the toolbar's Delete.
		/// </summary>
		private void OnDeleteEvent (object sender, System.EventArgs args)
		{
            var vm = (OfflineEventsViewModel)BindingContext;
            var item = ((MenuItem)sender).CommandParameter as OfflineEventsViewModel.EventViewModel;
            if (item?.OfflineEvent != null && vm.DeleteEventCommand.CanExecute(item))
            {
                vm.DeleteEventCommand.Execute(item);
            }
        }
    }
}
