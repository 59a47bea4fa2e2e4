/*
 * Binds a new InfoViewModel to the page and, on a list tap, clears the selection and runs that
 * item's action if it has one.
 */
using System;
using Xamarin.Forms;
using NorriNo.ViewModels;

namespace NorriNo.Pages
{
	public partial class InfoPage : VCContentPage
	{
		public InfoPage()
		{
			InitializeComponent();

			BindingContext = new InfoViewModel();
		}

		private void OnItemTapped(object sender, ItemTappedEventArgs args)
		{
			var listView = (ListView)sender;

			// Clearing the selection first stops the tapped row from staying highlighted.
			listView.SelectedItem = null;

			((InfoViewModel.InfoItemList)args.Item).Action?.Invoke();
		}
	}
}
