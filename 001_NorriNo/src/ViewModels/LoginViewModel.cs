/*
 * Drives the login screen: two bound fields hold the credentials, and four commands sign in, open
 * a sign-up link, open a password reset page and dismiss the modal. Signing in validates the
 * fields and authenticates. One returned account is added directly; several push a modal search
 * list, and the picked account goes through the same adding path. Adding stores the account as
 * current in the shared account manager, pops the login modal and runs the completion action given
 * to the constructor. All four commands can run only while IsLoading is false, and the IsLoading
 * override re-queries them each time it changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Controls;
using NorriNo.Models;
using NorriNo.Pages;
using NorriNo.Toolkit;
using PelbeRa.Core.Exceptions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public sealed class LoginViewModel : BaseContentViewModel
    {
        #region Private Variables

        private string _username;

        private string _password;

        #endregion Private Variables

        #region Public Properties

        public string Username { get { return _username; } set { SetProperty(ref _username, value); } }
        public string Password { get { return _password; } set { SetProperty(ref _password, value); } }
        /// <summary>
        /// The commands' CanExecute depends on IsLoading, so each set calls ChangeCanExecute on all
        /// four; without it the buttons would keep their old enabled state.
        /// </summary>
        public override bool IsLoading
        {
            get
            {
                return base.IsLoading;
            }
            set
            {
                base.IsLoading = value;
                ((Command)LoginCommand).ChangeCanExecute();
                ((Command)NewSignUpCommand).ChangeCanExecute();
                ((Command)ForgotPasswordCommand).ChangeCanExecute();
                ((Command)CancelLoginCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Runs after the account is saved and the login modal is popped; a null action is skipped.
        /// </summary>
        private Action LoginCompleteAction { get; set; }

        public ICommand LoginCommand { get; private set; }
        public ICommand ForgotPasswordCommand { get; private set; }
        public ICommand NewSignUpCommand { get; private set; }
        public ICommand CancelLoginCommand { get; private set; }

        #endregion Public Properties

        #region Constructor

        public LoginViewModel(string username = null, string password = null, Action loginCompleteAction = null)
        {
            Username = username;
            Password = password;
            LoginCompleteAction = loginCompleteAction;

            LoginCommand = new Command(async () =>
            {
                try
                {
                    // Throws for a null or empty username or password, before any loading text is
                    // shown; the catch below turns it into an "Error" notification.
                    ValidateCredentials();
                    ShowLoadingText("Please wait... Logging in...");

                    List<Models.Account> multipleAccounts = await NorriNoService.Instance.Authenticate(Username, Password);
                    HideLoadingText();

                    //should be good to go. lets check to see if the user has multiple accounts and they need to select the account first
                    if (multipleAccounts.Count > 1)
                    {
                        // Each account becomes an item labelled by company name and domain,
                        // carrying the account itself as its value so the callback can cast it
                        // back.
                        List<ItemSearchPage.SearchableItem> items = new List<ItemSearchPage.SearchableItem>();
                        foreach (Models.Account account in multipleAccounts)
                        {
                            items.Add(new ItemSearchPage.SearchableItem(account.OrgCon.CompanyName, account.OrgCon.Domain, account));
                        }

                        // Runs later, when the user picks an item, after this command has
                        // returned. The outer catch no longer applies then, so failures are sent
                        // as notifications here.
                        var itemSearchPage = new ItemSearchPage(items, async (item) =>
                        {
                            try
                            {
                                //prevent crashing when the modal stack is already empty
                                if (Application.Current.MainPage.Navigation.ModalStack.Count == 0)
                                {
                                    return;
                                }
                                await Application.Current.MainPage.Navigation.PopModalAsync();
                                Models.Account selectedAccount = (Models.Account)item.Value;
                                await AddAccount(selectedAccount);
                            }
                            catch (Exception ex)
                            {
                                NotificationCenter.Send("Error", ex);
                            }
                        }, "Account");
                        itemSearchPage.Title = "Select Account";

                        // If already busy, nothing is pushed and no account is added.
                        if (!SetBusy())
                        {
                            return;
                        }
                        await Application.Current.MainPage.Navigation.PushModalAsync(new VCNavigationPage(itemSearchPage));
                        ClearBusy();
                        return;
                    }

                    // Only reached with one account or none; an empty list makes this index throw,
                    // which the catch reports.
                    await AddAccount(multipleAccounts[0]);
                }
                catch (Exception ex)
                {
                    // Hides the text again because the failure may come after it was shown, for
                    // example from Authenticate.
                    HideLoadingText();
                    NotificationCenter.Send("Error", ex);
                }
            }, () => !IsLoading);

            NewSignUpCommand = new Command(async () =>
            {
                try
                {
                    await Xamarin.Essentials.Launcher.OpenAsync("https://www.timeclock.example/freetrial");
                }
                catch (Exception ex)
                {
                    Logger.LogError("Exception while attemping to Xamarin.Essentials.Launcher.OpenAsync");
                    Logger.LogException(ex);
                    // Reports the failed launch through the same "Error" channel, with a
                    // completion callback that does nothing.
                    NotificationCenter.Send("Error", new ExceptionNotification(new OpenUriException("Unable to find an appropriate application to load this link: https://www.timeclock.example/freetrial"))
                    {
                        OnCompleted = () =>
                        {
                            //nothing
                        }
                    });
                }
            }, () => !IsLoading);

            ForgotPasswordCommand = new Command(async () =>
            {
                // Busy brackets the navigation, so a second tap while the page is opening returns
                // early.
                if (!SetBusy())
                {
                    return;
                }
                await Navigation.NavigateToWebPage("Reset Password", "https://www.timeclock.example/forgotPassword/app");
                ClearBusy();
            }, () => !IsLoading);

            CancelLoginCommand = new Command(async () =>
            {
                await Navigation.PopModalAsync(true);
            }, () => !IsLoading);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Location permission is requested first for organisations with tracking enabled. The
        /// account is then added, made current by its employee guid and saved before the modal
        /// closes and the completion action runs.
        /// </summary>
        private async Task AddAccount(Models.Account account)
        {
            //check job tracking, asking for permission if needed
            if (account.OrgCon.IsLocationTrackingEnabled())
            {
                await DependencyService.Get<IPlatformInfo>().CheckLocationPermission();
            }

            AccountManager.Instance.AddAccount(account);
            AccountManager.Instance.SetCurrentAccount(account.EmployeeGuid);
            AccountManager.Instance.Save();

            await Navigation.PopModalAsync(false);
            LoginCompleteAction?.Invoke();
        }

        /// <summary>
        /// Whitespace-only values pass; only null or empty strings are rejected.
        /// </summary>
        private void ValidateCredentials()
        {
            if (string.IsNullOrEmpty(Username))
            {
                throw new Exception("Username is required");
            }
            if (string.IsNullOrEmpty(Password))
            {
                throw new Exception("Password is required");
            }
        }

        #endregion Methods
    }
}
