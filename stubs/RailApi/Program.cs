// Rail API server stand-in: the operator's server, on the framework's own server (start with --urls http://127.0.0.1:PORT).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using RailApi;

RailApiServer.Create(args).Run();

namespace RailApi
{
    public record AlertRecord(int Id, int DaysOfWeek, long StartTime, long EndTime, string Updated, string StartCRS, string EndCRS)
    {
        /// <summary>The device's notification token (userdeviceid) the alert was saved with.</summary>
        [JsonIgnore] public string Device { get; init; }
    }

    /// <summary>What devices and users sent: alerts per instance id and problem reports.</summary>
    public class RailApiState
    {
        int lastAlertId;
        public ConcurrentDictionary<string, List<AlertRecord>> Alerts { get; } = new();
        public ConcurrentQueue<Dictionary<string, string>> Reports { get; } = new();
        public int NextAlertId() => Interlocked.Increment(ref lastAlertId);
    }

    public static class RailApiServer
    {
        static readonly JsonSerializerOptions Read = new() { IncludeFields = true };

        /// <summary>
        /// Data comes from the RailApiData folder beside the program. RAILAPI_STATUS_FILE (environment, read on
        /// every request, or --RAILAPI_STATUS_FILE=) names the status file, relative to that folder or absolute:
        /// status.json unless set, e.g. status-disrupted.json.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton<RailApiState>();
            var app = builder.Build();

            var dataDir = Path.Combine(AppContext.BaseDirectory, "RailApiData");
            T Load<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataDir, file)), Read);
            var timetable = Load<TimetableData>("timetable.json");
            var stations = Load<Dictionary<string, JsonElement[]>>("stations.json")
                .ToDictionary(kv => kv.Key, kv => (kv.Value[0].GetString(), kv.Value[1].GetDouble(), kv.Value[2].GetDouble()));
            Network Net() => new(timetable, stations, Load<StatusData>(
                Environment.GetEnvironmentVariable("RAILAPI_STATUS_FILE") ?? app.Configuration["RAILAPI_STATUS_FILE"] ?? "status.json"));
            string MsDate(DateTime t) => $"/Date({new DateTimeOffset(t).ToUnixTimeMilliseconds()})/";
            var state = app.Services.GetRequiredService<RailApiState>();
            const string svc = "/BramevikService.svc";

            app.MapGet(svc + "/GetPagedDepartureBoard", (string stationCRScode, int? timeOffset_mins) =>
            {
                var net = Net();
                if (stationCRScode == null || !stations.ContainsKey(stationCRScode)) return Results.NotFound();
                var closure = net.Closure(stationCRScode);
                var from = DateTime.Now.AddMinutes(timeOffset_mins ?? 0);
                var departures = net.Departures(stationCRScode, from, closure != null ? 0 : 10).Select(d => new
                {
                    DestinationCRS = d.Train.Terminus,
                    OriginCRS = d.Train.Stops[0].Crs,
                    ServiceId = d.Train.Id,
                    ScheduledDeparture = d.Train.Sched(d.Index).ToString("HH:mm"),
                    ActualDeparture = d.Train.ActualText(d.Index),
                    d.Train.Stops[d.Index].Platform,
                    IsBus = false,
                }).ToList();
                return Results.Json(new { closure?.BannerImage, closure?.BannerUrl, IsClosed = closure != null, Departures = departures, Updated = MsDate(DateTime.Now) });
            });

            app.MapGet(svc + "/GetTrainProgress", (string trainId) =>
            {
                var train = Net().FindTrain(trainId);
                if (train == null) return Results.NotFound();
                return Results.Json(train.Stops.Select((s, i) => new
                {
                    StationCrs = s.Crs,
                    ScheduledArrival = train.Sched(i).ToString("HH:mm"),
                    ScheduledDeparture = train.Sched(i).ToString("HH:mm"),
                    ActualArrival = train.ActualText(i),
                    ActualDeparture = train.ActualText(i),
                    HeadingCrs = train.Terminus,
                }));
            });

            app.MapGet(svc + "/GetJourneyPlanner", (string originCrs, string destinationCrs, string departureTime, string arrivalTime) =>
            {
                if (originCrs == null || destinationCrs == null || !stations.ContainsKey(originCrs) || !stations.ContainsKey(destinationCrs)
                    || !DateTime.TryParseExact(departureTime ?? arrivalTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                    return Results.BadRequest();
                var net = Net();
                var journeys = net.Journeys(originCrs, destinationCrs, time, departureTime != null, 4);
                var fares = Fares(net.Distance(originCrs, destinationCrs));
                var switchOff = timetable.SwitchOffs.FirstOrDefault(s => journeys.SelectMany(j => j).Any(l => s.Routes.Contains(l.Train.Route.Id)
                    && l.Arrive.TimeOfDay >= Train.Clock(s.From) && l.Depart.TimeOfDay <= Train.Clock(s.To)));
                string Status(Network.Leg l) => l.Train.Cancelled ? "CANCELLED" : l.Train.Actual(l.To) != l.Train.Sched(l.To) ? "DELAYED" : "ONTIME";
                return Results.Json(new
                {
                    OriginCRS = originCrs,
                    DestinationCRS = destinationCrs,
                    IncludesSwitchOff = switchOff != null,
                    SwitchOffMessage = switchOff?.Message,
                    Depart = time.Ticks,
                    Journeys = journeys.Select(j => new
                    {
                        CheapestFare = fares.Min(f => f.Amount),
                        Fares = fares,
                        HasProblem = j.Any(l => Status(l) != "ONTIME"),
                        Status = j.Any(l => Status(l) == "CANCELLED") ? "CANCELLED" : j.Any(l => Status(l) == "DELAYED") ? "DELAYED" : "NORMAL",
                        Legs = j.Select(l => new
                        {
                            OriginCRS = l.Train.Stops[l.From].Crs,
                            DestinationCRS = l.Train.Stops[l.To].Crs,
                            DepartSch = l.Depart.Ticks,
                            DepartAct = l.Train.Actual(l.From).Ticks,
                            ArrivalSch = l.Arrive.Ticks,
                            ArrivalAct = l.Train.Actual(l.To).Ticks,
                            Operator = timetable.Operator,
                            TransportMode = "TRAIN",
                            TrainHeading = l.Train.Terminus,
                            Status = Status(l),
                        }),
                    }),
                });
            });

            app.MapGet(svc + "/GetRainbowBoard", () => Results.Json(new
            {
                Routes = Net().Status.Routes.Select(r => new
                {
                    RouteName = timetable.Routes.First(t => t.Id == r.RouteId).Name,
                    r.RouteId,
                    StatusName = r.StatusId switch { 0 => "Good Service", 1 => "Minor Disruption", <= 4 => "Major Disruption", 5 => "Planned Engineering", _ => "No Service" },
                    StatusId = r.StatusId.ToString(CultureInfo.InvariantCulture),
                    Incidents = r.Incidents.Select(i => new
                    {
                        i.RemoteId,
                        i.Summary,
                        i.Description,
                        Timestamp = DateTime.Now.AddMinutes(-i.MinutesAgo).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        i.Type,
                    }),
                }),
            }));

            app.MapGet(svc + "/GetBanners2", () => Results.Text(File.ReadAllText(Path.Combine(dataDir, "banners.json")), "application/json"));

            app.MapPost(svc + "/GetAlerts", (JsonElement body) =>
            {
                Console.WriteLine($"GetAlerts instance={Str(body, "instanceId")} device={Str(body, "userdeviceid")} version={Str(body, "version")}");
                return Results.Json(state.Alerts.TryGetValue(Str(body, "instanceId") ?? "", out var list) ? list.ToList() : []);
            });

            app.MapPost(svc + "/SaveAlert", (JsonElement body) =>
            {
                var instance = Str(body, "instanceId");
                if (string.IsNullOrEmpty(instance) || !TimeSpan.TryParse(Str(body, "start"), CultureInfo.InvariantCulture, out var start)
                    || !TimeSpan.TryParse(Str(body, "end"), CultureInfo.InvariantCulture, out var end))
                    return Results.BadRequest();
                var id = body.GetProperty("alertId").GetInt32();
                var list = state.Alerts.GetOrAdd(instance, _ => []);
                lock (list)
                {
                    var index = list.FindIndex(a => a.Id == id);
                    if (id != 0 && index < 0) return Results.Json(false);
                    var alert = new AlertRecord(id == 0 ? state.NextAlertId() : id, body.GetProperty("days").GetInt32(), start.Ticks, end.Ticks,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Str(body, "startingCRS"), Str(body, "endingCRS")) { Device = Str(body, "userdeviceid") };
                    if (index < 0) list.Add(alert); else list[index] = alert;
                    Console.WriteLine($"SaveAlert instance={instance} device={Str(body, "userdeviceid")} type={body.GetProperty("devicetype")} " +
                        $"alert={alert.Id} days={alert.DaysOfWeek} {start:hh\\:mm}-{end:hh\\:mm} {alert.StartCRS}->{alert.EndCRS}");
                }
                return Results.Json(true);
            });

            app.MapPost(svc + "/GetIncidents", (JsonElement body) =>
                Results.Json(Load<List<IncidentData>>("incidents.json").Select(i => new { i.Description, Sent = MsDate(DateTime.Now.AddMinutes(-i.MinutesAgo)) })));

            app.MapPost("/admin/ProblemReport/ReportIssue", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (string.IsNullOrWhiteSpace(form["message"])) return Results.BadRequest("message is required");
                var report = new[] { "problem_uid", "station", "name", "email", "nocontact", "message", "imagedata" }.ToDictionary(k => k, k => form[k].ToString());
                state.Reports.Enqueue(report);
                Console.WriteLine($"ReportIssue uid={report["problem_uid"]} station={report["station"]} name={report["name"]} email={report["email"]} " +
                    $"nocontact={report["nocontact"]} image={report["imagedata"].Length} chars message={report["message"]}");
                return Results.Ok();
            }).DisableAntiforgery();

            return app;
        }

        static string Str(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        /// <summary>Fares priced from the straight-line distance; season tickets as multiples of the day return.</summary>
        static List<Fare> Fares(double km)
        {
            double Round(double x) => Math.Round(x * 10, MidpointRounding.AwayFromZero) / 10;
            var single = Round(1.7 + 0.11 * km);
            var ret = Round(single * 1.45);
            var list = new List<Fare> { new("Anytime Day Single", single, 0, "Valid on the day of travel"), new("Anytime Day Return", ret, Round(2 * single - ret), "Return on the same day") };
            foreach (var (name, multiple, trips, info) in new[] { ("Bramevik Weekly", 4.0, 5, "Unlimited travel for 7 days"), ("Bramevik Monthly", 15.0, 21, "Unlimited travel for a calendar month"),
                ("Bramevik School Term", 46.0, 65, "For students in full-time education, valid for a school term"), ("Bramevik Annual", 170.0, 260, "Unlimited travel for a year") })
                list.Add(new(name, Round(ret * multiple), Round(ret * trips - Round(ret * multiple)), info));
            return list;
        }

        record Fare(string Description, double Amount, double Saving, string Info);
    }
}
