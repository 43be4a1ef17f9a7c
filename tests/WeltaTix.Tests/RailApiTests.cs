// The app's services against the rail API server stand-in (stubs/RailApi), started in-process on a free loopback port.
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Plugin.Firebase.CloudMessaging;
using WeltaTix.Models;
using WeltaTix.Services;

namespace WeltaTix.Tests;

public static class RailApiStandIn
{
    /// <summary>
    /// Serialises Start so that test classes running in parallel create only one server.
    /// </summary>
    static readonly object gate = new();
    static Microsoft.AspNetCore.Builder.WebApplication server;

    public static string Url { get; private set; }

    /// <summary>RemoteAPIService reads WELTATIX_API_URL once, so the address is fixed before any test runs.</summary>
    [ModuleInitializer]
    internal static void PickUrl()
    {
        // Port 0 lets the operating system choose a free port; the listener is stopped at once so
        // the server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Environment.SetEnvironmentVariable("WELTATIX_API_URL", Url);
    }

    public static RailApi.RailApiState Start()
    {
        lock (gate)
        {
            // Only the first call creates and starts the server; later calls reuse it.
            if (server == null)
            {
                server = RailApi.RailApiServer.Create(["--urls", Url]);
                // Blocks until the server is listening, so the first request from a test cannot
                // arrive too early.
                server.StartAsync().GetAwaiter().GetResult();
            }
            // Returns the state object from the server's container, the same one on every call,
            // which holds alerts and reports across all tests.
            return server.Services.GetRequiredService<RailApi.RailApiState>();
        }
    }
}

public class RailApiTests
{
    /// <summary>
    /// One data directory per test process, shared by every test in this class.
    /// </summary>
    static readonly string DataDir = Path.Combine(Path.GetTempPath(), "weltatix-railapi-tests-" + Environment.ProcessId);
    readonly RailApi.RailApiState server;
    readonly RemoteAPIService api;
    readonly StationsService stations;

    public RailApiTests()
    {
        server = RailApiStandIn.Start();
        Host.Device.Install(DataDir);
        // Makes the host's main loop the current dispatcher; ??= creates an Application only if
        // none exists yet.
        DispatcherProvider.SetCurrent(Host.Loop.Main);
        Application.Current ??= new Application();
        api = new RemoteAPIService(new HttpClient());
        stations = new StationsService(api, new MemoryCache(new MemoryCacheOptions()));
    }

    RainbowBoardService RainbowBoard() =>
        new(api, new MemoryCache(new MemoryCacheOptions()), new NotificationsService(api, stations, new MyJourneysService(stations)));

    [Fact]
    public async Task DepartureBoardListsTheNextTrainsWithStationNamesAndLines()
    {
        var central = await stations.GetStationByCrs("LVC");
        // The second argument is an offset in minutes: 0 for now at Liverpool Central, 60 for an
        // hour on at Hamilton Square.
        await stations.PopulateDepartures(central, await stations.GetStationStatus("LVC", 0));
        var hamiltonSquare = await stations.GetStationByCrs("BKQ");
        await stations.PopulateDepartures(hamiltonSquare, await stations.GetStationStatus("BKQ", 60));

        Assert.Equal(10, central.LiveDepartures.Count);
        Assert.Equal(["N", "W"], central.LiveDepartures.Select(d => d.Line).Distinct().Order());
        Assert.Contains(central.LiveDepartures, d => d.Name == "Hunts Cross" || d.Name == "Southport");
        Assert.All(hamiltonSquare.LiveDepartures, d => Assert.Equal("W", d.Line));
        Assert.Contains(hamiltonSquare.LiveDepartures, d => d.Name == "Liverpool Central");
        // The first train an hour on is not before that hour (on the 24-hour clock, as the board shows it).
        var wait = (TimeSpan.Parse(hamiltonSquare.LiveDepartures[0].ScheduledDeparture) - DateTime.Now.AddMinutes(60).TimeOfDay).TotalMinutes;
        // Adding a day plus one minute before the modulo gives a value from 0 to 1439 with a
        // minute's slack. For example, a departure at 00:05 against a target of 23:58 gives (−1433
        // + 1441) % 1440 = 8.
        Assert.InRange((wait + 24 * 60 + 1) % (24 * 60), 0, 12 * 60);
    }

    [Fact]
    public async Task TrainProgressOfAWirralTrainPassesUnderTheRiver()
    {
        var status = await stations.GetStationStatus("BKQ", 0);
        var station = await stations.GetStationByCrs("BKQ");
        await stations.PopulateDepartures(station, status);
        var toLiverpool = station.LiveDepartures.First(d => d.DestinationCRS == "LVC");

        // Fills the chosen departure's calling points, which the name checks below read.
        await stations.PopulateCalling(toLiverpool);

        var names = toLiverpool.Calling.Select(c => c.Name).ToList();
        Assert.Equal("Liverpool Central", names[^1]);
        // River Mersey must come straight after Hamilton Square and straight before James Street.
        Assert.Equal(names.IndexOf("Hamilton Square") + 1, names.IndexOf("River Mersey"));
        Assert.Equal(names.IndexOf("River Mersey") + 1, names.IndexOf("James Street"));
    }

    [Fact]
    public async Task JourneyPlansAreDirectOnOneLineAndChangeBetweenLines()
    {
        var planner = new JourneyPlannerService(api, stations, new MemoryCache(new MemoryCacheOptions()));
        var tomorrow = DateTime.Today.AddDays(1);

        // The last argument is true for "departing at" and false for "arriving by", as the time
        // checks below show.
        var wirralToSouthport = await planner.GetJourneyPlanner("WKI", "SOP", tomorrow.AddHours(10), true);
        var toWestKirby = await planner.GetJourneyPlanner("BKQ", "WKI", tomorrow.AddHours(18), false);

        Assert.NotEmpty(wirralToSouthport.Journeys);
        Assert.All(wirralToSouthport.Journeys, j =>
        {
            Assert.Equal("1 change", j.Changes);
            Assert.Equal(j.Legs[0].Destination.CrsCode, j.Legs[1].Origin.CrsCode);
            Assert.Equal("Southport", j.LastLeg.Destination.Name);
            // A "departing at" plan must not leave before 10:00, and an "arriving by" plan must
            // arrive by 18:00.
            Assert.True(j.FirstLeg.DepartSch >= tomorrow.AddHours(10));
        });
        Assert.NotEmpty(toWestKirby.Journeys);
        Assert.All(toWestKirby.Journeys, j =>
        {
            Assert.Equal("direct", j.Changes);
            Assert.Equal("West Kirby", j.FirstLeg.HeadingStation.Name);
            Assert.True(j.LastLeg.ArrivalSch <= tomorrow.AddHours(18));
        });
        var option = toWestKirby.Journeys[0];
        // Fills the savings of the first option's fares; the weekly fare gets three summary spans.
        planner.PopulateFareSavings(option);
        Assert.Contains(option.Fares, f => f.Description == "Bramevik Weekly" && f.SaveSummary.Spans.Count == 3);
    }

    [Fact]
    public async Task RouteStatusesFollowTheStatusFileInUse()
    {
        var normal = await RainbowBoard().GetLineRouteStatus();
        // The status file is switched only between the two calls, and finally clears it even if
        // the call throws, so later tests read the default file.
        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", "status-disrupted.json");
        List<LineModelWithStatus> disrupted;
        try { disrupted = await RainbowBoard().GetLineRouteStatus(); }
        finally { Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", null); }

        Assert.Equal(["NORTHERN", "WIRRAL"], normal.Select(l => l.Name).Order());
        Assert.All(normal, l => Assert.Equal(4, l.Routes.Count));
        Assert.All(normal.Single(l => l.Name == "NORTHERN").Routes, r => Assert.Equal("0", r.StatusId));
        // Under the disrupted file, route 401 reports No Service with at least one incident.
        var ormskirk = disrupted.SelectMany(l => l.Routes).Single(r => r.RouteId == "401");
        Assert.Equal(("6", "No Service"), (ormskirk.StatusId, ormskirk.StatusName));
        Assert.NotEmpty(ormskirk.Incidents);
    }

    [Fact]
    public async Task BannersJoinUserIncidentsRouteIncidentsAndPromotions()
    {
        var banners = await RainbowBoard().GetAlertBanners();

        // The first banner is a user incident marked "Alert: ", with route incidents and
        // promotions after it; PROMO-23 is left out.
        Assert.StartsWith("Alert: ", banners[0].Title);
        Assert.Contains(banners, b => b.RemoteId == "INC-2041");
        Assert.Contains(banners, b => b.RemoteId == "PROMO-21");
        Assert.DoesNotContain(banners, b => b.RemoteId == "PROMO-23");
    }

    [Fact]
    public async Task AlertsForHomeAndWorkAreSavedWithTheDeviceTokenAndCanBeChanged()
    {
        var journeys = new MyJourneysService(stations);
        var notifications = new NotificationsService(api, stations, journeys);
        // Home and Work are saved, so two alerts are made, the morning one running from home to
        // work at 07:00.
        await journeys.Save(new DestinationModel { Type = DestinationType.Home, Crs = "BKQ", Station = await stations.GetStationByCrs("BKQ") });
        await journeys.Save(new DestinationModel { Type = DestinationType.Work, Crs = "MRF", Station = await stations.GetStationByCrs("MRF") });

        var alerts = await notifications.GetNotifications(true);
        var morning = alerts.Single(a => a.StartCRS == "BKQ" && a.EndCRS == "MRF");
        // Saturday is turned on and saved, and reading again must show it added to the weekdays.
        morning.OnSat = true;
        await notifications.SaveAlert(morning);
        var again = await notifications.GetNotifications(true);

        Assert.Equal(2, alerts.Count);
        Assert.Equal(TimeSpan.FromHours(7), morning.StartTime);
        Assert.Equal("Hamilton Square", morning.StartStation.Name);
        Assert.Equal(AlertDays.Weekdays | AlertDays.Saturday, again.Single(a => a.Id == morning.Id).DaysOfWeek);
        Assert.Equal(2, again.Count);
        var token = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
        Assert.All(server.Alerts.Values.SelectMany(a => a), a => Assert.Equal(token, a.Device));
    }

    [Fact]
    public async Task ProblemReportIsSentAndOneWithoutAMessageIsRefused()
    {
        // The report carries an empty image string.
        var report = new ProblemReport { UniqueId = Guid.NewGuid().ToString(), Station = "Moorfields", Name = "Ann", Email = "ann@example.org", Message = "The lift is out of order", ImageData = "" };

        Assert.True(await api.PostProblemReport(report));
        Assert.Contains(server.Reports, r => r["problem_uid"] == report.UniqueId && r["message"] == report.Message);
        // With the message emptied, the post throws ApiException rather than returning false.
        report.Message = "";
        await Assert.ThrowsAsync<ApiException>(() => api.PostProblemReport(report));
    }
}
