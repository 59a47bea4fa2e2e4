/*
 * Shows an outdated-client page whose view model is built from the upgrade URL given to the
 * constructor.
 */
using NorriNo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObsoleteClientPage : VCContentPage
    {
        public ObsoleteClientPage(string upgradeURL)
        {
            InitializeComponent();
            BindingContext = new ObsoleteClientViewModel(upgradeURL);
        }
    }
}
