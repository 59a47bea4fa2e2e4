/*
 * Shows the clock-out screen with its own ClockOutViewModel, starting the view model's timer
 * whenever the page appears and stopping it when the page disappears.
 */
using NorriNo.ViewModels;
using Xamarin.Forms;

namespace NorriNo.Pages
{
    public partial class ClockOutPage : VCContentPage
    {
        public ClockOutPage()
        {
            InitializeComponent();

            BindingContext = new ClockOutViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as ClockOutViewModel)?.StartTimer();
        }

        /// <summary>
        /// Stopping here pairs with the start in OnAppearing, so the timer runs only while the page
        /// is visible.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ((ClockOutViewModel)BindingContext)?.StopTimer();
        }
    }
}
