/*
 * Adds a settable ClockState to the groups-list base view model, with an empty constructor.
 */
using PelbeRa;

namespace NorriNo.ViewModels
{
    public class GroupsListGroupItemViewModel : BaseGroupsListViewModel
    {
        public ClockState ClockState { get; set; }

        public GroupsListGroupItemViewModel()
        {

        }
    }
}
