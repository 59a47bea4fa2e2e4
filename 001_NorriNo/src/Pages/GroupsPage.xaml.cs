using System;
using Xamarin.Forms;
using NorriNo.ViewModels;
namespace NorriNo.Pages {
    public partial class GroupsPage : VCContentPage {

        /// <summary>
        /// Only the first OnAppearing passes true to RefreshGroupStatusAsync; later appearances
        /// pass false.
        /// </summary>
        bool _firstRun = true;

        public GroupsPage () {
            InitializeComponent ();
            this.BindingContext = new GroupsViewModel ();
        }

        protected override void OnAppearing () {
            base.OnAppearing ();

            var viewModel = BindingContext as GroupsViewModel;

            if (_firstRun) {
                // The refresh is queued on the main thread, so OnAppearing returns before it
                // finishes.
                Device.BeginInvokeOnMainThread (async () => await viewModel.RefreshGroupStatusAsync (true));
                _firstRun = false;
            } else {
                Device.BeginInvokeOnMainThread (async () => await viewModel.RefreshGroupStatusAsync (false));
            }
        }

        void OnGroupsListViewItemSelected (object sender, SelectedItemChangedEventArgs args) {
            // Clearing the selection right away lets a second tap on the same row count as a new
            // selection.
            GroupsListView.SelectedItem = null;
        }
    }
}
