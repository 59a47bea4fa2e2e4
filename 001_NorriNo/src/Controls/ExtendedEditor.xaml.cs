/*
 * StackLayout-based control whose constructor only loads the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public partial class ExtendedEditor : StackLayout
    {
        public ExtendedEditor()
        {
            InitializeComponent();
        }
    }
}
