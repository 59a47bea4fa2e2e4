using System.Globalization;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelbeRa;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using PelbeRa.Core.Responses;
using PelbeRa.Core.Validators;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// Rules of the client SDK (003_PelbeRa) that the jobs rest on: OrgCon and custom field JSON,
    /// the validators, the group responses and server errors.
    /// </summary>
    public class SdkTests
    {
        static readonly Guid EmpGuid = Guid.Parse("11111111-1111-1111-1111-111111111111");

        const string OrgConJson = @"{
  'version': 7, 'domain': 'acme', 'companyName': 'Acme',
  'companySettings': { 'weekStartDay': 'monday', 'defaultCreateEventMode': 'edit' },
  'jobCodeRequiredForClockIn': 'required', 'serviceItemRequired': 'required', 'serviceItemCodeBehavior': 'default',
  'reportRequiredForClockIn': 'employee', 'reportRequiredForClockOut': 'optional',
  'offlineClock': 'enabled', 'gpsSetting': 'employee', 'gpsAccuracyMeters': 50, 'gpsTimeoutSeconds': 30,
  'continuousTracking': 'disabled',
  'employee': { 'guid': '11111111-1111-1111-1111-111111111111', 'type': 'admin', 'firstName': 'Ann', 'lastName': 'Lee',
                'phoneID': '7', 'clockState': 'clockedIn', 'canEditJobs': true,
                'reportRequiredForClockIn': 'required', 'gpsSetting': 'enabled', 'gpsAccuracyMeters': 20 },
  'currentState': { 'clockedIn': 'clockedIn' },
  'availableJobs': [ { 'guid': '22222222-2222-2222-2222-222222222222', 'code': 1, 'name': 'Paint', 'status': 'active' } ],
  'availableServiceItems': [ { 'guid': '33333333-3333-3333-3333-333333333333', 'serviceItemCode': null, 'name': 'Sand', 'status': 'active', 'jobAccessControl': 'blockUnassigned' } ],
  'customFields': [
    { 'guid': 'aaaaaaaa-0000-0000-0000-000000000001', 'name': 'Notes', 'type': 'string', 'clockInEnabled': true },
    { 'guid': 'aaaaaaaa-0000-0000-0000-000000000002', 'name': 'Miles', 'type': 'number', 'minValue': 0, 'maxValue': 500 },
    { 'guid': 'aaaaaaaa-0000-0000-0000-000000000003', 'name': 'Color', 'type': 'list',
      'listItems': [ { 'guid': 'bbbbbbbb-0000-0000-0000-000000000001', 'code': 3, 'name': 'Red' } ] } ],
  'appSettings': { 'preventAppClock': true }, 'hideMenu': { 'group': true }
}";

        static OrgCon ReadOrgCon(string json = OrgConJson) => JsonConvert.DeserializeObject<OrgCon>(json);

        static void AssertOrgCon(OrgCon org)
        {
            Assert.Equal(DayOfWeek.Monday, org.CompanySettings.WeekStartDay);
            Assert.Equal("Ann Lee", org.Employee.GetFullName());
            Assert.Equal(EmployeeType.Admin, org.Employee.EmployeeType);
            Assert.True(org.Employee.IsClockedIn());
            // Org settings of "employee" take the employee's own settings.
            Assert.Equal(ClockReportSetting.Required, org.GetClockInReportSetting());
            Assert.Equal(ClockReportSetting.Optional, org.GetClockOutReportSetting());
            Assert.True(org.IsLocationTrackingEnabled());
            Assert.Equal(20, org.GetGpsAccuracy());
            Assert.Equal(JobAcccessControlType.BlockUnassigned, org.AvailableServiceItems[0].JobAccessControl);
            Assert.Null(org.AvailableServiceItems[0].Code);
            var number = Assert.IsType<NumberCustomField>(org.CustomFields[1]);
            Assert.Equal(500, number.MaxValue);
            var list = Assert.IsType<ListCustomField>(org.CustomFields[2]);
            Assert.Equal("Red", list.ListItems[0].Name);
            Assert.IsType<TextCustomField>(org.CustomFields[0]);
            Assert.True(org.AppSettings.PreventAppClock);
        }

        [Fact]
        public void OrgCon_IsReadThroughTheConvertersAndWrittenBack()
        {
            var org = ReadOrgCon();
            AssertOrgCon(org);

            var written = JsonConvert.SerializeObject(org);
            Assert.Equal("monday", JObject.Parse(written)["companySettings"]["weekStartDay"].ToString());
            AssertOrgCon(ReadOrgCon(written));
        }

        static List<BaseCustomFieldValue> SampleValues() => new List<BaseCustomFieldValue>
        {
            new TextCustomFieldValue { Name = "Notes", Value = "on site" },
            new NumberCustomFieldValue { Name = "Miles", ValueString = "42" },
            new ListCustomFieldValue { Name = "Color", Value = new ListCustomFieldItem { Guid = Guid.NewGuid(), Code = 3, Name = "Red" } },
        };

        static void AssertValues(List<BaseCustomFieldValue> values)
        {
            Assert.Equal(new[] { "Notes", "Miles", "Color" }, values.Select(v => v.Name));
            Assert.Equal("on site", Assert.IsType<TextCustomFieldValue>(values[0]).Value);
            Assert.Equal(42, Assert.IsType<NumberCustomFieldValue>(values[1]).Value);
            var item = Assert.IsType<ListCustomFieldValue>(values[2]).Value;
            Assert.Equal(3, item.Code);
            Assert.Equal("Red", item.Name);
        }

        [Fact]
        public void CustomFieldValues_SurviveTheOfflineClockRequestAndTheClockEventForm()
        {
            // A stored clock-in request is read back and its values go on in an offline clock event.
            var request = new ClockInRequest { EmployeeGuid = EmpGuid, CustomFieldValues = SampleValues() };
            var body = JObject.Parse(request.ToOfflineEventJsonString());
            Assert.Equal("string", body["customFieldData"]["Notes"]["type"].ToString());
            var stored = body.ToObject<ClockInRequest>();
            AssertValues(stored.CustomFieldValues);

            var offline = new OfflineClockEvent { EmployeeGuid = EmpGuid, CustomFieldData = stored.CustomFieldValues };
            var eventJson = JObject.FromObject(offline);
            Assert.Equal("Red", eventJson["customFieldData"][2]["listItemName"].ToString());
            AssertValues(eventJson.ToObject<OfflineClockEvent>().CustomFieldData);

            // A number typed where the decimal separator is a comma goes out, and comes back, as 1.5.
            var culture = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            (comma.NumberFormat.NumberDecimalSeparator, comma.NumberFormat.NumberGroupSeparator) = (",", ".");
            CultureInfo.CurrentCulture = comma;
            try
            {
                request.CustomFieldValues = new List<BaseCustomFieldValue> { new NumberCustomFieldValue { Name = "Miles", ValueString = "1,5" } };
                body = JObject.Parse(request.ToOfflineEventJsonString());
                Assert.Equal("1.5", body["customFieldData"]["Miles"]["value"].ToString());
                Assert.Equal(1.5, Assert.IsType<NumberCustomFieldValue>(body.ToObject<ClockInRequest>().CustomFieldValues[0]).Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        static OrgCon RulesOrgCon(JobSetting jobSetting, ServiceItemSetting serviceItemSetting) => new OrgCon
        {
            Employee = new Employee { Guid = EmpGuid },
            JobSetting = jobSetting,
            ServiceItemSetting = serviceItemSetting,
            AvailableJobs = { new Job { Guid = Guid.NewGuid(), Name = "Paint" } },
            AvailableServiceItems = { new ServiceItem { Guid = Guid.NewGuid(), Name = "Sand" } },
        };

        [Fact]
        public void JobValidator_RequiresAJobUnlessTheEmployeeRuleDisablesIt()
        {
            var org = RulesOrgCon(JobSetting.Required, ServiceItemSetting.Disabled);
            Assert.Equal("Job is required", Assert.Throws<ValidationException>(() => JobValidator.ValidateJob(org, null)).Message);

            org.JobRules[EmpGuid] = new JobRule { Setting = JobRuleSetting.Disabled };
            JobValidator.ValidateJob(org, null);
        }

        [Fact]
        public void ServiceItemValidator_RequiresAnItemOnlyWhenRequired()
        {
            var org = RulesOrgCon(JobSetting.Disabled, ServiceItemSetting.Required);
            Assert.Throws<ValidationException>(() => ServiceItemValidator.ValidateServiceItem(org, null, null));

            org.ServiceItemSetting = ServiceItemSetting.Disabled;
            ServiceItemValidator.ValidateServiceItem(org, null, null);
        }

        [Fact]
        public void CustomFieldValidator_RejectsMissingWrongAndOutOfRangeValues()
        {
            string Error(BaseCustomField field, BaseCustomFieldValue value) =>
                Assert.Throws<ValidationException>(() => CustomFieldValidator.ValidateCustomField(field, value)).Message;

            Assert.Equal("Field Notes requires a value", Error(new TextCustomField { Name = "Notes" }, null));
            var miles = new NumberCustomField { Name = "Miles", MaxValue = 500 };
            Assert.Equal("Field Miles requires a number value only", Error(miles, new NumberCustomFieldValue { ValueString = "abc" }));
            Assert.Equal("Field Miles's value (501) is greater than 500", Error(miles, new NumberCustomFieldValue { ValueString = "501" }));
            var item = new ListCustomFieldItem { Guid = Guid.NewGuid(), Code = 3, Name = "Red" };
            var color = new ListCustomField { Name = "Color", ListItems = { item } };
            Assert.Equal("Field Color needs a selection", Error(color, null));
            var renamed = new ListCustomFieldItem { Guid = item.Guid, Code = 3, Name = "Blue" };
            Assert.Equal("Field Color's selected item name does not match", Error(color, new ListCustomFieldValue { Value = renamed }));

            // Optional fields may stay empty.
            CustomFieldValidator.ValidateCustomField(new TextCustomField { Name = "Notes", GlobalOptional = true }, null);
        }

        [Fact]
        public void ReportAndFeedbackValidators_RejectMissingAndOverlongText()
        {
            Assert.Equal("Report is required",
                Assert.Throws<ValidationException>(() => ReportValidator.ValidateReport(ClockReportSetting.Required, 1000, "")).Message);
            Assert.Throws<ValidationException>(() => ReportValidator.ValidateReport(ClockReportSetting.Optional, 1000, new string('x', 65536)));
            Assert.Equal("Report must not exceed 500 characters",
                Assert.Throws<ValidationException>(() => ReportValidator.ValidateReport(ClockReportSetting.Optional, 500, new string('x', 501))).Message);
            ReportValidator.ValidateReport(ClockReportSetting.Optional, 1000, null);

            FeedbackValidator.ValidateFeedbackMessage(new string('x', 1000));
            Assert.Throws<ValidationException>(() => FeedbackValidator.ValidateFeedbackMessage(new string('x', 1001)));
        }

        [Fact]
        public void GroupStatusResponse_ReadsEachEmployeesState()
        {
            var other = Guid.NewGuid();
            var root = Guid.NewGuid();
            var response = new GroupStatusResponse($@"{{ 'clockStatus': {{
                '{EmpGuid}': {{ 'status': 'clockedIn', 'jobGuid': null, 'clockedInRootId': 9, 'clockInRootGuid': '{root}' }},
                '{other}': {{ 'status': 'clockedOut', 'clockedInRootId': null, 'clockInTime': null }} }} }}");

            var ann = response.GroupStatus.Single(s => s.EmployeeGuid == EmpGuid);
            Assert.Equal(ClockState.ClockedIn, ann.ClockState);
            Assert.Null(ann.JobGuid);
            Assert.Equal(9, ann.RootId);
            Assert.Equal(root, ann.RootGuid);
            var bob = response.GroupStatus.Single(s => s.EmployeeGuid == other);
            Assert.Equal((ClockState.ClockedOut, null, null), (bob.ClockState, bob.RootId, bob.ClockInTime));
        }

        [Fact]
        public void GroupClockInAndOutResponses_ReadEachEmployeesResult()
        {
            var root = Guid.NewGuid();
            var other = Guid.NewGuid();
            var clockIn = new GroupClockInResponse($@"{{ 'clockedIn': {{ '{EmpGuid}': {{ 'clockedIn': true, 'clockedInRootId': 5, 'clockedInRootGuid': '{root}' }},
                '{other}': {{ 'clockedIn': false, 'clockedInRootId': null }} }} }}");
            var item = clockIn.ClockedIn.Single(i => i.EmployeeGuid == EmpGuid);
            Assert.Equal((EmpGuid, true, 5L, root), (item.EmployeeGuid, item.ClockedIn, item.RootId.Value, item.RootGuid.Value));
            var notIn = clockIn.ClockedIn.Single(i => i.EmployeeGuid == other);
            Assert.Equal((false, null, null), (notIn.ClockedIn, notIn.RootId, notIn.RootGuid));

            var clockOut = new GroupClockOutResponse($@"{{ 'clockedOut': {{ '{EmpGuid}': false }} }}");
            var outItem = Assert.Single(clockOut.ClockedOut);
            Assert.Equal((EmpGuid, false), (outItem.EmployeeGuid, outItem.ClockedOut));
        }

        [Fact]
        public void UpdateLookupPositionRequest_SendsTheLocationsAltitude()
        {
            var request = new UpdateLookupPositionRequest { Location = new Location { Altitude = 120, Accuracy = 8 } };
            var location = JObject.Parse(JsonConvert.SerializeObject(request))["location"];
            Assert.Equal((120.0, 8.0), ((double)location["altitude"], (double)location["accuracy"]));
        }

        [Fact]
        public void APIException_MapsTheServerCodeAndTheReplayHeader()
        {
            var response = new HttpResponseMessage(HttpStatusCode.Conflict);
            response.Headers.Add("idempotent_replayed", "true");
            var ex = APIException.FromJsonString(
                "{'code':'ObsoleteClientVersionError','message':'old','userFriendlyMessage':'Please update','detail':{'upgradeURL':'http://u'}}", response);

            Assert.Equal(APIException.ExceptionCode.ObsoleteClientVersion, ex.Code);
            Assert.Equal("Please update", ex.Message);
            Assert.Equal("http://u", ex.Detail.UpgradeURL);
            Assert.Equal(HttpStatusCode.Conflict, ex.statusCode);
            Assert.True(ex.idempotentReplay);

            Assert.False(APIException.FromJsonString("{'code':'NoSuchCode'}", new HttpResponseMessage(HttpStatusCode.BadRequest)).idempotentReplay);
        }
    }
}
