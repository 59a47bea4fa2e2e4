/*
 * A form page for creating a ServiceItem, whose view model receives the page and the caller's
 * callback, with a toolbar close button that dismisses the page when it is shown modally.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorriNo.ViewModels;
using PelbeRa.Core.Models;

namespace NorriNo.Pages
{
    public partial class AddServiceItemFormPage : VCContentPage
    {
        private AddServiceItemFormViewModel addServiceItemFormViewModel;
		public AddServiceItemFormPage(Action<ServiceItem> serviceItemCreatedAction)
		{
			InitializeComponent();
            // The view model gets this page and the callback, so it is the view model that hands a
            // created item back to the caller.
            addServiceItemFormViewModel = new AddServiceItemFormViewModel(this, serviceItemCreatedAction);
            BindingContext = addServiceItemFormViewModel;
			SetToolbarIcon();
		}

		private void OnCloseButtonClicked(object sender, EventArgs args)
		{
			// Returns early when the modal stack is empty, so the button does nothing if the page
			// was not pushed modally.
			if (Navigation.ModalStack.Count == 0) { return; }

			Navigation.PopModalAsync();
		}

		private void SetToolbarIcon()
		{
			var closeButton = new ToolbarItem
			{
				Text = "close",
				IconImageSource = "ic_close_white.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
			};

			closeButton.Clicked += OnCloseButtonClicked;

			ToolbarItems.Add(closeButton);
		}
	}
}
