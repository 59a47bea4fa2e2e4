/*
 * Code-behind for a XAML-compiled StackLayout whose constructor only loads the layout defined in
 * its markup.
 */
namespace NorriNo.Controls
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NumberCustomFieldEntry : StackLayout
    {
        public NumberCustomFieldEntry()
        {
            InitializeComponent();   
        }
    }
}
