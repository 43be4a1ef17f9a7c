// Live departures and train progress, through the app as the console host starts it, against the rail API stand-in.
using System.Reflection;
using System.Text.RegularExpressions;
using WeltaTix.Host;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using WeltaTix.ViewModels;
using WeltaTix.Views.Templates.TrainProgress;

namespace WeltaTix.Tests;

public class DeparturesTests : IDisposable
{
    readonly string location = Environment.GetEnvironmentVariable("WELTATIX_LOCATION");

    public DeparturesTests()
    {
        RailApiStandIn.Start();
        Environment.SetEnvironmentVariable("WELTATIX_LOCATION", "53.4048,-2.9794"); // at Liverpool Central
        TestApp.StartPastIntro(Path.Combine(Path.GetTempPath(), "weltatix-departures-" + Guid.NewGuid()));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("WELTATIX_LOCATION", location);
        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", null);
    }

    /// <summary>
    /// Opens the stations page, filters it by the search text and taps the station, returning the
    /// rendered departure board.
    /// </summary>
    static string Departures(string search, string station)
    {
        HostApp.Do("go //StationsPage");
        HostApp.Do("search " + search);
        return HostApp.Do("tap " + station);
    }

    /// <summary>
    /// Collects the HH:mm after each "Platform N · " in board order. The pattern allows only a
    /// one-digit platform number.
    /// </summary>
    static List<TimeSpan> Times(string board) =>
        Regex.Matches(board, @"Platform \d · (\d\d:\d\d) ·").Select(m => TimeSpan.Parse(m.Groups[1].Value)).ToList();

    /// <summary>Minutes from now to a time of day on the 24-hour clock.</summary>
    static double Ahead(TimeSpan time) => ((time - DateTime.Now.TimeOfDay).TotalMinutes + 24 * 60 + 1) % (24 * 60);

    /// <summary>
    /// Console.Out is swapped only for the one action, so the host's printed lines such as "[maps]"
    /// or "[browser]" can be checked. The finally block restores the old writer even if the action
    /// throws.
    /// </summary>
    static string Printed(string action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { HostApp.Do(action); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>
    /// The average of the tick counts, using integer division, so an odd total rounds down by one
    /// tick.
    /// </summary>
    static DateTime Middle(DateTime a, DateTime b) => new((a.Ticks + b.Ticks) / 2);

    [Fact]
    public void BoardShowsTrainsAnHourEitherWayFacilitiesDirectionsAndAClosedStationsBanner()
    {
        var board = Departures("hamilton", "Hamilton Square");
        Assert.Contains("- WIRRAL", board);
        Assert.Contains("Updated just now", board);
        Assert.Matches(@"\] Liverpool Central · Platform 1 · \d\d:\d\d · On time", board);
        // Adding a full day and one minute before the modulo in Ahead wraps times past midnight.
        // For example, at 23:55 a 00:05 train gives -1430 + 1441 = 11 minutes. The extra minute
        // keeps a train shown at the current minute at about 0 rather than near 1439.
        Assert.InRange(Ahead(Times(board)[0]), 0, 15);
        // Later asks for the board an hour ahead, so its first train must fall 60 to 75 minutes
        // away. Earlier on the next line must bring it back under 15.
        Assert.InRange(Ahead(Times(HostApp.Do("tap Later"))[0]), 60, 75);
        Assert.InRange(Ahead(Times(HostApp.Do("tap Earlier"))[0]), 0, 15);

        var facilities = HostApp.Do("tap Station facilities").Split(Environment.NewLine).Select(l => l.Trim()).Where(l => l.StartsWith("- "));
        Assert.Equal(["- Help Point", "- CCTV", "- Induction Loop", "- Shelter", "- Real Time Information", "- Ticket Machines", "- Lifts"], facilities);
        HostApp.Do("tap Close");
        // The distance label is found by its "n.n km" text, and tapping it prints the maps request
        // with the station's coordinates.
        Assert.Contains("[maps] 53.3947,-3.0137 Hamilton Square", Printed("tap " + Regex.Match(board, @"\d+\.\d km").Value));

        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", "status-disrupted.json");
        HostApp.Do("tap Choose station");
        HostApp.Do("search fazak");
        Assert.DoesNotContain("Live Departures", HostApp.Do("tap Fazakerley"));
        Assert.Contains("[browser] https://rail-app.example/news/fazakerley-closed", Printed("tap (ImageButton)"));
    }

    [Fact]
    public void WhenTheApiFailsTheBoardKeepsItsTrainsAndAnotherStationSaysSo()
    {
        ((IWindow)HostApp.Window).FrameChanged(new Rect(0, 0, 412, 915)); // the board slides by the phone's width
        var board = Departures("hamilton", "Hamilton Square");

        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", "missing.json");
        var later = HostApp.Do("tap Later");
        Assert.Equal(Times(board), Times(later));
        Assert.DoesNotContain("Updating...", later);
        Assert.Equal(0, Screen.CurrentPage().FindByName<VisualElement>("departuresList").TranslationX);
        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", null);
        Assert.InRange(Ahead(Times(HostApp.Do("tap Later"))[0]), 60, 75);

        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", "missing.json");
        HostApp.Do("tap Choose station");
        HostApp.Do("search hoylake");
        // Hoylake has no earlier board to keep, so the failure surfaces as an alert instead.
        Assert.Contains("[alert] Bramevik: There was an error loading the departures information.", HostApp.Do("tap Hoylake"));
    }

    [Fact]
    public void DepartureOpensItsTrainProgressWithTheRiverTunnelAndTheCurrentStop()
    {
        Departures("hamilton", "Hamilton Square");
        var screen = HostApp.Do("tap Liverpool Central").Split(Environment.NewLine).Select(l => l.Trim()).ToList();

        Assert.Equal(["== Train Progress ==", "Liverpool Central", "WIRRAL"], screen[..3]);
        var stops = screen.Where(l => l.StartsWith("- ")).Select(l => l[2..].Split(" · ")[0]).ToList();
        // The tunnel row named River Mersey must come directly after Hamilton Square, with James
        // Street after it.
        Assert.Equal(stops.IndexOf("Hamilton Square") + 1, stops.IndexOf("River Mersey"));
        Assert.Equal("James Street", stops[stops.IndexOf("River Mersey") + 1]);
        Assert.Equal("Liverpool Central", stops[^1]);

        var page = Screen.CurrentPage();
        var calling = ((TrainProgressViewModel)page.BindingContext).DepartureModel.Calling.ToList();
        var train = page.FindByName<Image>("trainIcon");
        // The current stop is the single calling point whose screen line ends with "Current stop:
        // name)".
        var current = calling.Single(c => screen.Any(l => l.EndsWith($"Current stop: {c.Name})")));
        Assert.True(train.IsVisible);
        Assert.False(current.IsPassed);
        // Every calling point before the current one must be marked passed. OfType leaves out
        // tunnel rows, which are not TrainProgressModel.
        var passed = calling.TakeWhile(c => c != current).OfType<TrainProgressModel>().ToList();
        Assert.All(passed, c => Assert.True(c.IsPassed));
        HostApp.Wait(1.5);
        var timer = typeof(TrainProgressModel).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance);
        // After a 1.5 second wait, each passed stop's private dispatcher timer, read by
        // reflection, must have stopped.
        Assert.All(passed, c => Assert.False(((IDispatcherTimer)timer.GetValue(c)).IsRunning));
        var rows = page.FindByName<VerticalStackLayout>("progressStack").Children.OfType<View>().ToList();
        // The tunnel row must use the bridge template, and every station row must use the template
        // with a description.
        Assert.IsType<TrainProgressBridgeTemplate>(rows.Single(r => r.BindingContext is TunnelModel));
        Assert.All(rows.Where(r => r.BindingContext is TrainProgressModel), r => Assert.IsType<TrainProgressWithDescriptionTemplate>(r));
    }

    [Fact]
    public async Task ATrainWhoseStationsShareTwoLinesIsShownOnTheFirst()
    {
        var stations = HostApp.MauiApp.Services.GetRequiredService<StationsService>();
        var parkway = await stations.GetStationByCrs("LPY");
        // The departure is built by hand from the two CRS codes, with no API call, so only the
        // line lookup is tested. Its two stations share two lines, and the first one, NORTHERN,
        // must be chosen.
        var departure = new DepartureModel { OriginCRS = "HBL", DestinationCRS = "HNX", ActualDeparture = "On time" };
        await stations.PopulateDepartures(parkway, new StationStatus { Departures = [departure], Updated = DateTime.Now });
        Assert.Equal("NORTHERN", departure.LineModel.Name);
    }

    [Fact]
    public async Task CallingPointsGetSectionTimesAndATunnelOnlyWhereTheRouteCrossesTheRiver()
    {
        var stations = HostApp.MauiApp.Services.GetRequiredService<StationsService>();
        async Task<List<ITrainProgressModel>> Calling(string crs, string destination)
        {
            var station = await stations.GetStationByCrs(crs);
            // Loads the station's live board at offset 0, takes the first departure to the given
            // destination and fills in its calling points.
            await stations.PopulateDepartures(station, await stations.GetStationStatus(crs, 0));
            var departure = station.LiveDepartures.First(d => d.DestinationCRS == destination);
            await stations.PopulateCalling(departure);
            return departure.Calling.ToList();
        }

        var wirral = await Calling("BKQ", "LVC");
        var northern = await Calling("SDL", "SOP");

        var tunnel = Assert.Single(wirral.OfType<TunnelModel>());
        var at = wirral.IndexOf(tunnel);
        // The stop before the tunnel is on the Wirral and the stop after it is not. The tunnel's
        // own time is the midpoint of those two stops.
        Assert.Equal((true, false), (((TrainProgressModel)wirral[at - 1]).OnWirral, ((TrainProgressModel)wirral[at + 1]).OnWirral));
        Assert.Equal(Middle(wirral[at - 1].StopTime, wirral[at + 1].StopTime), tunnel.StopTime);
        Assert.Empty(northern.OfType<TunnelModel>());
        foreach (var calling in new[] { wirral, northern })
        {
            // Sections tile the journey: the first starts at its own stop time and the last ends
            // at its own. Each inner boundary is the midpoint between neighbouring stops, so stops
            // at 10:00 and 10:04 share a boundary at 10:02.
            Assert.Equal(calling[0].StopTime, calling[0].SectionStart);
            Assert.Equal(calling[^1].StopTime, calling[^1].SectionEnd);
            for (var n = 1; n < calling.Count; n++)
            {
                Assert.True(calling[n].StopTime > calling[n - 1].StopTime);
                Assert.Equal(Middle(calling[n - 1].StopTime, calling[n].StopTime), calling[n].SectionStart);
                Assert.Equal(calling[n].SectionStart, calling[n - 1].SectionEnd);
            }
        }
    }
}
