 /*
  * Login page whose XAML-compiled view binds to a LoginViewModel, passing along optional prefilled
  * credentials and a completion callback.
  */
 using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : VCContentPage
    {
        public LoginPage(string username = null, string password = null, System.Action loginCompleteAction = null)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML-created controls exist when their
            // bindings resolve against this view model.
            BindingContext = new ViewModels.LoginViewModel(username, password, loginCompleteAction);
        }
    }
}
