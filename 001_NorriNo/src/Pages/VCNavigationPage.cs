/*
 * Navigation page that keeps its root page, reports whether the root's view model is loading, and
 * colours the bar on iOS.
 */
using Xamarin.Forms;
using NorriNo.ViewModels;


namespace NorriNo.Pages
{
	public class VCNavigationPage : NavigationPage
	{
		public Page Root;

		public bool IsPageBusy
		{
			get 
			{ 
				var contentVm = Root.BindingContext as BaseContentViewModel;
				if (contentVm != null)
					return contentVm.IsLoading;
				// Falls back to BaseClockInOutViewModel; any other or null context reports false.
				var clockVm = Root.BindingContext as BaseClockInOutViewModel;

				return ((clockVm != null) && (clockVm.IsLoading));
			}
		}
		public VCNavigationPage(Page root) : base (root)
		{
			Root = root;

			if (Device.RuntimePlatform == "iOS")
			{
				BarTextColor = Color.White;
				BarBackgroundColor = Color.FromHex("#E27D00");
			}
		}
	}
}
