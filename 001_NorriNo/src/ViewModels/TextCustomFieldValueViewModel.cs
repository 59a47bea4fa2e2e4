/*
 * Holds the editable string value of a text custom field, with change notification; the field
 * itself goes to the base view model.
 */
using PelbeRa.Core.Models;

namespace NorriNo.ViewModels
{
  public class TextCustomFieldValueViewModel : BaseCustomFieldValueViewModel
  {
    #region Properties
    private string _value;
    public string Value
    {
      get { return _value; }
      set { SetProperty(ref _value, value); }
    }
    #endregion

    public TextCustomFieldValueViewModel(TextCustomField customField) : base(customField)
    {
    }
  }
}
