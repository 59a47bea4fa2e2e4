using System;

using NorriNo.Models;
using NorriNo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    /// <summary>
    /// App's about page.  This lists general app info and shows
    /// whether debug mode is enabled.
    /// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : VCContentPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
		public AboutPage()
		{
			InitializeComponent();
            // Supplies the Items and DebugModeEnabled values that the XAML binds to.
            BindingContext = new AboutViewModel();
		}

        /// <summary>
        /// Handles ListView item tap events.  Performs the
        /// action contained in the tapped item (display alert, etc.)
        /// </summary>
        /// <param name="sender">Item(s) sender.</param>
        /// <param name="args">Event args.</param>
        void OnItemTapped(Object sender, ItemTappedEventArgs args)
        {
            ((ListView)sender).SelectedItem = null;
            // Every item in the bound Items list must be an AboutListItem, or this cast throws.
            var tapped = (AboutViewModel.AboutListItem)args.Item;

            // Items with a null Action do nothing when tapped.
            tapped.Action?.Invoke();
        }
    }
}
