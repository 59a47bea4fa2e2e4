/*
 * Page for adding, editing or viewing a clock event. Each constructor picks the view model used as
 * binding context and sets the title, and whether a Save toolbar item is added. When the page
 * disappears, the clock-edit busy state kept by Navigation is cleared.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;
using NorriNo.ViewModels;
using PelbeRa.Core.Models;
using System.Windows.Input;
using System;
using NorriNo.Toolkit.ValueConverters;
using NorriNo.Business;
using Xamarin.Forms.Internals;
using NorriNo.Controls;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorriNo.Pages
{
    public partial class ClockEventPage : VCContentPage
    {
        private ClockEventViewModel clockEventViewModel;

        public ClockEventPage(ClockEventViewModel viewModel = null)
        {
            InitializeComponent();

            // Without a caller's view model, a new one built from a null event becomes the binding
            // context for a new event.
            BindingContext = viewModel ?? new ClockEventViewModel((ClockEvent)null);
            clockEventViewModel = viewModel;

            // new event page...
            if (viewModel == null)
            {
                Title = "Add Event";
                CreateToolbarItem(((ClockEventViewModel)BindingContext).SaveNewEventCommand);
            }
            // existing event page...
            else
            {
                // An existing event gets a Save command only if the current employee may edit
                // their own timesheet; otherwise the page just shows details.
                if (AccountManager.Instance.CurrentAccount.OrgCon.Employee.CanEditOwnTimesheet)
                {
                    Title = "Edit Event";
                    CreateToolbarItem(((ClockEventViewModel)BindingContext).SaveEditedEventCommand);
                }
                else
                    Title = "Event Details";
            }
        }

        /// <summary>
        /// Adds an event for the selected groups and employees; the view model receives
        /// completedHandler.
        /// </summary>
        public ClockEventPage(List<Group> selectedGroups, List<Employee> selectedEmployees, Action completedHandler)
        {
            InitializeComponent();

            clockEventViewModel = new ClockEventViewModel(selectedGroups, selectedEmployees, completedHandler);
            BindingContext = clockEventViewModel;

            Title = "Add Event";
            CreateToolbarItem(clockEventViewModel.SaveNewEventCommand);
        }

        public ClockEventPage(ProcessedOfflineEvent evt)
        {
            InitializeComponent();

            // Offline events get no Save item, so the page is read-only.
            BindingContext = new ClockEventViewModel(evt);
            Title = "Offline Event";
        }

        private void CreateToolbarItem(ICommand command)
        {
            ToolbarItems.Add(new ToolbarItem { Text = "Save", Command = command });
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, including when another page is pushed on top.
            NorriNo.Business.Navigation.ClearClockEditBusy();
        }
    }
}
