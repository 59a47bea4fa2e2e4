/*
 * Loads the page's compiled XAML layout, then gives the page its own new view model.
 */
using NorriNo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginRequiredPage : VCContentPage
    {
        public LoginRequiredPage()
        {
            InitializeComponent();

            // A new instance per page, so no view-model state is shared between pages.
            BindingContext = new LoginRequiredViewModel();
        }
    }
}
