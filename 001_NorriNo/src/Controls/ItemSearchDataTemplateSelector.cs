using System;
using Xamarin.Forms;

namespace NorriNo.Controls
{
    /// <summary>
    /// Separator rows (Template "separator") get SeparatorTemplate; every other item gets
    /// DefaultTemplate.
    /// </summary>
    public class ItemSearchDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate SeparatorTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(Object item, BindableObject container)
        {
            var searchableItem = item as ItemSearchPage.SearchableItem;
            if (searchableItem != null && searchableItem.Template == "separator")
            {
                return SeparatorTemplate;
            }

            return DefaultTemplate;
        }
    }
}
