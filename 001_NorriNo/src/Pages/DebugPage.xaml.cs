/*
 * Builds a debug page that binds a new DebugViewModel and fills two pickers: one with the
 * service's available environments, one with the view model's customer names. The current
 * environment is preselected. Picker changes go to the view model, the environment through
 * SaveEnvironmentCommand and the customer as the guid looked up for the chosen name.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    public partial class DebugPage : VCContentPage
    {
        public DebugPage()
        {
            InitializeComponent();

            ViewModels.DebugViewModel viewModel = new ViewModels.DebugViewModel();
            // Both change handlers cast BindingContext back to DebugViewModel, so it must stay
            // this type.
            BindingContext = viewModel;

            foreach (string environment in Business.NorriNoService.AvailableEnvironments)
            {
                this.EnvironmentPicker.Items.Add(environment);
            }

            // Picker shows the dictionary keys; the view model receives the chosen key's guid.
            foreach (string customer in viewModel.CustomerGuids.Keys)
            {
                this.LocationLookupCustomerPicker.Items.Add(customer);
            }

            // Select the current environment
            this.EnvironmentPicker.SelectedIndex = this.EnvironmentPicker.Items.IndexOf(Business.NorriNoService.Instance.SelectedEnvironment);
        }

        private void OnEnvironmentChanged(object sender, System.EventArgs e)
        {
            // The picker holds plain strings, so the selected index is read back as the
            // environment name the constructor added.
            string environment = this.EnvironmentPicker.Items[this.EnvironmentPicker.SelectedIndex];
            ((ViewModels.DebugViewModel)this.BindingContext).SaveEnvironmentCommand.Execute(environment);
        }

        private void LocationLookupCustomerChanged(object sender, System.EventArgs e)
        {
            // The name is looked up in the same CustomerGuids dictionary whose keys filled this
            // picker.
            string customer = this.LocationLookupCustomerPicker.Items[this.LocationLookupCustomerPicker.SelectedIndex];
            ((ViewModels.DebugViewModel)this.BindingContext).LocationLookupCustomer = ((ViewModels.DebugViewModel)this.BindingContext).CustomerGuids[customer];
        }
    }
}
