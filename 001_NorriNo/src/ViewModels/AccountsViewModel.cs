/*
 * Builds a bindable list of the accounts known to AccountManager, followed by one trailing "Add
 * Account" entry, and exposes two commands that open either an account's detail page or the login
 * page. Each command takes the busy flag through SetBusy before navigating and releases it with
 * ClearBusy afterward. The navigation callbacks call Initialize again, so the list reflects any
 * change made on those pages.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Models;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class AccountsViewModel : BaseViewModel
    {
		public ObservableCollection<AccountListItem> Accounts { get; } = new ObservableCollection<AccountListItem>();

		public ICommand ViewAccountDetailsCommand { get; private set; }
        public ICommand AddAccountCommand { get; private set; }

        public AccountsViewModel()
        {
			ViewAccountDetailsCommand = new Command(async args =>
			{
				if (args is AccountListItem accountItem)
				{
					// A false result means the busy flag is already held, so the tap is dropped
					// instead of stacking a second navigation.
					if (!SetBusy())
					{
						return;
					}

					await Navigation.NavigateToAccountDetailPage(accountItem.Account, async (done) =>
					{
						this.Initialize();
						// A true result sends the user to the clock page before the modal is
						// popped.
						if (done)
						{
							Navigation.NavigateToClockPage();
						}
						await Navigation.PopModalAsync();
					});
					ClearBusy();

				}
			});

			AddAccountCommand = new Command(async () =>
			{
				if (!SetBusy())
				{
					return;
				}

				await Navigation.DisplayLoginPage(null, null, () =>
				{
					this.Initialize();
				});

				ClearBusy();
			});

			this.Initialize();
        }

		public class AccountListItem
		{
			public string EmployeeName { get; set; }
			public string CompanyName { get; set; }
			public bool AccountDisabled { get; set; }

			public Account Account { get; set; }
		}

		private void Initialize()
		{
			// The list is cleared first, so repeated calls rebuild it instead of appending
			// duplicates.
			Accounts.Clear();
			foreach (var acct in AccountManager.Instance.GetAccountsList())
			{
				var item = new AccountListItem
				{
					EmployeeName = acct.OrgCon.Employee.GetFullName(),
					CompanyName = acct.OrgCon.CompanyName,
					AccountDisabled = acct.Disabled,
					Account = acct
				};

				Accounts.Add(item);
			}

			// The placeholder goes last and leaves Account and CompanyName null.
			Accounts.Add(new AccountListItem { EmployeeName = "Add Account" });
		}
    }
}
