/*
 * Shows one week of clock events. The constructor builds a ClockEventsWeekViewModel over the
 * page's OtTimeTotals and EventList controls, binds it, and adds toolbar commands. Events reload
 * when the page appears and when the week date picker loses focus. Tapping the week header opens
 * the picker, and picking a list item runs the details command.
 */
using System;
using NorriNo.Toolkit;
using NorriNo.ViewModels;
using Xamarin.Forms;

namespace NorriNo.Pages
{
    public partial class ClockEventsWeekPage : VCContentPage
    {
        public ClockEventsWeekPage()
        {
            InitializeComponent();

            var clockEventsWeekViewModel = new ClockEventsWeekViewModel(OtTimeTotals, EventList);
            BindingContext = clockEventsWeekViewModel;
            // The date dialog gives the focus back when it closes: the picked week loads then.
            WeekDatePicker.Unfocused += (sender, args) => clockEventsWeekViewModel.UpdateClockEvents();

            // The Add item appears only when the current account's employee may edit their own
            // timesheet, while Refresh is always added.
            if (Business.AccountManager.Instance.CurrentAccount.OrgCon.Employee.CanEditOwnTimesheet)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Add",
                    IconImageSource = "ic_add_white.png",
                    Command = clockEventsWeekViewModel.AddClockEventCommand
                });
            }

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Refresh",
                IconImageSource = "ic_refresh_white.png",
                Command = clockEventsWeekViewModel.RefreshCommand
            });
        }

        #region Lifecycle

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((ClockEventsWeekViewModel)BindingContext).UpdateClockEvents();
        }

        #endregion

        #region Event Handlers

        private void OnClockEventsListItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var selectedEvent = args.SelectedItem as ClockEventViewModel;
            var clockEventsWeekViewModel = (ClockEventsWeekViewModel)BindingContext;
            // The null check also covers the deselect below, which raises this handler again with
            // no item.
            if (selectedEvent != null && clockEventsWeekViewModel.ViewClockEventDetailsCommand.CanExecute(selectedEvent))
            {
                clockEventsWeekViewModel.ViewClockEventDetailsCommand.Execute(selectedEvent);
            }
            ((ListView)sender).SelectedItem = null;
        }

        private void OnWeekHeaderTapped(object sender, EventArgs args)
        {
            // Unfocus comes before Focus so the dialog opens even when the picker still holds
            // focus.
            WeekDatePicker.Unfocus();
            WeekDatePicker.Focus();
        }

        #endregion
    }
}
