using NorriNo.Business;
using NorriNo.Controls;
using NorriNo.Models;
using NorriNo.ViewModels;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xamarin.Forms;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// The timesheet: the week's clock events with their totals, adding and editing an event.
    /// </summary>
    [Collection("NorriNoApp")]
    public class TimesheetTests
    {
        [Fact]
        public void AddedEvent_ShowsInTheWeekWithTheServersOvertimeInTheTotals()
        {
            using var app = new AppHost();
            app.SignIn("erin@acme.example", "worker2");
            app.Screen("menu Events", "wait Total 60", "tap Add", "wait \"Add Event\" 10");
            // 9 hours entered as hours only, on today's date, for the job Site Prep.
            app.Screen("toggle", "time \"\" 09:00", "date \"\" " + DateTime.Today.ToString("yyyy-MM-dd"), "tap Job", "wait \"Select Job\" 10", "select 2", "wait \"Add Event\" 10");
            app.Screen("tap Save", "wait \"Event created.\" 60", "answer Ok");

            var week = app.Screen("wait \"Job: 100 - Site Prep\" 60");
            Assert.Contains(DateTime.Today.ToString("ddd, MMM dd") + " | 9h 00m", week);
            Assert.Contains("Job: 100 - Site Prep | 9h 00m", week);
            Assert.Contains("Reg\n8h 00m\nOT1\n1h 00m\nOT2\n0h 00m\nBreak\n0h 00m\nTotal\n9h 00m", week.Replace("\r", ""));

            // The week header opens the date dialog; a date of the week before loads that week.
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            var before = app.Screen("tap \"" + monday.ToString("MMM d, yyyy") + " - " + monday.AddDays(6).ToString("MMM d, yyyy") + "\"", "date " + monday.AddDays(-3).ToString("yyyy-MM-dd"), "wait (empty) 60");
            Assert.Contains(monday.AddDays(-7).ToString("MMM d, yyyy") + " - " + monday.AddDays(-1).ToString("MMM d, yyyy"), before);
            Assert.DoesNotContain("Site Prep", before);
        }

        [Fact]
        public void CompanysCustomOvertimeTypes_ReplaceRegOt1Ot2InTheTotals()
        {
            using var app = new AppHost();
            app.SignIn("tess@shift.example", "shift1");
            app.Screen("menu Events", "wait Total 60", "tap Add", "wait \"Add Event\" 10");
            app.Screen("toggle", "time \"\" 11:00", "date \"\" " + DateTime.Today.ToString("yyyy-MM-dd"), "tap Save", "wait \"Event created.\" 60", "answer Ok");

            var week = app.Screen("wait \"11h 00m\" 60").Replace("\r", "");
            Assert.Contains("Straight\n8h 00m\nTime and a half\n2h 00m\nDouble\n1h 00m\nBreak\n0h 00m\nTotal\n11h 00m", week);
            Assert.DoesNotContain("OT1", week);
        }

        [Fact]
        public void EventStartingAfterItsEnd_IsRefusedBeforeSending()
        {
            var now = DateTimeOffset.Now;
            var request = new CreateClockEventsRequest { Domain = "acme", AuthToken = Guid.NewGuid() };
            request.ClockEvents.Add(new ClockEvent { ClockInTimestamp = now, ClockOutTimestamp = now.AddMinutes(-1) });

            Assert.Equal("Clock event start time must not be after end time", Assert.Throws<ArgumentException>(request.Validate).Message);
        }

        [Fact]
        public void ReadOnlyEventForm_ListFieldOpensNoChooser()
        {
            var form = new ClockInOutFormViewModel { IsEnabled = false };
            var weather = new ListCustomFieldValueViewModel(new ListCustomField { Name = "Weather" }, null);
            form.AddViewModel(weather);

            Assert.False(weather.SelectItemCommand.CanExecute(null));
            form.IsEnabled = true;
            Assert.True(weather.SelectItemCommand.CanExecute(null));
        }

        [Fact]
        public void SelectedWeekDate_GivesTheWeekFromTheCompanysWeekStartDay()
        {
            Forms.Init(null, null);
            var orgCon = new OrgCon { Employee = new Employee(), CompanySettings = new CompanySettings() };
            var previous = InProcessApp.SetCurrentAccount(new Account { OrgCon = orgCon });
            var wednesday = new DateTime(2026, 12, 16);
            try
            {
                foreach (DayOfWeek startDay in Enum.GetValues(typeof(DayOfWeek)))
                {
                    orgCon.CompanySettings.WeekStartDay = startDay;
                    var week = new ClockEventsWeekViewModel(new Grid(), new VCListView()) { SelectedWeekDate = wednesday };

                    Assert.Equal(startDay, week.WeekStart.DayOfWeek);
                    Assert.InRange(wednesday, week.WeekStart, week.WeekEnd);
                    Assert.Equal(TimeSpan.FromDays(7) - TimeSpan.FromTicks(1), week.WeekEnd - week.WeekStart);
                }
            }
            finally
            {
                InProcessApp.SetCurrentAccount(previous);
            }
        }
    }
}
