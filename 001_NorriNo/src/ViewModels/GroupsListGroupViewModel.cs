/*
 * Represents a group row whose selection state is pushed down to every item view model it holds
 * whenever the selection is set.
 */
using System.Collections.Generic;

namespace NorriNo.ViewModels
{
    public class GroupsListGroupViewModel : BaseGroupsListViewModel
    {
        public override bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
                // This loop runs even when the value is unchanged, so it also resets items that
                // were toggled individually.
                foreach (var item in Items)
                {
                    item.IsSelected = value;
                }
            }
        }

        public List<GroupsListGroupItemViewModel> Items { get; } = new List<GroupsListGroupItemViewModel>();
    }
}
