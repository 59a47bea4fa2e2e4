/*
 * Holds the state of a clock in/out form: an enabled flag, visibility flags, a report editor and a
 * list of custom field view models. The enabled flag flows down to the report editor and to every
 * custom field view model. Saved custom field values come in as JSON through SetCustomFieldData
 * and are written into view models matched by name. GetCustomFieldPairs turns the view models back
 * into field/value pairs. Values can only land in view models that were added with AddViewModel
 * beforehand, since nothing here creates view models from incoming data.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using NorriNo.Business;
using PelbeRa.Core.Models;
using PelbeRa.Helpers.Converters;

namespace NorriNo.ViewModels
{
    public class ClockInOutFormViewModel : BaseViewModel
    {
        private bool _isEnabled = true;
        /// <summary>
        /// The setter reaches only the view models in the list at that moment; ones added later
        /// pick up the flag in AddViewModel.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                SetProperty(ref _isEnabled, value);
                ClockReportViewModel.IsEnabled = _isEnabled;
                foreach(var viewModel in CustomFieldValueViewModels)
                {
                    viewModel.IsEnabled = _isEnabled;
                }
            }
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        private bool _customFieldsVisible = true;
        public bool CustomFieldsVisible
        {
            get
            {
                return _customFieldsVisible;
            }
            set
            {
                SetProperty(ref _customFieldsVisible, value);
            }
        }

        // ///////////////////////////////////////////////////////////////////////
        // ALL About Clock Report ////////////////////////////////////////////////
        // /////////////////////////////////////////////////////////////////////
        public ExtendedEditorViewModel ClockReportViewModel { get; } = new ExtendedEditorViewModel();

        // ///////////////////////////////////////////////////////////////////////
        // ALL About Custom Fields /////////////////////////////////////////////
        // /////////////////////////////////////////////////////////////////////

        public ObservableCollection<BaseCustomFieldValueViewModel> CustomFieldValueViewModels { get; } = new ObservableCollection<BaseCustomFieldValueViewModel>();

        public ClockInOutFormViewModel()
        {
        }

        public void AddViewModel(BaseCustomFieldValueViewModel viewModel)
        {
            // Copies the current flag so a field added while the form is disabled also starts
            // disabled.
            viewModel.IsEnabled = IsEnabled;
            CustomFieldValueViewModels.Add(viewModel);
        }

        public void RemoveAllViewModels()
        {
            CustomFieldValueViewModels.Clear();
        }

        /// <summary>
        /// Null or empty data leaves every field as it is; otherwise the JSON is read as a list of
        /// values through CustomFieldValueListConverter and applied by name.
        /// </summary>
        public void SetCustomFieldData(Models.Account account, string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                var customFieldValues = JsonConvert.DeserializeObject<System.Collections.Generic.List<BaseCustomFieldValue>>(data, new CustomFieldValueListConverter());
                SetCustomFieldValues(customFieldValues);
            }
        }

        public void SetCustomFieldValues(System.Collections.Generic.List<BaseCustomFieldValue> values)
        {
            // Each value goes only to the first view model whose field name equals the value's
            // name, compared case-sensitively. A value with no matching view model is dropped.
            foreach(var value in values)
            {
                foreach(var vm in CustomFieldValueViewModels)
                {
                    if(vm.CustomField.Name.Equals(value.Name))
                    {
                        // The value's Type picks the view model subclass to write to. Number
                        // values are carried as text through ValueString. A type outside these
                        // three sets nothing, yet still ends the search for that value.
                        if(value.Type == CustomFieldType.Text)
                        {
                            (vm as TextCustomFieldValueViewModel).Value = (value as TextCustomFieldValue).Value;
                        }
                        else if(value.Type == CustomFieldType.Number)
                        {
                            (vm as NumberCustomFieldValueViewModel).Value = (value as NumberCustomFieldValue).ValueString;
                        }
                        else if(value.Type == CustomFieldType.List)
                        {
                            (vm as ListCustomFieldValueViewModel).SelectedItem = (value as ListCustomFieldValue).Value;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one pair for each view model whose exact runtime type is one of the three checked
        /// below. Because GetType() is compared with ==, subclasses of those types are skipped.
        /// Each pair always carries its CustomField.
        /// </summary>
        public CustomFieldPairList GetCustomFieldPairs()
        {
            var customFieldPairs = new CustomFieldPairList();

            foreach(var v in CustomFieldValueViewModels)
            {
                if(v.GetType() == typeof(TextCustomFieldValueViewModel))
                {
                    var vm = v as TextCustomFieldValueViewModel;
                    var pair = new CustomFieldPair
                    {
                        CustomField = vm.CustomField,
                    };
                    // Empty input leaves CustomFieldValue unset, so the field is still reported,
                    // only with no value.
                    if(!string.IsNullOrEmpty(vm.Value))
                    {
                        pair.CustomFieldValue = new TextCustomFieldValue
                        {
                            Name = vm.Name,
                            Value = vm.Value,
                        };
                    }
                    customFieldPairs.Add(pair);
                }
                else if(v.GetType() == typeof(NumberCustomFieldValueViewModel))
                {
                    var vm = v as NumberCustomFieldValueViewModel;
                    var pair = new CustomFieldPair
                    {
                        CustomField = vm.CustomField,
                    };
                    if(!string.IsNullOrEmpty(vm.Value))
                    {
                        pair.CustomFieldValue = new NumberCustomFieldValue
                        {
                            Name = vm.Name,
                            ValueString = vm.Value,
                        };
                    }
                    customFieldPairs.Add(pair);
                }
                else if(v.GetType() == typeof(ListCustomFieldValueViewModel))
                {
                    var vm = v as ListCustomFieldValueViewModel;
                    var pair = new CustomFieldPair
                    {
                        CustomField = vm.CustomField,
                    };
                    // A list field counts as answered only when an item is selected.
                    if(vm.SelectedItem != null)
                    {
                        pair.CustomFieldValue = new ListCustomFieldValue
                        {
                            Name = vm.Name,
                            Value = vm.SelectedItem,
                        };
                    }
                    customFieldPairs.Add(pair);
                }
            }

            return customFieldPairs;
        }
    }
}
