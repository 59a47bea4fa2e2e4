// Stand-in for the time-clock server that PelbeRa.Core.API talks to: a small working replacement.
// It keeps users, orgs, tokens, clock events, groups, notifications, offline sync results,
// telemetry, positions and uploaded files in memory, loaded from seed.json beside it, and computes
// every answer from what the client sends. Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public class Program
    {
        public static void Main(string[] args) => Create(args).Run();

        /// <summary>The web app over a fresh state read from the seed file (seed.json beside the program by default).</summary>
        public static WebApplication Create(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var server = new TimeClockServer(JsonNode.Parse(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject());
            app.MapPost("/{**route}", server.Handle);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("ApiServer listening on " + string.Join(", ", app.Urls)));
            return app;
        }
    }

    /// <summary>An error answer: HTTP status and the body {"code","message","detail"?} that APIException.FromJsonString reads.</summary>
    class ApiError : Exception
    {
        public int Status; public string Code; public JsonObject Detail;
        public ApiError(int status, string code, string message, JsonObject detail = null) : base(message) { Status = status; Code = code; Detail = detail; }
    }

    /// <summary>One shift (clock event); an open shift (End null, not manual) is the employee's clocked-in state.</summary>
    class Shift
    {
        public Guid Guid, Emp; public long RootId; public Guid? Job, Item;
        public DateTimeOffset Start, OrigStart; public DateTimeOffset? End, OrigEnd;
        public JsonObject In = new JsonObject(), Out = new JsonObject();
        public bool Deleted, TimeGuarded; public int? ManualDuration; public int Flags;
        public List<JsonNode> Track = new List<JsonNode>(); public Dictionary<string, JsonNode> Lookups = new Dictionary<string, JsonNode>();
        public bool Open => End == null && ManualDuration == null && !Deleted;
    }

    class Call
    {
        public HttpContext Http; public JsonNode Body; public JsonObject Org, Emp; public IFormCollection Form;
        public string Header(string name) { var v = Http.Request.Headers[name].ToString(); return v.Length == 0 ? null : v; }
    }

    class TimeClockServer
    {
        // Route table, mirrored from PelbeRa.Core.API; the bool says whether the route needs a token.
        readonly Dictionary<string, (bool auth, Func<Call, JsonNode> run)> routes;
        readonly JsonObject seed;
        readonly List<JsonObject> orgs, notifications;
        readonly Dictionary<Guid, (JsonObject emp, JsonObject org)> employees = new Dictionary<Guid, (JsonObject, JsonObject)>();
        readonly Dictionary<Guid, Guid> tokens = new Dictionary<Guid, Guid>();
        readonly List<Shift> shifts = new List<Shift>();
        readonly Dictionary<string, (int status, string body)> idempotent = new Dictionary<string, (int, string)>();
        readonly Dictionary<Guid, JsonObject> processedOffline = new Dictionary<Guid, JsonObject>();
        readonly Dictionary<Guid, JsonObject> registrations = new Dictionary<Guid, JsonObject>();
        readonly List<JsonNode> feedback = new List<JsonNode>(), telemetry = new List<JsonNode>();
        readonly List<(Guid shift, string name, string description, byte[] bytes)> uploads = new List<(Guid, string, string, byte[])>();
        long nextRootId = 1000;

        public TimeClockServer(JsonObject seed)
        {
            this.seed = seed;
            orgs = seed["orgs"].AsArray().Select(o => o.AsObject()).ToList();
            notifications = seed["notifications"].AsArray().Select(n => n.AsObject()).ToList();
            foreach (var org in orgs)
                foreach (var e in org["employees"].AsArray())
                    employees[G(e, "guid").Value] = (e.AsObject(), org);
            routes = new Dictionary<string, (bool, Func<Call, JsonNode>)>
            {
                ["auth/signin"] = (false, SignIn),
                ["org/refresh"] = (true, RefreshOrg),
                ["clock/in"] = (true, ClockIn),
                ["clock/out"] = (true, ClockOut),
                ["clock/status"] = (true, c => new JsonObject { ["currentState"] = State(Managed(c, G(c.Body, "EmployeeGuid")).Guid()) }),
                ["group/status"] = (true, GroupStatus),
                ["group/clockin"] = (true, GroupClockIn),
                ["group/clockout"] = (true, GroupClockOut),
                ["app/feedback"] = (false, Feedback),
                ["timesheet/addofflineevents"] = (true, AddOfflineEvents),
                ["app/telemetry"] = (true, Telemetry),
                ["timesheet/syncofflineevents"] = (true, SyncOfflineClockEvents),
                ["notifications/register"] = (true, c => { registrations[c.Emp.Guid()] = c.Body.DeepClone().AsObject(); return new JsonObject(); }),
                ["notifications/unregister"] = (true, Unregister),
                ["position/update"] = (true, UpdatePosition),
                ["position/lookup"] = (false, LookupPosition),
                ["timesheet/search"] = (true, SearchEvents),
                ["timesheet/create"] = (true, c => SaveEvents(c, false)),
                ["timesheet/edit"] = (true, c => SaveEvents(c, true)),
                ["notifications/query"] = (true, QueryNotifications),
                ["notifications/received"] = (true, c => FlagNotifications(c, "receivedDate")),
                ["notifications/read"] = (true, ReadNotification),
                ["notifications/delete"] = (true, c => FlagNotifications(c, "deleted")),
                ["jobs/add"] = (true, AddJob),
                ["serviceitems/add"] = (true, AddServiceItem),
                ["activity/upload"] = (true, Upload),
            };
        }

        #region pipeline
        public async Task Handle(HttpContext http, string route)
        {
            var call = new Call { Http = http };
            int status = 200; string text;
            try
            {
                if (!routes.TryGetValue(route ?? "", out var r)) throw new ApiError(404, "InvalidParameters", "Unknown route " + route);
                if (http.Request.HasFormContentType) call.Form = await http.Request.ReadFormAsync();
                else { var body = await new StreamReader(http.Request.Body).ReadToEndAsync(); call.Body = body.Length == 0 ? new JsonObject() : JsonNode.Parse(body); }
                lock (this)
                {
                    CheckClient(call);
                    if (r.auth || call.Header("auth_token") != null) Authorize(call);
                    var key = route == "timesheet/syncofflineevents" || route == "app/telemetry" ? call.Header("idempotent_key") : null;
                    if (key != null && idempotent.TryGetValue(key, out var done))
                    {
                        http.Response.Headers["idempotent_replayed"] = "true";
                        (status, text) = done;
                    }
                    else
                    {
                        try { text = r.run(call).ToJsonString(); }
                        catch (ApiError e) { (status, text) = (e.Status, ErrorBody(e)); }
                        if (key != null) idempotent[key] = (status, text);
                    }
                    if (status == 200 && call.Emp != null) SideChannel(call);
                }
            }
            catch (ApiError e) { (status, text) = (e.Status, ErrorBody(e)); }
            catch (Exception e)
            {
                (status, text) = (400, ErrorBody(new ApiError(400, "InvalidContent", e.Message)));
            }
            http.Response.StatusCode = status;
            http.Response.ContentType = "application/json";
            await http.Response.WriteAsync(text);
        }

        static string ErrorBody(ApiError e)
        {
            var body = new JsonObject { ["code"] = e.Code, ["message"] = e.Message };
            if (e.Detail != null) body["detail"] = e.Detail;
            return body.ToJsonString();
        }

        /// <summary>API key, then the client version against the seed's minimum and current versions.</summary>
        void CheckClient(Call c)
        {
            var key = c.Header("api_key");
            if (key == null) throw new ApiError(401, "MissingAPIKeyError", "An API key is required");
            if (!seed["apiKeys"].AsArray().Any(k => string.Equals(k.ToString(), key, StringComparison.OrdinalIgnoreCase)))
                throw new ApiError(401, "InvalidAPIKeyError", "The API key is not valid");
            if (!Version.TryParse(c.Header("client_version") ?? "", out var version)) return;
            var url = seed["upgradeURL"].ToString();
            if (version < Version.Parse(seed["minClientVersion"].ToString()))
                throw new ApiError(400, "ObsoleteClientVersionError", "This version of the app is no longer supported", new JsonObject { ["upgradeURL"] = url });
            if (version < Version.Parse(seed["currentClientVersion"].ToString())) c.Http.Response.Headers["optional_upgrade_url"] = url;
        }

        void Authorize(Call c)
        {
            var domain = c.Header("domain");
            if (domain == null) throw new ApiError(401, "MissingDomainError", "A domain is required");
            var token = c.Header("auth_token");
            if (token == null) throw new ApiError(401, "AuthorizationRequired", "You must sign in first");
            if (!Guid.TryParse(token, out var t) || !tokens.TryGetValue(t, out var emp)) throw new ApiError(401, "AuthtokenNotFound", "You have been signed out. Please sign in again.");
            (c.Emp, c.Org) = employees[emp];
            if (!string.Equals(c.Org["domain"].ToString(), domain, StringComparison.OrdinalIgnoreCase)) throw new ApiError(401, "CustomerMismatchError", "The token does not belong to " + domain);
            if (!B(c.Emp, "active")) throw new ApiError(403, "EmployeeNotActive", "This account has been disabled by your company");
        }

        void SideChannel(Call c)
        {
            c.Http.Response.Headers["server_orgcon_version"] = c.Org["version"].ToString();
            var unread = Unread(c.Emp.Guid());
            if (unread > 0) c.Http.Response.Headers["norrino_info"] = new JsonObject { ["n"] = unread }.ToJsonString();
        }
        #endregion

        #region sign-in and org config
        JsonNode SignIn(Call c)
        {
            var user = S(c.Body, "user")?.Trim() ?? "";
            var password = S(c.Body, "password");
            if (user.Length == 0 || string.IsNullOrEmpty(password)) throw new ApiError(400, "ParameterValidationFailure", "User and password are required");
            // The user is an email address, "phoneID:domain" or a public phone id; one email can belong to several orgs.
            var matches = employees.Values.Where(x =>
                string.Equals(S(x.emp, "emailAddress"), user, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(S(x.emp, "phoneID") + ":" + S(x.org, "domain"), user, StringComparison.OrdinalIgnoreCase) ||
                S(x.emp, "publicPhoneID") == user).Where(x => S(x.emp, "password") == password).ToList();
            if (matches.Count == 0) throw new ApiError(401, "InvalidCredentials", "The user name or password is not correct");
            if (!matches.Any(x => B(x.emp, "active"))) throw new ApiError(403, "EmployeeNotActive", "This account has been disabled by your company");
            var list = new JsonArray();
            foreach (var (emp, org) in matches.Where(x => B(x.emp, "active")))
            {
                var token = Guid.NewGuid();
                tokens[token] = emp.Guid();
                list.Add(new JsonObject { ["authToken"] = token.ToString(), ["organizationConfig"] = OrgCon(emp, org) });
            }
            return new JsonObject { ["orgs"] = list };
        }

        JsonNode RefreshOrg(Call c)
        {
            if (G(c.Body, "employeeGuid") != c.Emp.Guid()) throw new ApiError(403, "PermissionDenied", "Only your own company settings can be refreshed");
            return new JsonObject { ["organizationConfig"] = OrgCon(c.Emp, c.Org) };
        }

        /// <summary>The org config the client caches, computed for one employee from the current state.</summary>
        JsonObject OrgCon(JsonObject emp, JsonObject org)
        {
            var id = emp.Guid();
            var config = org["config"].DeepClone().AsObject();
            foreach (var k in new[] { "version", "customerGuid", "domain", "accessKey", "companyName" }) config[k] = org[k]?.DeepClone();
            config["employee"] = EmployeeJson(emp);
            config["currentState"] = State(id);
            config["availableJobs"] = new JsonArray(org["jobs"].AsArray().Where(j => S(j, "status") == "active").Select(j => j.DeepClone()).ToArray());
            config["availableServiceItems"] = new JsonArray(org["serviceItems"].AsArray().Where(j => S(j, "status") == "active").Select(j => j.DeepClone()).ToArray());
            config["additionalJobs"] = new JsonArray();
            config["additionalServiceItems"] = new JsonArray();
            foreach (var rules in new[] { "jobRules", "serviceItemRules" })
            {
                var mine = config[rules]?[id.ToString()];
                config[rules] = mine == null ? new JsonObject() : new JsonObject { [id.ToString()] = mine.DeepClone() };
            }
            config["managedGroups"] = new JsonArray(Groups(org, id, "managers").Select(g => (JsonNode)new JsonObject
            {
                ["guid"] = g["guid"].DeepClone(), ["name"] = g["name"].DeepClone(), ["description"] = g["description"].DeepClone(),
                ["employees"] = new JsonArray(g["employees"].AsArray().Select(e => (JsonNode)EmployeeJson(employees[G(e, null).Value].emp)).ToArray())
            }).ToArray());
            config["memberOfGroups"] = new JsonArray(Groups(org, id, "employees").Select(g => g["guid"].DeepClone()).ToArray());
            return config;
        }

        JsonObject EmployeeJson(JsonObject emp)
        {
            var json = emp.DeepClone().AsObject();
            json.Remove("password"); json.Remove("active");
            var open = OpenShift(emp.Guid());
            json["clockState"] = open == null ? "clockedOut" : "clockedIn";
            json["clockInRootId"] = open?.RootId ?? 0;
            json["clockInRootGuid"] = open?.Guid.ToString();
            return json;
        }

        static IEnumerable<JsonObject> Groups(JsonObject org, Guid emp, string role) =>
            org["groups"].AsArray().Select(g => g.AsObject()).Where(g => g[role].AsArray().Any(e => G(e, null) == emp));

        /// <summary>The employee's clock state from the open shift; durations are in milliseconds.</summary>
        JsonObject State(Guid emp)
        {
            var open = OpenShift(emp);
            if (open == null) return new JsonObject { ["clockedIn"] = "clockedOut", ["duration"] = LastDuration(emp) };
            return new JsonObject
            {
                ["clockedIn"] = "clockedIn", ["clockInRootGuid"] = open.Guid.ToString(), ["rootId"] = open.RootId,
                ["clockInTime"] = Iso(open.Start), ["currentJobGuid"] = open.Job?.ToString(), ["currentServiceItemGuid"] = open.Item?.ToString(),
                ["duration"] = (long)(DateTimeOffset.UtcNow - open.Start).TotalMilliseconds
            };
        }

        long LastDuration(Guid emp)
        {
            var last = shifts.Where(s => s.Emp == emp && s.End != null && !s.Deleted).OrderBy(s => s.End).LastOrDefault();
            return last == null ? 0 : (long)(last.End.Value - last.Start).TotalMilliseconds;
        }

        Shift OpenShift(Guid emp) => shifts.FirstOrDefault(s => s.Emp == emp && s.Open);

        /// <summary>The employee named by the request: the caller, or one the caller manages.</summary>
        JsonObject Managed(Call c, Guid? emp)
        {
            if (emp == null) throw new ApiError(400, "ParameterValidationFailure", "EmployeeGuid is required for this operation");
            if (emp == c.Emp.Guid()) return c.Emp;
            if (!employees.TryGetValue(emp.Value, out var e) || e.org != c.Org) throw new ApiError(404, "EmployeeNotFoundError", "Employee not found");
            if (!Groups(c.Org, c.Emp.Guid(), "managers").Any(g => g["employees"].AsArray().Any(x => G(x, null) == emp)))
                throw new ApiError(403, "PermissionDenied", "You do not manage this employee");
            return e.emp;
        }
        #endregion

        #region clocking
        JsonNode ClockIn(Call c)
        {
            var emp = Managed(c, G(c.Body, "employeeGuid"));
            Validate(c.Org, c.Body, true);
            Open(emp, c.Body, DateTimeOffset.UtcNow, Guid.NewGuid(), c);
            return new JsonObject { ["currentState"] = State(emp.Guid()) };
        }

        JsonNode ClockOut(Call c)
        {
            var emp = Managed(c, G(c.Body, "employeeGuid"));
            if (OpenShift(emp.Guid()) == null) throw new ApiError(409, "AlreadyClockedOutError", "You are already clocked out");
            // A geofence auto clock-out sends no report or fields, so it skips the form rules.
            if ((I(c.Body, "flags") & 0x8000) == 0) Validate(c.Org, c.Body, false);
            Close(emp.Guid(), c.Body, DateTimeOffset.UtcNow, null, c);
            var state = State(emp.Guid());
            return new JsonObject { ["currentState"] = state };
        }

        /// <summary>The org's clock-in or clock-out rules for job, service item, report, custom fields and blocking geofences.</summary>
        void Validate(JsonObject org, JsonNode req, bool clockIn)
        {
            var config = org["config"];
            if (clockIn)
            {
                var job = G(req, "jobGuid");
                if (job != null && Find(org, "jobs", job) == null) throw new ApiError(404, "JobNotFound", "Job not found");
                if (job == null && S(config, "jobCodeRequiredForClockIn") == "required" && org["jobs"].AsArray().Count > 0)
                    throw new ApiError(400, "ParameterValidationFailure", "Job is required");
                var item = G(req, "serviceItemGuid");
                if (item != null && Find(org, "serviceItems", item) == null) throw new ApiError(404, "ServiceItemNotFoundError", "Service item not found");
                if (item == null && S(config, "serviceItemRequired") == "required" && org["serviceItems"].AsArray().Count > 0)
                    throw new ApiError(400, "ParameterValidationFailure", "Service item is required");
            }
            var report = S(req, "report");
            if (S(config, clockIn ? "reportRequiredForClockIn" : "reportRequiredForClockOut") == "required" && string.IsNullOrEmpty(report))
                throw new ApiError(400, "ParameterValidationFailure", "Report is required");
            if (report != null && report.Length > 65535) throw new ApiError(400, "ParameterValidationFailure", "Report must not exceed 65535 characters");
            var values = Values(req?["customFieldData"]).ToDictionary(v => v.name, v => v.value);
            foreach (var field in config["customFields"].AsArray())
            {
                if (B(field, "deleted") || B(field, "adminOnly") || !B(field, "globalOn") || !B(field, clockIn ? "clockInEnabled" : "clockOutEnabled")) continue;
                string name = S(field, "name"), type = S(field, "type");
                values.TryGetValue(name, out var v);
                var text = S(v, "value") ?? S(v, "listItemValue");
                if (string.IsNullOrEmpty(text))
                {
                    if (!B(field, "globalOptional")) throw new ApiError(400, "ParameterValidationFailure", type == "list" ? $"Field {name} needs a selection" : $"Field {name} requires a value");
                    continue;
                }
                if (type == "number")
                {
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) throw new ApiError(400, "ParameterValidationFailure", $"Field {name} requires a number value only");
                    if (field["minValue"] != null && n < (double)field["minValue"]) throw new ApiError(400, "ParameterValidationFailure", $"Field {name}'s value ({text}) is less than {field["minValue"]}");
                    if (field["maxValue"] != null && n > (double)field["maxValue"]) throw new ApiError(400, "ParameterValidationFailure", $"Field {name}'s value ({text}) is greater than {field["maxValue"]}");
                }
                if (type == "list")
                {
                    var listItem = field["listItems"].AsArray().FirstOrDefault(i => S(i, "code") == text);
                    var listName = S(v, "list_name") ?? S(v, "listItemName");
                    if (listItem == null || (listName != null && listName != S(listItem, "name"))) throw new ApiError(400, "ParameterValidationFailure", $"Field {name}'s selected item name does not match");
                }
            }
            // A position outside a fence whose action at this moment is "block" is refused.
            var gps = req?["gpsData"];
            if (gps != null && req["geofences"] is JsonObject fences)
                foreach (var f in fences)
                    if (S(f.Value, clockIn ? "onClockIn" : "onClockOut") == "block" && f.Value["latitude"] != null &&
                        Distance((double)gps["latitude"], (double)gps["longitude"], (double)f.Value["latitude"], (double)f.Value["longitude"]) > (double)f.Value["radius"])
                        throw new ApiError(400, "ParameterValidationFailure", "You must be inside the required geofence to proceed");
        }

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>Opens a shift for the employee at the given time; the request gives job, service item and clock-in details.</summary>
        Shift Open(JsonObject emp, JsonNode req, DateTimeOffset at, Guid rootGuid, Call c)
        {
            if (OpenShift(emp.Guid()) != null) throw new ApiError(409, "AlreadyClockedInError", $"{Name(emp)} is already clocked in");
            var shift = new Shift { Guid = rootGuid, Emp = emp.Guid(), RootId = ++nextRootId, Job = G(req, "jobGuid"), Item = G(req, "serviceItemGuid"), Start = at, OrigStart = at, Flags = I(req, "flags") };
            shift.In = Details(req, c);
            shifts.Add(shift);
            if (S(req, "deviceToken") != null) registrations[shift.Emp] = new JsonObject { ["registrationId"] = S(req, "deviceToken"), ["pushNotificationsAllowed"] = B(req, "notificationsEnabled") ? "yes" : "no" };
            return shift;
        }

        Shift Close(Guid emp, JsonNode req, DateTimeOffset at, Guid? rootGuid, Call c)
        {
            var shift = rootGuid == null ? OpenShift(emp) : shifts.FirstOrDefault(s => s.Guid == rootGuid && s.Open) ?? OpenShift(emp);
            if (shift == null) throw new ApiError(409, "AlreadyClockedOutError", $"{Name(employees[emp].emp)} is already clocked out");
            if (at < shift.Start) at = shift.Start;
            shift.End = shift.OrigEnd = at;
            shift.Out = Details(req, c);
            shift.Flags |= I(req, "flags");
            return shift;
        }

        /// <summary>Clock event details (method, report, custom field values, device) from a clock request.</summary>
        JsonObject Details(JsonNode req, Call c)
        {
            var fields = new JsonArray();
            foreach (var (name, v) in Values(req?["customFieldData"]))
            {
                var field = c.Org["config"]["customFields"].AsArray().FirstOrDefault(f => S(f, "name") == name);
                var type = S(v, "type") ?? S(field, "type");
                var value = new JsonObject { ["guid"] = S(field, "guid") ?? Guid.Empty.ToString(), ["type"] = type, ["name"] = name };
                var code = S(v, "listItemValue") ?? S(v, "value");
                if (type != "list") value["value"] = code;
                else if (code != null)
                {
                    var item = field?["listItems"]?.AsArray().FirstOrDefault(i => S(i, "code") == code);
                    value["listItemGuid"] = S(item, "guid") ?? Guid.Empty.ToString();
                    value["listItemName"] = S(v, "list_name") ?? S(v, "listItemName") ?? S(item, "name");
                    value["listItemValue"] = long.Parse(code);
                }
                fields.Add(value);
            }
            var details = new JsonObject
            {
                ["method"] = "api", ["customFields"] = fields, ["userAgent"] = "NorriNo/" + c.Header("client_version"),
                ["appVersion"] = c.Header("client_version"), ["device"] = c.Header("device_model"), ["osVersion"] = c.Header("device_os_version"),
                ["appPlatform"] = c.Header("client_platform") switch { "ios" => 10, "windows" => 30, "android" => 40, "blackberry" => 80, _ => 0 }
            };
            if (!string.IsNullOrEmpty(S(req, "report"))) details["report"] = new JsonObject { ["type"] = "text", ["value"] = S(req, "report") };
            if (req?["gpsData"] != null) details["gps"] = req["gpsData"].DeepClone();
            return details;
        }

        /// <summary>Custom field values as sent: an object keyed by field name, or an array of values carrying "name".</summary>
        static IEnumerable<(string name, JsonNode value)> Values(JsonNode data) =>
            data is JsonObject o ? o.Select(p => (p.Key, p.Value)) :
            data is JsonArray a ? a.Select(v => (S(v, "name"), v)) : Enumerable.Empty<(string, JsonNode)>();

        JsonNode GroupStatus(Call c)
        {
            var groups = Groups(c.Org, c.Emp.Guid(), "managers").ToList();
            var one = c.Header("group_guid");
            if (one != null)
            {
                groups = groups.Where(g => G(g, "guid") == Guid.Parse(one)).ToList();
                if (groups.Count == 0) throw new ApiError(404, "GroupNotFoundError", "Group not found");
            }
            var status = new JsonObject();
            foreach (var emp in groups.SelectMany(g => g["employees"].AsArray()).Select(e => G(e, null).Value).Distinct())
            {
                var open = OpenShift(emp);
                var item = new JsonObject { ["status"] = open == null ? "clockedOut" : "clockedIn" };
                if (open != null)
                {
                    if (open.Job != null) item["jobGuid"] = open.Job.ToString();
                    item["clockedInRootId"] = open.RootId; item["clockInRootGuid"] = open.Guid.ToString(); item["clockInTime"] = Iso(open.Start);
                }
                status[emp.ToString()] = item;
            }
            return new JsonObject { ["clockStatus"] = status };
        }

        JsonNode GroupClockIn(Call c)
        {
            Validate(c.Org, c.Body, true);
            var result = new JsonObject();
            foreach (var id in c.Body["employeeGuids"].AsArray().Select(e => G(e, null)))
            {
                Shift shift = null;
                try { var emp = Managed(c, id); if (B(emp, "active")) shift = Open(emp, c.Body, DateTimeOffset.UtcNow, Guid.NewGuid(), c); }
                catch (ApiError) { }
                result[id.ToString()] = new JsonObject { ["clockedIn"] = shift != null, ["clockedInRootId"] = shift?.RootId ?? 0, ["clockedInRootGuid"] = (shift?.Guid ?? Guid.Empty).ToString() };
            }
            return new JsonObject { ["clockedIn"] = result };
        }

        JsonNode GroupClockOut(Call c)
        {
            if ((I(c.Body, "flags") & 0x8000) == 0) Validate(c.Org, c.Body, false);
            var result = new JsonObject();
            foreach (var id in c.Body["employeeGuids"].AsArray().Select(e => G(e, null)))
            {
                bool done = false;
                try { Managed(c, id); Close(id.Value, c.Body, DateTimeOffset.UtcNow, null, c); done = true; }
                catch (ApiError) { }
                result[id.ToString()] = done;
            }
            return new JsonObject { ["clockedOut"] = result };
        }
        #endregion

        #region offline events
        /// <summary>Legacy offline events: each element is applied once (by its guid) at the time it happened.</summary>
        JsonNode AddOfflineEvents(Call c)
        {
            var results = new JsonArray();
            foreach (var element in c.Body["clockEvents"].AsArray())
            {
                var id = G(element, "guid") ?? Guid.NewGuid();
                if (!processedOffline.TryGetValue(id, out var result))
                {
                    result = new JsonObject { ["error"] = null, ["clockEventRootId"] = null };
                    try
                    {
                        Shift shift = null;
                        var inEvent = element["clockInEvent"];
                        var outEvent = element["clockOutEvent"];
                        if (inEvent != null)
                        {
                            var emp = Managed(c, G(inEvent["body"], "employeeGuid") ?? G(inEvent, "employeeGuid"));
                            Validate(c.Org, inEvent["body"], true);
                            shift = Open(emp, inEvent["body"], D(inEvent, "createDate") ?? DateTimeOffset.UtcNow, Guid.NewGuid(), c);
                        }
                        if (outEvent != null)
                            shift = Close(Managed(c, G(outEvent["body"], "employeeGuid") ?? G(outEvent, "employeeGuid")).Guid(), outEvent["body"], D(outEvent, "createDate") ?? DateTimeOffset.UtcNow, shift?.Guid, c);
                        foreach (var gps in element["gpsLocations"]?.AsArray() ?? new JsonArray())
                        {
                            var emp = Managed(c, G(gps, "employeeGuid")).Guid();
                            // A shift opened offline has no root id of the client's: the shift of the positions' time.
                            var target = shift ?? shifts.FirstOrDefault(s => s.RootId == I(gps, "rootId") && s.Emp == emp)
                                ?? shifts.FirstOrDefault(s => s.Emp == emp && !s.Deleted && s.Start <= D(gps, "createDate") && s.End >= D(gps, "createDate")) ?? OpenShift(emp)
                                ?? throw new ApiError(409, "FailedCallingProcedure", "NotClockedIn");
                            foreach (var point in gps["body"].AsArray()) target.Track.Add(point.DeepClone());
                            shift = target;
                        }
                        result["clockEventRootId"] = shift?.RootId;
                    }
                    catch (ApiError e) { result["error"] = e.Message; }
                    processedOffline[id] = result;
                }
                var answer = result.DeepClone().AsObject();
                answer["uniqueId"] = element["uniqueId"].DeepClone();
                results.Add(answer);
            }
            return new JsonObject { ["results"] = results };
        }

        /// <summary>Offline clock events, oldest first: "in" opens the client's rootGuid at createDate, "out" closes it.</summary>
        JsonNode SyncOfflineClockEvents(Call c)
        {
            var errors = new List<string>();
            var touched = new List<Guid>();
            if (c.Body["events"] is not JsonArray { Count: > 0 }) throw new ApiError(400, "ParameterValidationFailure", "At least one offline clock event is required for this operation");
            foreach (var ev in c.Body["events"].AsArray().OrderBy(e => D(e, "createDate")))
            {
                try
                {
                    var emp = Managed(c, G(ev, "employeeGuid"));
                    var at = D(ev, "createDate") ?? DateTimeOffset.UtcNow;
                    var root = G(ev, "rootGuid") ?? Guid.NewGuid();
                    if (!touched.Contains(emp.Guid())) touched.Add(emp.Guid());
                    if (S(ev, "type") == "in")
                    {
                        if (shifts.Any(s => s.Guid == root)) continue;
                        Validate(c.Org, ev, true);
                        Open(emp, ev, at, root, c);
                    }
                    else if (!shifts.Any(s => s.Guid == root && !s.Open)) Close(emp.Guid(), ev, at, root, c);
                }
                catch (ApiError e) { errors.Add(e.Message); }
            }
            var list = new JsonArray();
            foreach (var emp in touched)
            {
                var open = OpenShift(emp);
                list.Add(new JsonObject
                {
                    ["employeeGuid"] = emp.ToString(), ["state"] = open == null ? "clockedOut" : "clockedIn", ["clockInTime"] = open == null ? null : Iso(open.Start),
                    ["rootGuid"] = open?.Guid.ToString(), ["jobGuid"] = open?.Job?.ToString(), ["serviceItemGuid"] = open?.Item?.ToString()
                });
            }
            var payload = new JsonObject { ["employeeStatusList"] = list };
            if (errors.Count > 0) payload["error"] = string.Join("\n", errors);
            return new JsonObject { ["requestID"] = Guid.NewGuid().ToString(), ["payload"] = payload };
        }

        JsonNode Telemetry(Call c)
        {
            if (c.Body["events"] is not JsonArray events || events.Count == 0) throw new ApiError(400, "ParameterValidationFailure", "At least one app telemetry event is required for this operation");
            telemetry.Add(new JsonObject { ["employeeGuid"] = c.Emp.Guid().ToString(), ["events"] = events.DeepClone() });
            return new JsonObject();
        }

        JsonNode UpdatePosition(Call c)
        {
            var emp = Managed(c, Guid.TryParse(c.Header("employee_guid"), out var g) ? g : null);
            var shift = OpenShift(emp.Guid()) ?? throw new ApiError(409, "FailedCallingProcedure", "NotClockedIn");
            foreach (var point in c.Body.AsArray()) shift.Track.Add(point.DeepClone());
            return new JsonObject();
        }

        JsonNode LookupPosition(Call c)
        {
            var customer = G(c.Body, "customerGuid");
            var emp = G(c.Body, "employeeGuid");
            if (emp == null || !employees.TryGetValue(emp.Value, out var e) || G(e.org, "customerGuid") != customer) throw new ApiError(404, "EmployeeNotFoundError", "Employee not found");
            var shift = shifts.FirstOrDefault(s => s.Emp == emp && s.RootId == I(c.Body, "clockEventId")) ?? throw new ApiError(400, "InvalidParameters", "Unknown clock event");
            shift.Lookups[S(c.Body, "gpsId")] = c.Body["location"]?.DeepClone();
            return new JsonObject();
        }

        JsonNode Feedback(Call c)
        {
            var message = S(c.Body, "message");
            if (string.IsNullOrEmpty(message) && (c.Body["logs"] as JsonArray)?.Count is null or 0) throw new ApiError(400, "ParameterValidationFailure", "A message or at least one log entry is required for this operation");
            if (message?.Length > 1000) throw new ApiError(400, "ParameterValidationFailure", "Message must not exceed 1000 characters");
            var entry = c.Body.DeepClone().AsObject();
            entry["domain"] = S(c.Org, "domain"); entry["device"] = c.Header("device_guid");
            feedback.Add(entry);
            return new JsonObject();
        }

        JsonNode Upload(Call c)
        {
            var file = c.Form?.Files.FirstOrDefault() ?? throw new ApiError(400, "InvalidParameters", "A file is required");
            using var data = new MemoryStream();
            file.CopyTo(data);
            uploads.Add((Guid.Parse(c.Form["ClockEventGuid"].ToString()), c.Form["OriginalFileName"].ToString(), c.Form["Description"].ToString(), data.ToArray()));
            return new JsonObject();
        }

        JsonNode Unregister(Call c)
        {
            var id = S(c.Body, "registrationId");
            // The device's one push token is registered for each of its accounts: only the caller's registration goes.
            if (registrations.TryGetValue(c.Emp.Guid(), out var mine) && S(mine, "registrationId") == id) registrations.Remove(c.Emp.Guid());
            return new JsonObject();
        }
        #endregion

        #region clock events
        JsonNode SearchEvents(Call c)
        {
            var period = c.Body["searchPeriod"];
            DateTimeOffset from = D(period, "start").Value, to = D(period, "end").Value;
            if (from >= to) throw new ApiError(400, "ParameterValidationFailure", "Search period start must be before search period end");
            var emps = (c.Body["employeeList"] as JsonArray)?.Select(e => Managed(c, G(e, null)).Guid()).ToList() ?? new List<Guid> { c.Emp.Guid() };
            var jobs = (c.Body["jobList"] as JsonArray)?.Select(j => G(j, null)).ToList();
            var filter = S(c.Body, "activeFilter") ?? "active";
            var found = shifts.Where(s => emps.Contains(s.Emp) && (jobs == null || jobs.Contains(s.Job))
                && (filter == "all" || (filter == "deleted") == s.Deleted)
                && (!s.Open || B(period, "includeInProgressEvents"))
                && S(period, "searchType") switch
                {
                    "inOutTimeInclusive" => s.Start >= from && (s.End ?? s.Start) <= to,
                    "inTimeInclusive" => s.Start >= from && s.Start <= to,
                    _ => s.Start < to && (s.End ?? (s.Open ? DateTimeOffset.MaxValue : s.Start)) >= from // "overlaps"
                });
            return new JsonObject { ["clockEventsList"] = new JsonArray(found.OrderBy(s => s.Start).Select(s => (JsonNode)EventJson(s, c.Org, B(c.Body, "calculateOvertime"))).ToArray()) };
        }

        /// <summary>Creates or edits the listed events for the caller or employees the caller manages; no overlaps allowed.</summary>
        JsonNode SaveEvents(Call c, bool edit)
        {
            var list = c.Body["clockEventsList"].AsArray();
            if (list.Count == 0) throw new ApiError(400, "ParameterValidationFailure", "ClockEvents must contain at least one event");
            var saved = new List<Shift>();
            foreach (var ev in list)
            {
                var emp = Managed(c, G(ev, "employeeGuid"));
                if (emp == c.Emp && !B(emp, "canEditOwnTimesheet")) throw new ApiError(403, "PermissionDenied", "You are not allowed to edit your own timesheet");
                Shift shift;
                if (edit)
                {
                    shift = shifts.FirstOrDefault(s => s.Guid == G(ev, "guid") && s.Emp == emp.Guid()) ?? throw new ApiError(409, "ClockEventOutOfDate", "The clock event no longer exists; refresh and try again");
                    if (shift.TimeGuarded) throw new ApiError(403, "PermissionDenied", "This clock event is locked");
                }
                else shift = new Shift { Guid = Guid.NewGuid(), Emp = emp.Guid(), RootId = ++nextRootId, TimeGuarded = B(ev, "timeGuarded") };
                var method = S(ev["inDetails"], "method") ?? "edit";
                var start = D(ev, "start") ?? DateTimeOffset.UtcNow;
                var end = D(ev, "end");
                int? manual = ev["manualDuration"] == null ? null : I(ev, "manualDuration");
                if (method == "manualEntry")
                {
                    if (manual == null) throw new ApiError(400, "InvalidParameters", "A manual entry needs a duration");
                    start = new DateTimeOffset(start.Year, start.Month, start.Day, 18, 0, 0, TimeSpan.Zero); end = null;
                }
                else if (end == null && !edit) throw new ApiError(400, "InvalidParameters", "A clock event needs an end time");
                if (end < start) throw new ApiError(400, "ParameterValidationFailure", "Clock event start time must not be after end time");
                var job = G(ev, "jobGuid"); var item = G(ev, "serviceItemGuid");
                if (job != null && Find(c.Org, "jobs", job) == null) throw new ApiError(404, "JobNotFound", "Job not found");
                if (item != null && Find(c.Org, "serviceItems", item) == null) throw new ApiError(404, "ServiceItemNotFoundError", "Service item not found");
                var deleted = B(ev, "deleted");
                if (!deleted && manual == null && shifts.Any(s => s != shift && s.Emp == shift.Emp && !s.Deleted && s.ManualDuration == null
                        && s.Start < (end ?? DateTimeOffset.MaxValue) && (s.End ?? DateTimeOffset.MaxValue) > start))
                    throw new ApiError(409, "TimeConflict", "The clock event overlaps another clock event");
                (shift.OrigStart, shift.OrigEnd) = (start, end); // no rounding here: the entered times are the original ones
                if (!edit) shifts.Add(shift);
                (shift.Start, shift.End, shift.ManualDuration, shift.Job, shift.Item, shift.Deleted) = (start, end, manual, job, item, deleted);
                shift.In = ev["inDetails"]?.DeepClone().AsObject() ?? new JsonObject { ["method"] = method };
                shift.Out = ev["outDetails"]?.DeepClone().AsObject() ?? new JsonObject { ["method"] = method };
                if (ev["editReport"] != null) shift.In["editReport"] = ev["editReport"].DeepClone();
                saved.Add(shift);
            }
            return new JsonObject { ["clockEventsList"] = new JsonArray(saved.Select(s => (JsonNode)EventJson(s, c.Org, true)).ToArray()) };
        }

        /// <summary>A stored shift as the client's ClockEvent, with its original punches, minutes and daily overtime (8h, 12h).</summary>
        JsonObject EventJson(Shift s, JsonObject org, bool overtime)
        {
            var job = Find(org, "jobs", s.Job); var item = Find(org, "serviceItems", s.Item);
            var minutes = s.ManualDuration ?? (int)((s.End ?? DateTimeOffset.UtcNow) - s.Start).TotalMinutes;
            var json = new JsonObject
            {
                ["guid"] = s.Guid.ToString(), ["inDetails"] = s.In.DeepClone(), ["employeeGuid"] = s.Emp.ToString(),
                ["jobGuid"] = s.Job?.ToString(), ["jobCode"] = job?["code"]?.DeepClone(), ["jobName"] = job?["name"]?.DeepClone(),
                ["serviceItemGuid"] = s.Item?.ToString(), ["serviceItemCode"] = item?["serviceItemCode"]?.DeepClone(), ["serviceItemName"] = item?["name"]?.DeepClone(),
                ["deleted"] = s.Deleted, ["timeGuarded"] = s.TimeGuarded, ["start"] = Iso(s.Start), ["outDetails"] = s.Out.DeepClone(), ["end"] = s.End == null ? null : Iso(s.End.Value),
                ["originalTime"] = new JsonObject { ["start"] = Iso(s.OrigStart), ["end"] = s.End == null ? null : Iso(s.OrigEnd ?? s.End.Value), ["durationMinutes"] = minutes, ["durationBeforeAdjustments"] = minutes }
            };
            if (s.ManualDuration != null) json["manualDuration"] = s.ManualDuration;
            if (overtime) json["overtime"] = new JsonObject { ["regularMinutes"] = Math.Min(minutes, 480), ["ot1Minutes"] = Math.Clamp(minutes - 480, 0, 240), ["ot2Minutes"] = Math.Max(minutes - 720, 0), ["customOtTypes"] = CustomOt(org, minutes) };
            foreach (var k in json.Where(p => p.Value == null && p.Key != "end").Select(p => p.Key).ToList()) json.Remove(k);
            return json;
        }
        #endregion

        /// <summary>The org's own overtime types (server-side "overtimeTypes", each from its start minute to the next one's), else none.</summary>
        static JsonArray CustomOt(JsonObject org, int minutes)
        {
            var types = (org["overtimeTypes"] as JsonArray)?.ToList() ?? new List<JsonNode>();
            return new JsonArray(types.Select((t, i) => (JsonNode)new JsonObject { ["displayName"] = S(t, "displayName"),
                ["minutes"] = Math.Clamp(Math.Min(minutes, i + 1 < types.Count ? I(types[i + 1], "fromMinutes") : int.MaxValue) - I(t, "fromMinutes"), 0, int.MaxValue) }).ToArray());
        }

        #region notifications
        IEnumerable<JsonObject> Mine(Guid emp) => notifications.Where(n => G(n, "employeeGuid") == emp && !B(n, "deleted"));

        int Unread(Guid emp) => Mine(emp).Count(n => n["readDate"] == null);

        JsonNode QueryNotifications(Call c)
        {
            var page = Mine(c.Emp.Guid()).OrderByDescending(n => D(n, "createDate")).Skip(I(c.Body, "offset")).Take(I(c.Body, "count"));
            return new JsonObject { ["payload"] = new JsonObject { ["notifications"] = new JsonArray(page.Select(n =>
            {
                var copy = n.DeepClone().AsObject(); copy.Remove("employeeGuid"); copy.Remove("deleted"); return (JsonNode)copy;
            }).ToArray()) } };
        }

        JsonNode FlagNotifications(Call c, string flag)
        {
            var ids = c.Body["notificationGuids"]?.AsArray().Select(n => G(n, null)).ToList() ?? new List<Guid?>();
            foreach (var n in Mine(c.Emp.Guid()).Where(n => ids.Contains(G(n, "guid"))).ToList())
                n[flag] = flag == "deleted" ? (JsonNode)true : n[flag]?.DeepClone() ?? Iso(DateTimeOffset.UtcNow);
            return new JsonObject();
        }

        JsonNode ReadNotification(Call c)
        {
            var n = Mine(c.Emp.Guid()).FirstOrDefault(x => G(x, "guid") == G(c.Body, "notificationGuid")) ?? throw new ApiError(404, "InvalidParameters", "Notification not found");
            n["readDate"] ??= Iso(DateTimeOffset.UtcNow);
            return new JsonObject { ["payload"] = new JsonObject { ["unreadCount"] = Unread(c.Emp.Guid()) } };
        }
        #endregion

        #region forms
        JsonNode AddJob(Call c)
        {
            var job = AddItem(c, "jobs", "code", c.Body["code"] == null ? null : S(c.Body, "code"), "Job");
            job["accessControl"] = S(c.Body, "accessControl") ?? "none";
            job["employeeAccessList"] = c.Body["employeeAccessList"]?.DeepClone(); job["groupAccessList"] = c.Body["groupAccessList"]?.DeepClone();
            return job;
        }

        JsonNode AddServiceItem(Call c) => AddItem(c, "serviceItems", "serviceItemCode", S(c.Body, "serviceItemCode"), "Service item");

        /// <summary>Adds a job or service item to the org with the given code or the next free one, and bumps the org version.</summary>
        JsonObject AddItem(Call c, string list, string codeKey, string code, string what)
        {
            if (!B(c.Emp, "canEditJobs")) throw new ApiError(403, "PermissionDenied", $"You are not allowed to add a {what.ToLower()}");
            var name = S(c.Body, "name")?.Trim();
            if (string.IsNullOrEmpty(name)) throw new ApiError(400, "ParameterValidationFailure", $"{what} name is required");
            var items = c.Org[list].AsArray();
            int number;
            if (string.IsNullOrEmpty(code)) number = items.Select(i => I(i, codeKey)).DefaultIfEmpty(0).Max() + 1;
            else if (!int.TryParse(code, out number)) throw new ApiError(400, "ParameterValidationFailure", $"Please enter {what.ToLower()} code number only");
            else if (items.Any(i => I(i, codeKey) == number)) throw new ApiError(409, "ConflictError", $"{what} code {number} is already in use");
            var parent = G(c.Body, "parentGuid");
            if (parent != null && Find(c.Org, list, parent) == null) throw new ApiError(404, list == "jobs" ? "JobNotFound" : "ServiceItemNotFoundError", $"Parent {what.ToLower()} not found");
            var item = new JsonObject
            {
                ["guid"] = Guid.NewGuid().ToString(), [codeKey] = number, ["name"] = name, ["status"] = S(c.Body, "status") ?? "active",
                ["parentGuid"] = parent?.ToString(), ["description"] = S(c.Body, "description") ?? ""
            };
            items.Add(item);
            c.Org["version"] = I(c.Org, "version") + 1;
            var answer = item.DeepClone().AsObject();
            answer["createDate"] = Iso(DateTimeOffset.UtcNow); answer["otExempt"] = B(c.Body, "otExempt");
            return answer;
        }

        static JsonNode Find(JsonObject org, string list, Guid? guid) => guid == null ? null : org[list].AsArray().FirstOrDefault(i => G(i, "guid") == guid);
        #endregion

        #region JSON helpers
        static string S(JsonNode n, string key) => (key == null ? n : n?[key]) is JsonValue v ? v.ToString() : null;
        static Guid? G(JsonNode n, string key) => Guid.TryParse(S(n, key), out var g) ? g : null;
        static bool B(JsonNode n, string key) => n?[key] is JsonValue v && v.TryGetValue<bool>(out var b) && b;
        static int I(JsonNode n, string key) => n?[key] is JsonValue v ? (v.TryGetValue<int>(out var i) ? i : int.TryParse(v.ToString(), out i) ? i : 0) : 0;
        static DateTimeOffset? D(JsonNode n, string key) => DateTimeOffset.TryParse(S(n, key), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : null;
        static string Iso(DateTimeOffset d) => d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        static string Name(JsonObject emp) => S(emp, "firstName") + " " + S(emp, "lastName");
        #endregion
    }

    static class EmployeeExtensions
    {
        public static Guid Guid(this JsonObject emp) => System.Guid.Parse(emp["guid"].ToString());
    }
}
