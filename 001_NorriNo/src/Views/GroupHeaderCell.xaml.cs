using System;
using Xamarin.Forms;

namespace NorriNo.Views
{
    public partial class GroupHeaderCell : ViewCell
    {
        public GroupHeaderCell()
        {
            InitializeComponent();
        }

        void OnViewCellTapped(object sender, EventArgs args)
        {
            // Flipping the switch updates IsSelected through its binding, so tapping the row
            // selects the group.
            Switch.IsToggled = !Switch.IsToggled;
        }
    }
}
