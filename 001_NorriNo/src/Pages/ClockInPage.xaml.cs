/*
 * Shows the clock-in page from compiled XAML, bound to a ClockInViewModel built from optional job
 * and service item identifiers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelbeRa;
using NorriNo.Controls;
using NorriNo.ViewModels;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClockInPage : VCContentPage
    {
        public ClockInPage(
            Guid? jobGuid = null,
            Guid? serviceItemGuid = null
        )
        {
            InitializeComponent();
            // Either identifier may be null, and both are passed to the view model as given.
            BindingContext = new ClockInViewModel(jobGuid, serviceItemGuid);
        }
    }
}
