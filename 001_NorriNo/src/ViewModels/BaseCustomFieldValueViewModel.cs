/*
 * Wraps one custom field definition for binding. The constructor copies the field's Name and
 * starts the row enabled and visible.
 */
using PelbeRa.Core.Models;

namespace NorriNo.ViewModels
{
    public abstract class BaseCustomFieldValueViewModel : BaseViewModel
    {
        /// <summary>
        /// customField must be non-null because its Name is read at once. Name is copied, so later
        /// changes to CustomField.Name do not update the row.
        /// </summary>
        public BaseCustomFieldValueViewModel(BaseCustomField customField)
        {
            CustomField = customField;
            Name = CustomField.Name;
            IsEnabled = true;
            IsVisible = true;
        }

        private string _name;
        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }

        private bool _isEnabled;
        public bool IsEnabled { get { return _isEnabled; } set { SetProperty(ref _isEnabled, value); } }

        private bool _isVisible;
        public bool IsVisible { get { return _isVisible; } set { SetProperty(ref _isVisible, value); } }

        public BaseCustomField CustomField { get; set; }
    }
}
