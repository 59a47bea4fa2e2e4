/*
 * Renders a bound collection of custom field view models as a vertical stack of entry controls,
 * one for each supported view model. Setting the bindable property moves the collection-changed
 * subscription from the old collection to the new one and triggers a rebuild. Each later change to
 * the collection triggers the same rebuild. Every rebuild discards all children and recreates them
 * on the main thread from the collection's contents at that moment.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using NorriNo.ViewModels;
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class CustomFieldListView : StackLayout
    {
        public ObservableCollection<BaseCustomFieldValueViewModel> CustomFieldValueViewModels
        {
            get { return (ObservableCollection<BaseCustomFieldValueViewModel>)GetValue(CustomFieldValueViewModelsProperty); }
            set { SetValue(CustomFieldValueViewModelsProperty, value); }
        }

        /// <summary>
        /// The default value is null and binding is one-way, so the collection flows only from the
        /// view model into the control.
        /// </summary>
        public static readonly BindableProperty CustomFieldValueViewModelsProperty =
            BindableProperty.Create("CustomFieldValueViewModels", typeof(ObservableCollection<BaseCustomFieldValueViewModel>),
                typeof(CustomFieldListView), null, BindingMode.OneWay, null,
                (bindable, oldValue, newValue) =>
                {
                    // A null collection leaves the control empty.
                    var control = (CustomFieldListView)bindable;
                    if (newValue != null)
                    {
                        ((ObservableCollection<BaseCustomFieldValueViewModel>)newValue).CollectionChanged +=
                            control.OnCustomFieldValueViewModelsCollectionChanged;
                    }
                    if (oldValue != null)
                    {
                        ((ObservableCollection<BaseCustomFieldValueViewModel>)oldValue).CollectionChanged -=
                            control.OnCustomFieldValueViewModelsCollectionChanged;
                    }

                    // Null sender and args work here because the handler ignores both; this call
                    // builds the children for the newly set collection.
                    control.OnCustomFieldValueViewModelsCollectionChanged(null, null);
                });

        private void OnCustomFieldValueViewModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Marshalled to the main thread because CollectionChanged can be raised from any
            // thread, while Children must be changed on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Children.Clear();
                if (CustomFieldValueViewModels == null)
                    return;
                foreach (var vm in CustomFieldValueViewModels)
                {
                    // Types are compared exactly, so a subclass of one of these view models, or
                    // any other type, adds no child and is skipped.
                    if (vm.GetType() == typeof(TextCustomFieldValueViewModel))
                    {
                        Children.Add(new TextCustomFieldEntry { BindingContext = vm });
                    }
                    else if (vm.GetType() == typeof(NumberCustomFieldValueViewModel))
                    {
                        Children.Add(new NumberCustomFieldEntry { BindingContext = vm });
                    }
                    else if (vm.GetType() == typeof(ListCustomFieldValueViewModel))
                    {
                        Children.Add(new ListCustomFieldEntry { BindingContext = vm });
                    }
                }
            });
        }

    }
}
