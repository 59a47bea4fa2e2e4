using NorriNo.Business;
using NorriNo.Models;
using NorriNo.ViewModels;
using PelbeRa;
using PelbeRa.Core.Models;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// The manager's Groups page: group clock in and clock out through the screen, and the rules
    /// beneath them tested on the app's classes.
    /// </summary>
    [Collection("NorriNoApp")]
    public class GroupsTests
    {
        public GroupsTests()
        {
            InProcessApp.Start();
        }

        [Fact]
        public void ManagerClocksAGroupInAndOutFromTheGroupsPage()
        {
            using var app = new AppHost();
            app.SignIn("maria@acme.example", "manager1");
            Assert.Contains("Erin Evans | Clocked Out", app.Screen("gps 45.5017 -73.5673 10", "menu Group", "wait Site Leads 30"));

            // Erin alone, then her whole group: the server clocks in only Eddie, who was still out.
            // (Each call ends on a command of its own: the fixture reads the output after its echo.)
            Assert.Contains("Clocking In Employee Erin Evans", app.Screen("select 3", "tap Clock In", "wait \"Clocking In Employee\" 20"));
            Assert.Contains("Clocked in 1 employees", app.Screen("tap Clock In", "wait Success 40"));
            app.Screen("answer Ok", "wait \"Erin Evans | Clocked In at\" 20");
            Assert.Contains("Clocking In Group Field Crew", app.Screen("select 1", "tap Clock In", "wait \"Clocking In Group\" 20"));
            Assert.Contains("Clocked in 1 employees", app.Screen("tap Clock In", "wait \"Clocked in\" 40"));
            app.Screen("answer Ok", "wait \"Eddie Ellis | Clocked In at\" 20");

            Assert.Contains("Clocking Out Group Field Crew", app.Screen("tap Clock Out", "wait \"Clocking Out Group\" 20"));
            Assert.Contains("Clocked out 2 employees", app.Screen("tap Clock Out", "wait \"Clocked out\" 40"));
            Assert.Contains("Eddie Ellis | Clocked Out", app.Screen("answer Ok", "wait \"Erin Evans | Clocked Out\" 20"));

            // Nobody left to clock out.
            Assert.Contains("Unable to clock out any employees", app.Screen("tap Clock Out", "wait \"Clocking Out Group Field Crew\" 20", "tap Clock Out", "wait \"any employees\" 40"));
        }

        [Fact]
        public void SelectionPhrase_NamesFullySelectedGroupsThenTheOtherEmployees()
        {
            InProcessApp.SetCurrentAccount(new Account { OrgCon = new OrgCon { Employee = new Employee { Guid = Guid.NewGuid() } } });
            Employee x = Person("Xia"), y = Person("Yan"), z = Person("Zed");
            var a = new Group { Name = "A", Employees = new List<Employee> { x, y } };
            var b = new Group { Name = "B", Employees = new List<Employee> { z, Person("Wes") } };

            Assert.Equal("Group A and Employee Zed", new Phrase(new List<Group> { a, b }, new List<Employee> { x, y, z }).Text);
            Assert.Equal("Employees Xia, Zed", new Phrase(new List<Group> { a, b }, new List<Employee> { x, z }).Text);
        }

        [Fact]
        public void OfflineGroupStatus_IsBuiltFromTheCachedGroupsWithTheLocalRootGuids()
        {
            Employee inside = Person("In"), outside = Person("Out"), other = Person("Other");
            var account = new Account { OrgCon = new OrgCon { Employee = new Employee { Guid = Guid.NewGuid() } } };
            var crew = new Group { Guid = Guid.NewGuid(), Employees = new List<Employee> { inside, outside } };
            account.OrgCon.ManagedGroups.Add(crew);
            account.OrgCon.ManagedGroups.Add(new Group { Guid = Guid.NewGuid(), Employees = new List<Employee> { inside, other } });
            var root = Guid.NewGuid();
            account.UpdateEmployeesClockInState(new List<KeyValuePair<Guid, Guid?>> { new KeyValuePair<Guid, Guid?>(inside.Guid, root) });
            InProcessApp.SetCurrentAccount(account);

            var status = NorriNoService.Instance.GetOfflineGroupStatus(crew.Guid);

            Assert.Equal(new (Guid, ClockState, Guid?)[] { (inside.Guid, ClockState.ClockedIn, root), (outside.Guid, ClockState.ClockedOut, null) },
                         status.Select(s => (s.EmployeeGuid, s.ClockState, s.RootGuid)));
            // Every group: an employee of two groups is listed once.
            Assert.Equal(new[] { inside.Guid, outside.Guid, other.Guid }, NorriNoService.Instance.GetOfflineGroupStatus(null).Select(s => s.EmployeeGuid));
        }

        static Employee Person(string name) => new Employee { Guid = Guid.NewGuid(), FirstName = name };

        /// <summary>The group clock pages' phrase, without their form (location, geofences, custom fields).</summary>
        class Phrase : BaseGroupClockViewModel
        {
            public Phrase(List<Group> groups, List<Employee> employees) : base(groups, employees, null) { }
            public string Text => GenerateClockListString();
            protected override void Initialize(Guid? jobGuid = null, Guid? serviceItemGuid = null) { }
            protected override void InitializeCustomFields() { }
        }
    }
}
