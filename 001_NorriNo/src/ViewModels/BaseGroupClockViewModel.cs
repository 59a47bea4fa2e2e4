/*
 * Base for clocking several people at once. It keeps the chosen groups, the chosen employees and a
 * completion callback, and turns the selection into a summary sentence. A group is named only when
 * every member is among the selected employees. Those members are then left out of the individual
 * list, and everyone else is listed by full name. The selection is stored before Initialize runs,
 * so the inherited initialization chain already sees it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Database.Models;
using NorriNo.Helpers;
using NorriNo.Models;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;

namespace NorriNo.ViewModels
{
    public abstract class BaseGroupClockViewModel : BaseClockInOutViewModel
    {
        protected List<Group> _selectedGroups;
        protected List<Employee> _selectedEmployees;
        protected Action _completedHandler;

        private string _clockGroupDescription;
        public string ClockGroupDescription { get { return _clockGroupDescription; } set { SetProperty(ref _clockGroupDescription, value); } }

        /// <summary>
        /// Initialize is virtual, so a subclass override runs here, before that subclass's own
        /// constructor body.
        /// </summary>
        public BaseGroupClockViewModel(List<Group> selectedGroups, List<Employee> selectedEmployees, Action completedHandler) : base()
        {
            _selectedGroups = selectedGroups;
            _selectedEmployees = selectedEmployees;
            _completedHandler = completedHandler;

            Initialize();
        }
        /// <summary>
        /// Example: group A holds e1 and e2, group B holds e2 and e4, and e1, e2 and e3 are
        /// selected. Only A is named, because e4 is missing from B. e3 is then listed alone, giving
        /// "Group A and Employee " followed by e3's full name. A group with no employees counts as
        /// fully selected. An empty selection yields the empty string.
        /// </summary>
        protected string GenerateClockListString()
        {
            List<Group> _clockGroups = new List<Group>();
            List<Employee> _clockEmployeesFromGroups = new List<Employee>();
            List<Employee> _clockEmployees = new List<Employee>();

            foreach (Group group in _selectedGroups)
            {
                // Starts true and is ANDed once per member, so a single unselected member
                // disqualifies the group.
                bool groupHasAllEmployees = true;
                List<Employee> groupEmployeesSelected = new List<Employee>();
                foreach (Employee employee in group.Employees)
                {
                    bool found = false;
                    foreach (Employee selectedEmployee in _selectedEmployees)
                    {
                        // Membership is decided by Guid.
                        if (employee.Guid.Equals(selectedEmployee.Guid))
                        {
                            // selectedEmployee is added rather than employee so the Contains check below
                            // matches the same instances taken from _selectedEmployees.
                            groupEmployeesSelected.Add(selectedEmployee);
                            found = true;
                            break;
                        }
                    }
                    groupHasAllEmployees &= found;
                }
                if (groupHasAllEmployees)
                {
                    _clockGroups.Add(group);
                    _clockEmployeesFromGroups.AddRange(groupEmployeesSelected);
                }
            }

            // Any selected employee not covered by a fully selected group is listed individually.
            foreach (Employee selectedEmployee in _selectedEmployees)
            {
                if (!_clockEmployeesFromGroups.Contains(selectedEmployee))
                {
                    _clockEmployees.Add(selectedEmployee);
                }
            }

            // Names in each part are joined with ", ".
            string text = "";
            System.Text.StringBuilder groupsString = new StringBuilder();
            bool hasGroups = false;
            if (_clockGroups.Count > 0)
            {
                hasGroups = true;
                for (int i = 0; i < _clockGroups.Count; i++)
                {
                    Group group = _clockGroups[i];
                    groupsString.Append(group.Name);
                    if (i < _clockGroups.Count - 1)
                    {
                        groupsString.Append(", ");
                    }
                }
            }

            System.Text.StringBuilder employeesString = new StringBuilder();
            bool hasEmployees = false;
            if (_clockEmployees.Count > 0)
            {
                hasEmployees = true;
                for (int i = 0; i < _clockEmployees.Count; i++)
                {
                    Employee employee = _clockEmployees[i];
                    employeesString.Append(employee.GetFullName());
                    if (i < _clockEmployees.Count - 1)
                    {
                        employeesString.Append(", ");
                    }
                }
            }

            // Each noun is pluralized on its own count. Two groups and one leftover employee give
            // "Groups X, Y and Employee Z".
            if (hasGroups && hasEmployees)
            {
                if (_clockGroups.Count > 1 && _clockEmployees.Count > 1)
                {
                    text = "Groups " + groupsString.ToString() + " and Employees " + employeesString.ToString();
                }
                else if (_clockGroups.Count > 1)
                {
                    text = "Groups " + groupsString.ToString() + " and Employee " + employeesString.ToString();
                }
                else if (_clockEmployees.Count > 1)
                {
                    text = "Group " + groupsString.ToString() + " and Employees " + employeesString.ToString();
                }
                else
                {
                    text = "Group " + groupsString.ToString() + " and Employee " + employeesString.ToString();
                }
            }
            else if (hasGroups)
            {
                if (_clockGroups.Count > 1)
                {
                    text = "Groups " + groupsString.ToString();
                }
                else
                {
                    text = "Group " + groupsString.ToString();
                }
            }
            else if (hasEmployees)
            {
                if (_clockEmployees.Count > 1)
                {
                    text = "Employees " + employeesString.ToString();
                }
                else
                {
                    text = "Employee " + employeesString.ToString();
                }
            }

            return text;
        }

        /// <summary>
        /// Guids come out in selection order and include employees covered by groups.
        /// </summary>
        protected List<Guid> GetSelectedEmployeeGuids()
        {
            List<Guid> guids = new List<Guid>();
            foreach (Employee employee in _selectedEmployees)
            {
                guids.Add(employee.Guid);
            }
            return guids;
        }
    }
}
