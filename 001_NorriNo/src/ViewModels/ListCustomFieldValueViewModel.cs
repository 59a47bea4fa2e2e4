using System.Collections.Generic;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Controls;
using NorriNo.Pages;
using PelbeRa.Core.Models;
using Xamarin.Forms;
using static NorriNo.Controls.ItemSearchPage;

namespace NorriNo.ViewModels
{
  public class ListCustomFieldValueViewModel : BaseCustomFieldValueViewModel
  {
    const string NoItemSelectedText = "None";

    #region Properties
    private ListCustomFieldItem _selectedItem;
    /// <summary>
    /// Setting the item also sets the text shown in the selector.
    /// </summary>
    public ListCustomFieldItem SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        SetProperty(ref _selectedItem, value);
        SelectedItemName = _selectedItem != null ? _selectedItem.GetDisplayValue(_customFieldDisplayFormat) : NoItemSelectedText;
      }
    }

    private string _selectedItemName = NoItemSelectedText;
    public string SelectedItemName
    {
      get { return _selectedItemName; }
      set { SetProperty(ref _selectedItemName, value); }
    }

    public ICommand SelectItemCommand { get; private set; }
    #endregion

    private readonly string _customFieldDisplayFormat;

    public ListCustomFieldValueViewModel(ListCustomField customField, string customFieldDisplayFormat) : base(customField)
    {
      _customFieldDisplayFormat = customFieldDisplayFormat;

      // Opens the field's items in a search page; "None" clears the selection.
      SelectItemCommand = new Command(async () =>
      {
        if (SetBusy() == false)
          return;

        var items = new List<SearchableItem>();
        items.Add(new SearchableItem(NoItemSelectedText, null));
        foreach (var item in customField.ListItems)
        {
          items.Add(new SearchableItem(item.GetDisplayValue(_customFieldDisplayFormat), item.Description, item));
        }

        var itemSearchPage = new ItemSearchPage(items,
          async (item) =>
          {
            SelectedItem = item.Value as ListCustomFieldItem;
            await Navigation.PopModalAsync();
          },
          "List")
        {
          Title = Name
        };

        await Navigation.PushModalAsync(new VCNavigationPage(itemSearchPage));

        ClearBusy();
      }, () => IsEnabled);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
      base.OnPropertyChanged(propertyName);
      // A read-only field opens no chooser; the base constructor sets IsEnabled before the command exists.
      if (propertyName == nameof(IsEnabled))
        (SelectItemCommand as Command)?.ChangeCanExecute();
    }
  }
}
