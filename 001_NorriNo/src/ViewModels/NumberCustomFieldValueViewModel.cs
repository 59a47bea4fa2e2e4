/*
 * Holds the text value of a number custom field for binding, and SetProperty raises a change
 * notice when it changes.
 */
using PelbeRa.Core.Models;

namespace NorriNo.ViewModels
{
    public class NumberCustomFieldValueViewModel : BaseCustomFieldValueViewModel
    {
        string _value;
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public NumberCustomFieldValueViewModel(NumberCustomField customField) : base(customField)
        {
        }
    }
}
