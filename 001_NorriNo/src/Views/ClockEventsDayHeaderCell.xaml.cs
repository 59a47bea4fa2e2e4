/*
 * List cell whose content comes only from its paired XAML.
 */
using Xamarin.Forms;

namespace NorriNo.Views
{
    public partial class ClockEventsDayHeaderCell : ViewCell
    {
        public ClockEventsDayHeaderCell()
        {
            // Builds the XAML-declared views; skipping it leaves the cell empty.
            InitializeComponent();
        }
    }
}
