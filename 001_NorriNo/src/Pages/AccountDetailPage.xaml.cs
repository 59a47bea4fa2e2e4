using System;

using NorriNo.Models;
using NorriNo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    /// <summary>
    /// Account detail page.  This page includes info for
    /// the account (company name/URL, employee ID, etc.)
    /// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccountDetailPage : VCContentPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AccountDetailPage(Account account, Action<Boolean> accountChangedAction)
        {
            InitializeComponent();
            // The view model supplies the page title, the labels and every toolbar and button
            // command; accountChangedAction is passed straight to it.
            BindingContext = new AccountDetailViewModel(account, accountChangedAction);
        }
    }
}
