/*
 * StackLayout code-behind whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClockInOutForm : StackLayout
    {
        public ClockInOutForm()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
