/*
 * Builds the page's view model from a completion callback, the done button, the scroll view and
 * the ask mode, then forwards checkbox changes to it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorriNo.Controls;
using NorriNo.ViewModels;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarnLocationPermissionPage : VCContentPage
    {
        public WarnLocationPermissionPage(Action<bool> completed, bool askMode)
        {
            InitializeComponent();
            // InitializeComponent must run first so that DoneButton and MainScrollView are set
            // before they are passed to the view model.
            BindingContext = new WarnLocationPermissionViewModel(completed, DoneButton, MainScrollView, askMode);
        }

        private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The type check skips the call when the binding context is null or of another type.
            if (BindingContext is WarnLocationPermissionViewModel model)
            {
                model.CheckboxChanged(e.Value);
            }
        }
    }
}
