using Xamarin.Forms;

namespace NorriNo.Pages
{
	/// <summary>
	/// The app's main page: the side menu as Flyout and the pages in a VCNavigationPage as Detail.
	/// It starts on LoginRequiredPage, which loads the accounts and moves on.
	/// </summary>
	public class RootPage : FlyoutPage
	{
		public RootPage()
		{
			Flyout = new NavigationMenu();
			Detail = new VCNavigationPage(new LoginRequiredPage());
		}
	}
}
