namespace NorriNo.Views {
    using System;
    
    
    public partial class GroupItemCell : global::Xamarin.Forms.ViewCell {
        
        public GroupItemCell() {
            this.InitializeComponent();
        }
        
        private void OnSwitchToggled(object sender, global::Xamarin.Forms.ToggledEventArgs e) {
            global::Xamarin.Forms.StackLayout viewCell = (global::Xamarin.Forms.StackLayout)this.View;
        }
        
        private void OnViewCellTapped(System.Object sender, System.EventArgs args) {
            // Flipping the switch raises its Toggled event and, through the IsSelected binding,
            // updates the bound item, so tapping anywhere on the row acts like tapping the switch.
            this.Switch.IsToggled = !this.Switch.IsToggled;
        }
    }
}
