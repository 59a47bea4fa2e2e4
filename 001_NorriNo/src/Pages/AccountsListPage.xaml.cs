/*
 * Shows a list of accounts bound to a view model the page creates itself, and turns each tap into
 * a view-model command: a row with no account starts adding one, and any other row opens that
 * account's details.
 */
using NorriNo.ViewModels;
using Xamarin.Forms;

namespace NorriNo.Pages
{
    public partial class AccountsListPage : VCContentPage
    {
        public AccountsListPage()
        {
            InitializeComponent();

            BindingContext = new AccountsViewModel();
        }

        /// <summary>
        /// Clears the selection first, so the tapped row is not left highlighted.
        /// </summary>
        void OnAccountsItemTapped(object sender, ItemTappedEventArgs args)
        {
            ((ListView)sender).SelectedItem = null;

            var viewModel = (AccountsViewModel)BindingContext;
            var accountItem = (AccountsViewModel.AccountListItem)args.Item;
            
            // A list item whose Account is null stands for the add-account row.
            if (accountItem.Account == null)
            {
                if (viewModel.AddAccountCommand.CanExecute(null))
                    viewModel.AddAccountCommand.Execute(null);
            }
            else
            {
                // CanExecute is checked with null, but Execute receives the tapped item.
                if (viewModel.ViewAccountDetailsCommand.CanExecute(null))
                    viewModel.ViewAccountDetailsCommand.Execute(accountItem);
            }
        }
    }
}
