/*
 * Table or list cell whose content is defined in paired XAML.
 */
using NorriNo.Toolkit.ValueConverters;
using Xamarin.Forms;

namespace NorriNo.Views
{
    public partial class ClockEventCell : ViewCell
    {
        public ClockEventCell()
        {
            // Builds the XAML-defined content; named elements exist only after this.
            InitializeComponent();
        }
    }
}
