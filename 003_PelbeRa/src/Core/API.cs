using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using PelbeRa.Core.Responses;
using PelbeRa.Helpers;
using Plugin.FileUploader.Abstractions;

namespace PelbeRa.Core
{
    /// <summary>
    /// HTTP client of the time-clock server. Each call validates its request and POSTs the
    /// request's JSON to Host + route. What the JSON body does not carry travels in headers: the
    /// API key, domain, auth token, client and device properties, idempotency key, org config
    /// version, group and employee. The BaseResponse side channel comes back in response headers.
    /// </summary>
    public class API
    {
        /// <summary>
        /// Route of each method.
        /// </summary>
        private static readonly Dictionary<string, string> Routes = new Dictionary<string, string>
        {
            { nameof(Authenticate), "auth/signin" },
            { nameof(RefreshOrg), "org/refresh" },
            { nameof(ClockIn), "clock/in" },
            { nameof(ClockOut), "clock/out" },
            { nameof(GetEmployeeClockStatus), "clock/status" },
            { nameof(GetAllGroupStatus), "group/status" },
            { nameof(GetGroupStatus), "group/status" },
            { nameof(GroupClockIn), "group/clockin" },
            { nameof(GroupClockOut), "group/clockout" },
            { nameof(SendFeedback), "app/feedback" },
            { nameof(AddOfflineEvents), "timesheet/addofflineevents" },
            { nameof(SyncAppTelemetryEvents), "app/telemetry" },
            { nameof(SyncOfflineClockEvents), "timesheet/syncofflineevents" },
            { nameof(RegisterForNotifications), "notifications/register" },
            { nameof(UnregisterForNotifications), "notifications/unregister" },
            { nameof(UpdatePosition), "position/update" },
            { nameof(UpdateLookupPosition), "position/lookup" },
            { nameof(GetClockEvents), "timesheet/search" },
            { nameof(CreateClockEvents), "timesheet/create" },
            { nameof(EditClockEvents), "timesheet/edit" },
            { nameof(GetNotifications), "notifications/query" },
            { nameof(SetNofiticationsReceivedFlag), "notifications/received" },
            { nameof(SetNofiticationsReadFlag), "notifications/read" },
            { nameof(DeleteNofitications), "notifications/delete" },
            { nameof(AddJobForm), "jobs/add" },
            { nameof(AddServiceItemForm), "serviceitems/add" },
            { nameof(ActivtyNoteUpload), "activity/upload" }
        };

        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string Host { get; set; }
        public Guid ApiKey { get; set; }
        public ClientPlatform ClientPlatform { get; set; }
        public string ClientVersion { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceName { get; set; }
        public string DeviceOsVersion { get; set; }
        public Guid DeviceGuid { get; set; }

        public API(Guid apiKey, string host)
        {
            ApiKey = apiKey;
            Host = host;
        }

        public async Task<AuthResponse> Authenticate(AuthRequest request)
        {
            return await Send<AuthResponse>(request);
        }

        public async Task<RefreshOrgResponse> RefreshOrg(RefreshOrgRequest request)
        {
            return await Send<RefreshOrgResponse>(request, new Dictionary<string, string> { { "orgcon_version", request.Version.ToString() } });
        }

        public async Task<ClockInResponse> ClockIn(ClockInRequest request)
        {
            return await Send(request, json => new ClockInResponse(json["currentState"].ToObject<State>()));
        }

        public async Task<ClockOutResponse> ClockOut(ClockOutRequest request)
        {
            return await Send(request, json => new ClockOutResponse(json["currentState"].ToObject<State>()));
        }

        public async Task<EmployeeClockStatusResponse> GetEmployeeClockStatus(EmployeeClockStatusRequest request)
        {
            return await Send<EmployeeClockStatusResponse>(request);
        }

        public async Task<GroupStatusResponse> GetAllGroupStatus(GroupStatusRequest request)
        {
            return await Send(request, json => new GroupStatusResponse(json.ToString()));
        }

        public async Task<GroupStatusResponse> GetGroupStatus(GroupStatusRequest request)
        {
            return await Send(request, json => new GroupStatusResponse(json.ToString()), new Dictionary<string, string> { { "group_guid", request.GroupGuid.ToString() } });
        }

        public async Task<GroupClockInResponse> GroupClockIn(GroupClockInRequest request)
        {
            return await Send(request, json => new GroupClockInResponse(json.ToString()));
        }

        public async Task<GroupClockOutResponse> GroupClockOut(GroupClockOutRequest request)
        {
            return await Send(request, json => new GroupClockOutResponse(json.ToString()));
        }

        public async Task<BaseResponse> SendFeedback(SendFeedbackRequest request)
        {
            return await Send<BaseResponse>(request);
        }

        public async Task<AddOfflineEventsResponse> AddOfflineEvents(AddOfflineEventsRequest request)
        {
            return await Send<AddOfflineEventsResponse>(request);
        }

        public async Task<LogAppTelemetryResponse> SyncAppTelemetryEvents(string idempotentKey, LogAppTelemetryRequest request)
        {
            return await Send<LogAppTelemetryResponse>(request, new Dictionary<string, string> { { "idempotent_key", idempotentKey } });
        }

        public async Task<SyncOfflineClockEventsResponse> SyncOfflineClockEvents(string idempotentKey, SyncOfflineClockEventsRequest request)
        {
            return await Send<SyncOfflineClockEventsResponse>(request, new Dictionary<string, string> { { "idempotent_key", idempotentKey } });
        }

        public async Task<BaseResponse> RegisterForNotifications(NotificationsRegisterRequest request)
        {
            return await Send<BaseResponse>(request);
        }

        public async Task<BaseResponse> UnregisterForNotifications(NotificationsUnregisterRequest request)
        {
            return await Send<BaseResponse>(request);
        }

        public async Task UpdatePosition(UpdatePositionRequest request)
        {
            await Send<BaseResponse>(request, new Dictionary<string, string> { { "employee_guid", request.EmployeeGuid.ToString() } });
        }

        public async Task UpdateLookupPosition(UpdateLookupPositionRequest request)
        {
            await Send<BaseResponse>(request);
        }

        public async Task<ClockEventsResponse> GetClockEvents(ClockEventsRequest request)
        {
            return await Send(request, json => new ClockEventsResponse(json["clockEventsList"].ToObject<List<ClockEvent>>()));
        }

        public async Task<CreateClockEventsResponse> CreateClockEvents(CreateClockEventsRequest request)
        {
            return await Send(request, json => new CreateClockEventsResponse(json["clockEventsList"].ToObject<List<ClockEvent>>()));
        }

        public async Task<EditClockEventsResponse> EditClockEvents(EditClockEventsRequest request)
        {
            return await Send(request, json => new EditClockEventsResponse(json["clockEventsList"].ToObject<List<ClockEvent>>()));
        }

        public async Task<NotificationQueryResponse> GetNotifications(NotificationQueryRequest request)
        {
            return await Send(request, json => new NotificationQueryResponse(json.ToObject<NotificationQueryPayload>().Notifications));
        }

        public async Task<BaseResponse> SetNofiticationsReceivedFlag(NotificationSetManyRequest request)
        {
            return await Send<BaseResponse>(request);
        }

        public async Task<NotificationReadFlagResponse> SetNofiticationsReadFlag(NotificationSetSingleRequest request)
        {
            return await Send<NotificationReadFlagResponse>(request);
        }

        public async Task<BaseResponse> DeleteNofitications(NotificationSetManyRequest request)
        {
            return await Send<BaseResponse>(request);
        }

        public async Task<AddJobFormResponse> AddJobForm(AddJobFormRequest request)
        {
            return await Send<AddJobFormResponse>(request);
        }

        public async Task<AddServiceItemResponse> AddServiceItemForm(AddServiceItemRequest request)
        {
            return await Send<AddServiceItemResponse>(request);
        }

        /// <summary>
        /// Multipart upload through the file uploader; the outcome arrives through its events,
        /// tagged with the note's local path.
        /// </summary>
        public Task<FileUploadResponse> ActivtyNoteUpload(ActivityNoteUploadRequest request)
        {
            request.Validate();
            var parameters = new Dictionary<string, string>
            {
                { "ClockEventGuid", request.ClockEventGuid.ToString() },
                { "OriginalFileName", request.OriginalFileName },
                { "Description", request.Description }
            };
            return SdkGlobals.Instance.fileUploadDependency.GetFileUpload().UploadFileAsync(Url(nameof(ActivtyNoteUpload)),
                new FilePathItem(nameof(request.FileNameWithPath), request.FileNameWithPath), Headers(request, null), parameters, request.FileNameWithPath);
        }

        private Task<T> Send<T>(BaseRequest request, Dictionary<string, string> extraHeaders = null, [CallerMemberName] string method = null) where T : BaseResponse
        {
            return Send(request, json => json.ToObject<T>(), extraHeaders, method);
        }

        /// <summary>
        /// Validates and POSTs the request, then builds the response from the answer's JSON and
        /// fills the side channel from its headers. An error status becomes an APIException, a
        /// failed connection an InternetUnavailableException and a timeout a TimeoutException.
        /// </summary>
        private async Task<T> Send<T>(BaseRequest request, Func<JToken, T> build, Dictionary<string, string> extraHeaders = null, [CallerMemberName] string method = null) where T : BaseResponse
        {
            request.Validate();
            var message = new HttpRequestMessage(HttpMethod.Post, Url(method));
            foreach (var header in Headers(request, extraHeaders))
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            message.Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            HttpResponseMessage response;
            string body;
            try
            {
                response = await _client.SendAsync(message).ConfigureAwait(false);
                body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                throw new TimeoutException("The request to " + method + " timed out");
            }
            catch (HttpRequestException ex)
            {
                throw new InternetUnavailableException(ex.Message);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw APIException.FromJsonString(body, response);
            }

            var result = build(string.IsNullOrEmpty(body) ? new JObject() : JToken.Parse(body));
            result.OptionalUpgradeURL = Header(response, "optional_upgrade_url");
            var version = Header(response, "server_orgcon_version");
            result.ServerOrgConVersion = version == null ? (long?)null : long.Parse(version);
            var info = Header(response, "norrino_info");
            result.NorriNoInfo = info == null ? null : JsonConvert.DeserializeObject<NorriNoInfo>(info);
            result.idempotentReplayed = Header(response, "idempotent_replayed") == "true";
            return result;
        }

        private string Url(string method)
        {
            return Host.TrimEnd('/') + "/" + Routes[method];
        }

        private Dictionary<string, string> Headers(BaseRequest request, Dictionary<string, string> extraHeaders)
        {
            var headers = new Dictionary<string, string>
            {
                { "api_key", ApiKey.ToString() },
                { "client_platform", EnumUtils.ToString(ClientPlatform, typeof(ClientPlatform)) },
                { "client_version", ClientVersion },
                { "device_model", DeviceModel },
                { "device_name", DeviceName },
                { "device_os_version", DeviceOsVersion },
                { "device_guid", DeviceGuid.ToString() },
                { "domain", request.Domain },
                { "auth_token", request.AuthToken?.ToString() }
            };
            if (extraHeaders != null)
            {
                foreach (var header in extraHeaders)
                {
                    headers[header.Key] = header.Value;
                }
            }
            // Headers without a value are not sent.
            var sent = new Dictionary<string, string>();
            foreach (var header in headers)
            {
                if (!string.IsNullOrEmpty(header.Value))
                {
                    sent.Add(header.Key, header.Value);
                }
            }
            return sent;
        }

        private static string Header(HttpResponseMessage response, string name)
        {
            IEnumerable<string> values;
            if (response.Headers.TryGetValues(name, out values))
            {
                foreach (var value in values)
                {
                    return value;
                }
            }
            return null;
        }
    }
}
