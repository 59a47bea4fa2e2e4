/*
 * Chooses the cell template for each row of a grouped groups list: group view models get header
 * cells and group item view models get item cells.
 */
using System;
using Xamarin.Forms;
using NorriNo.ViewModels;

namespace NorriNo.Pages
{
    public class GroupsListTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate _groupHeaderDataTemplate;
        readonly DataTemplate _groupItemDataTemplate;

        public GroupsListTemplateSelector()
        {
            // Both templates are built once per selector and reused for every row, not created per
            // item.
            _groupHeaderDataTemplate = new DataTemplate(typeof(Views.GroupHeaderCell));
            _groupItemDataTemplate = new DataTemplate(typeof(Views.GroupItemCell));
        }

        protected override DataTemplate OnSelectTemplate(Object item, BindableObject container)
        {
            if (item == null)
            {
                return null;
            }

            // The exact type comparison means subclasses of either view model fall through to
            // null, as does a null item.
            if (item.GetType() == typeof(GroupsListGroupViewModel))
            {
                return _groupHeaderDataTemplate;
            }

            if (item.GetType() == typeof(GroupsListGroupItemViewModel))
            {
                return _groupItemDataTemplate;
            }

            return null;
        }
    }
}
