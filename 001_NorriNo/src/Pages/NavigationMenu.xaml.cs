/*
 * Code-behind for a Xamarin.Forms navigation menu page that creates a NavigationViewModel, puts it
 * in its logged-out menu state and binds it as the page's binding context. Appearing subscribes
 * the view model to notifications and refreshes the menu, and disappearing unsubscribes, so
 * subscriptions follow page visibility. Tap handlers clear the list selection and pass the tapped
 * item to a view model command, but only if its CanExecute allows it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorriNo.ViewModels;
using NorriNo.Toolkit.ValueConverters;
using static NorriNo.ViewModels.NavigationViewModel;
using static NorriNo.ViewModels.AccountsViewModel;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationMenu : VCContentPage
    {
        public NavigationViewModel NavigationViewModel { get; private set; }
        public NavigationMenu()
        {
            InitializeComponent();
            NavigationViewModel = new NavigationViewModel();
            // Set before binding, so the logged-out items are what the page first shows until
            // UpdateNavMenu runs on appearing.
            NavigationViewModel.SetLoggedOutMenu();
            BindingContext = NavigationViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationViewModel.SubscribeNotifications();
            NavigationViewModel.UpdateNavMenu();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
          
                // Balances the subscription made in OnAppearing, so repeated appear and disappear
                // cycles leave one subscription at most.
                NavigationViewModel.UnsubscribeNotifications();
          
        }

        private void OnAccountHeaderTapped(object sender, EventArgs args)
        {
            var viewModel = (NavigationViewModel)BindingContext;
            if (viewModel.ToggleAccountsMenuCommand.CanExecute(null))
            {
                viewModel.ToggleAccountsMenuCommand.Execute(null);
            }
        }
        private void OnNavigationMenuItemTapped(object sender, ItemTappedEventArgs args)
        {
            var listView = (ListView)sender;
            // Clearing the selection removes the row highlight and lets the same row be tapped
            // again.
            listView.SelectedItem = null;

            var menuItem = (NavigationMenuItem)args.Item;
            var viewModel = (NavigationViewModel)BindingContext;
            if (viewModel.MenuItemSelectedCommand.CanExecute(menuItem))
            {
                viewModel.MenuItemSelectedCommand.Execute(menuItem);
            }
        }

        private void OnAccountMenuItemTapped(object sender, ItemTappedEventArgs args)
        {
            var listView = (ListView)sender;
            listView.SelectedItem = null;

            // The cast throws InvalidCastException if this list holds anything other than
            // AccountListItem objects.
            var listItem = (AccountListItem)args.Item;
            var viewModel = (NavigationViewModel)BindingContext;

            if (viewModel.AccountItemSelectedCommand.CanExecute(listItem))
            {
                viewModel.AccountItemSelectedCommand.Execute(listItem);
            }
        }
    }
}
