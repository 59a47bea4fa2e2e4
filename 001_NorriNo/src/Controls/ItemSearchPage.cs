/*
 * Shows a list of SearchableItem rows, filters it as the user types, and passes the tapped row to
 * a callback supplied by the caller. The full list is kept in _listItems, and a separate
 * observable collection is bound to the ListView. Each search scans the full list on a background
 * task and then rebinds a new collection on the main thread. Toolbar buttons built from the type
 * argument and the current account's employee let the user close the top modal page. They can also
 * open a form to add a job or service item, and the new entity goes back through the same
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Helpers;
using NorriNo.Pages;
using NorriNo.Toolkit;
using PelbeRa.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemSearchPage : ContentPage
	{
		/// <summary>
		/// Source for the search in progress. It is replaced on each non-empty search after the
		/// previous one is cancelled.
		/// </summary>
		CancellationTokenSource searchCancellationTokenSource;
		/// <summary>
		/// Receives a tapped row, or a row wrapping a job or service item created from the add
		/// form.
		/// </summary>
		private Action<SearchableItem> _itemSelectedAction;
		/// <summary>
		/// Unfiltered rows. Every search scans this list, and it is bound directly when the search
		/// text is empty.
		/// </summary>
		private List<SearchableItem> _listItems;
		private ObservableCollection<SearchableItem> _filteredListItems;


		/// <summary>
		/// type "Job" or "Service" decides whether an add button is offered. The list starts
		/// unfiltered.
		/// </summary>
		public ItemSearchPage(List<SearchableItem> listItems, Action<SearchableItem> itemSelected, string type)
		{
			InitializeComponent();

			SetToolbarIcon(type);

			_itemSelectedAction = itemSelected;
			_listItems = listItems;
			_filteredListItems = new ObservableCollection<SearchableItem>(listItems);
			ItemList.ItemsSource = _filteredListItems;

			// A selected separator row has its selection cleared at once. The null selection that
			// follows fails the type check, so the handler does nothing more.
			ItemList.ItemSelected += (sender, e) =>
			{
				if (e.SelectedItem is SearchableItem)
				{
					var listItem = (SearchableItem)e.SelectedItem;
					if (listItem.Template == "separator")
						((ListView)sender).SelectedItem = null;
				}
			};
		}        

		/// <summary>
		/// Marshals to the main thread, so it may be called from any thread. The new rows are shown
		/// unfiltered, whatever text is in the search box.
		/// </summary>
		public void RefreshList(List<SearchableItem> listItems)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				_listItems = listItems;
				_filteredListItems.Clear();
				_filteredListItems = new ObservableCollection<SearchableItem>(listItems);
				ItemList.ItemsSource = _filteredListItems;
			});
		}

		/// <summary>
		/// Lowercasing the text here, and each item's text in the scan, makes matching
		/// case-insensitive.
		/// </summary>
		void OnSearchTextChanged(object sender, TextChangedEventArgs args)
		{
			_filteredListItems.Clear();
			startSearch(args.NewTextValue.ToLower());
		}

		/// <summary>
		/// For example, text "pump" matches a row named "Water Pump", because "water pump" contains
		/// "pump". A row whose Description contains the text also matches.
		/// </summary>
		void startSearch(string searchText)
		{
			// Empty text shows the full list directly, without a background task, and cancels a
			// search still running. Rows with IgnoreForSearch set appear here, though a filtered
			// result never includes them.
			if (searchText == "")
			{
				searchCancellationTokenSource?.Cancel();
				ItemList.ItemsSource = _listItems;
				return;
			}
			if (searchCancellationTokenSource != null)
			{
				searchCancellationTokenSource.Cancel();
			}

			// Cancelling the previous source stops the earlier scan at its next item check, and a
			// cancelled scan posts no results, so only the newest search fills the list.
			searchCancellationTokenSource = new CancellationTokenSource();
			var token = searchCancellationTokenSource.Token;

			Task.Run(() =>
			{
				try
				{
					var foundItems = new List<SearchableItem>();
					foreach (var item in _listItems)
					{
						if (token.IsCancellationRequested)
							break;
						if (item.IgnoreForSearch)
							continue;

						// A null or empty Description is skipped. A null Name throws, and the
						// catch below handles it, so that search posts nothing.
						if (item.Name.ToLower().Contains(searchText) ||
							(!String.IsNullOrEmpty(item.Description) && item.Description.ToLower().Contains(searchText)))
						{
							foundItems.Add(item);
						}
					}
					// The scan runs off the UI thread, so the bound collection is only replaced on
					// the main thread, where the searches are cancelled too.
					Device.BeginInvokeOnMainThread(() =>
					{
						// Drops the results of a scan that was superseded after it finished but
						// before this callback ran.
						if (token.IsCancellationRequested)
							return;
						_filteredListItems.Clear();
						_filteredListItems = new ObservableCollection<SearchableItem>(foundItems);
						ItemList.ItemsSource = _filteredListItems;
					});
				}
				catch (Exception e)
				{
					// Failures are only logged, and the list keeps what it showed before.
					Logger.LogError("ItemSearchPage::startSearch failed.");
					Logger.LogException(e, "ItemSearchPage.xaml.cs", nameof(startSearch));
				}
			});
		}

		/// <summary>
		/// Separators are never reported. The page is not closed here, so closing is left to the
		/// callback or the close button.
		/// </summary>
		void OnListItemTapped(object sender, ItemTappedEventArgs args)
		{
			var item = (SearchableItem)args.Item;
			if (item.Template == "separator")
			{
				return;
			}
			_itemSelectedAction.Invoke(item);
		}

		/// <summary>
		/// With no modal page on the stack, there is nothing to pop.
		/// </summary>
		void OnCloseButtonClicked(object sender, EventArgs args)
		{
			if (Navigation.ModalStack.Count == 0)
				return;
			Navigation.PopModalAsync();
		}

		/// <summary>
		/// Both add buttons use this handler, and it branches on the page Title rather than on the
		/// type argument. "View" titles open a form with no callback. "Select" titles wrap the
		/// created entity as a row, report it, then pop the top modal page. Any other title does
		/// nothing.
		/// </summary>
		void OnAddjobClicked(object sender, EventArgs args)
		{
			if (Navigation.ModalStack.Count == 0)
				return;

			if (Title == "View Job")
			{
				Navigation.PushModalAsync(new VCNavigationPage(new AddJobFormPage(null)));
			}
			else if (Title == "Select Job")
			{
				AddJobFormPage page = new AddJobFormPage(async (Job newJob) => {
					SearchableItem insertedJob = new SearchableItem(newJob.Name, newJob.Description, newJob);
					_itemSelectedAction.Invoke(insertedJob);
					await Navigation.PopModalAsync();
				});
				Navigation.PushModalAsync(new VCNavigationPage(page));
			}
			else if (Title == "View Service Item")
			{
				Navigation.PushModalAsync(new VCNavigationPage(new AddServiceItemFormPage(null)));
			}
			else if (Title == "Select Service Item")
			{
				AddServiceItemFormPage page = new AddServiceItemFormPage(async (ServiceItem newServiceItem) => {
					SearchableItem insertedServiceItem = new SearchableItem(newServiceItem.Name, newServiceItem.Description, newServiceItem);
					_itemSelectedAction.Invoke(insertedServiceItem);
					await Navigation.PopModalAsync();
				});
				Navigation.PushModalAsync(new VCNavigationPage(page));
			}
		}

		/// <summary>
		/// Reads AccountManager.Instance.CurrentAccount, so an account must be current. The close
		/// button is added in every case.
		/// </summary>
		void SetToolbarIcon(string type)
		{
			if (type == "Job")
			{
				if (AccountManager.Instance.CurrentAccount.OrgCon.Employee.CanEditJobs)
				{
					ToolbarItem addButton = new ToolbarItem
					{
						Text = "add",
						IconImageSource = "ic_add_white.png",
						Order = ToolbarItemOrder.Primary,
						Priority = 0
					};

					addButton.Clicked += OnAddjobClicked;
					ToolbarItems.Add(addButton);
				}
			}
			else if (type == "Service")
			{
				if (AccountManager.Instance.CurrentAccount.OrgCon.Employee.EmployeeType == PelbeRa.EmployeeType.MerchantEmployee)
				{
					ToolbarItem addButton = new ToolbarItem
					{
						Text = "add",
						IconImageSource = "ic_add_white.png",
						Order = ToolbarItemOrder.Primary,
						Priority = 0
					};

					addButton.Clicked += OnAddjobClicked;
					ToolbarItems.Add(addButton);
				}
			}

			ToolbarItem closeButton = new ToolbarItem
			{
				Text = "close",
				IconImageSource = "ic_close_white.png",
				Order = ToolbarItemOrder.Primary,
				Priority = 0
			};

			closeButton.Clicked += OnCloseButtonClicked;
			ToolbarItems.Add(closeButton);

		}



		/// <summary>
		/// Template "separator" marks a row that cannot be selected or reported. A row with an
		/// empty Name gets a distinct Color.
		/// </summary>
		public class SearchableItem
		{
			/// <summary>
			/// Set while a description page is being pushed, so repeated taps do not push a second
			/// copy.
			/// </summary>
			private bool itemBusy = false;

			public string Name { set; get; }
			public string Description { set; get; }
			public object Value { get; set; }
			public string Template { set; get; }
			public string Color { set; get; }
			public bool ShowDescription { set; get; }
			public bool IgnoreForSearch { set; get; }

			public ICommand ShowDescriptionCommand { get; private set; }
			/// <summary>
			/// Unfiltered text for the description page. Description holds the FilterDescription
			/// result that is shown and searched.
			/// </summary>
			private string rawDescription { get; set; }

			protected bool SetItemBusy()
			{
				if (itemBusy == true)
				{
					return false;
				}
				itemBusy = true;
				return true;
			}
			protected void ClearItemBusy()
			{
				itemBusy = false;
			}

			public SearchableItem(string name, string description, object value)
			{
				this.Name = name;
				rawDescription = description;
				this.Description = AppHelper.FilterDescription(description);
				this.Value = value;
				this.Template = "default";
				this.IgnoreForSearch = false;
				if (Name == "")
				{
					Color = "#FF8000";
				}
				else
				{
					Color = "Transparent";
				}
				// A tap while busy builds the page but returns before pushing it. The flag is
				// cleared once the push completes.
				ShowDescriptionCommand = new Command(async () => 
				{
					var page = new ItemDescriptionPage(this.Name, rawDescription);
					if (SetItemBusy() == false)
					{
						// Item busy, ignore
						return;
					}
					await Application.Current.MainPage?.Navigation.PushModalAsync(new VCNavigationPage(page));
					ClearItemBusy();
				});
			}

			/// <summary>
			/// Builds a row with no description.
			/// </summary>
			public SearchableItem(string name, object value) : this(name, null, value)
			{
			}
		}

		public interface IItemSelectedHandler
		{
			void OnItemSelected(SearchableItem item);
		}

	}
}
