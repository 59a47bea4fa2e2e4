/*
 * Subscribes a BaseContentViewModel binding context to notifications while the page is shown, and
 * unsubscribes it when the page disappears.
 */
using Xamarin.Forms;
using NorriNo.ViewModels;


namespace NorriNo.Pages
{
	public class VCContentPage : ContentPage
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Any other or null binding context skips subscription.
			var pageModel = BindingContext as BaseContentViewModel;
			if (pageModel != null)
				pageModel.SubscribeNotifications();
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			var pageModel = BindingContext as BaseContentViewModel;
			if (pageModel != null)
				pageModel.UnsubscribeNotifications();
		}
	}
}
