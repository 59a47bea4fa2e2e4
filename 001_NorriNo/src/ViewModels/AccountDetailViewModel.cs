using System;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Models;
using NorriNo.Toolkit;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class AccountDetailViewModel : BaseContentViewModel
    {
        private Account _account;
        private string _employeeName;
        private string _companyName;
        private string _companyURL;
        private string _employeeId;
        private bool _accountDisabled;

        private Action<bool> _accountChangedAction;

        public override bool IsLoading
        {
            get => base.IsLoading;
            // Each command's CanExecute is !IsLoading, so every change must re-query them;
            // otherwise buttons stay enabled or disabled out of step with the flag.
            set
            {
                base.IsLoading = value;
                ((Command) RemoveAccountCommand).ChangeCanExecute();
                ((Command) AuthenticateAccountCommand).ChangeCanExecute();
                ((Command) CloseCommand).ChangeCanExecute();
                ((Command)SwitchAccountCommand).ChangeCanExecute();
            }
        }

        public Account Account
        {
            get => _account;
            // All display properties derive from the account; a null account or a null OrgCon or
            // Employee throws here. Example: Domain "acme" gives CompanyURL
            // "acme.norrino.example".
            set
            {
                _account = value;
                EmployeeName = _account.OrgCon.Employee.GetFullName();
                CompanyName = _account.OrgCon.CompanyName;
                CompanyURL = $"{_account.OrgCon.Domain}.norrino.example";
                EmployeeId = _account.OrgCon.Employee.PhoneId;
                AccountDisabled = _account.Disabled;
            }
        }

        public string EmployeeName
        {
            get => _employeeName;
            set => SetProperty(ref _employeeName, value);
        }

        public string CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        public string CompanyURL
        {
            get => _companyURL;
            set => SetProperty(ref _companyURL, value);
        }

        public string EmployeeId
        {
            get => _employeeId;
            set => SetProperty(ref _employeeId, value);
        }

        public bool AccountDisabled
        {
            get => _accountDisabled;
            set => SetProperty(ref _accountDisabled, value);
        }

        public ICommand RemoveAccountCommand { get; private set; }
        public ICommand AuthenticateAccountCommand { get; private set; }
        public ICommand SwitchAccountCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        public AccountDetailViewModel(Account account, Action<bool> accountChangedAction)
        {
            Account = account;
            _accountChangedAction = accountChangedAction;

            RemoveAccountCommand = new Command(async () =>
            {
                IsLoading = true;
                // IsLoading is already true while the dialog is open, so no other command can run
                // until it returns; a "No" answer still resets the flag.
                if (await Application.Current.MainPage.DisplayAlert("Confirm", "Are you sure you want to remove this account?", "Yes", "No"))
                {
                    try
                    {
                        AccountManager.Instance.RemoveAccount(_account);
                        AccountManager.Instance.Save();
                        // false is passed after removal, the same value as Close, so the callback
                        // only learns that the screen should go away, not that the account
                        // changed.
                        _accountChangedAction?.Invoke(false);
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }
                }
                IsLoading = false;
            }, () =>
            {
                return !IsLoading;
            });
            
            AuthenticateAccountCommand = new Command(async () =>
            {
                IsLoading = true;
                
                // The count is taken before login so the callback can tell whether logging in
                // added a new account instead of updating this one.
                var accountCount = AccountManager.Instance.GetAccountsList().Count;

                await Navigation.DisplayLoginPage(_account.Username, _account.Password, async () =>
                {
                    // A higher count means the login created a separate entry; the old entry is
                    // removed and this modal closed. Otherwise the account is reloaded by
                    // EmployeeGuid to refresh the shown details.
                    if(accountCount < AccountManager.Instance.GetAccountsList().Count)
                    {
                        AccountManager.Instance.RemoveAccount(Account);
                        AccountManager.Instance.Save();
                        await Navigation.PopModalAsync(true);
                    }
                    else
                    {
                        Account = AccountManager.Instance.GetAccount(Account.EmployeeGuid);
                    }
                    
                });

                // This runs once DisplayLoginPage completes, which may be before the callback
                // fires.
                IsLoading = false;

            }, ()=> { return !IsLoading; });
            
            SwitchAccountCommand = new Command( () =>
            {
                IsLoading = true;
                AccountManager.Instance.SetCurrentAccount(Account.EmployeeGuid);
                IsLoading = false;
                
                // Invoked after IsLoading is reset, so the commands are enabled again before the
                // callback runs.
                _accountChangedAction?.Invoke(true);
                
            }, () => { return !IsLoading; });
            
            CloseCommand = new Command( () =>
            {
                IsLoading = true;
                _accountChangedAction?.Invoke(false);
                IsLoading = false;
            },() => { return !IsLoading; });
            
        }
    }
}
