// Journey planner, journey options and details, through the app as the console host starts it, against the rail API stand-in.
using System.Globalization;
using System.Text.RegularExpressions;
using WeltaTix.Host;
using WeltaTix.Models;
using WeltaTix.Services;
using WeltaTix.ViewModels;

namespace WeltaTix.Tests;

public class JourneyPlannerTests : IDisposable
{
    public JourneyPlannerTests()
    {
        RailApiStandIn.Start();
        TestApp.StartPastIntro(Path.Combine(Path.GetTempPath(), "weltatix-planner-" + Guid.NewGuid()));
        HostApp.Do("go //JourneyPlannerPage");
    }

    public void Dispose() => Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", null);

    /// <summary>
    /// Taps a station row, searches, then taps the matching result; the returned screen shows the
    /// row filled in.
    /// </summary>
    static string Choose(string row, string search, string station)
    {
        HostApp.Do("tap " + row);
        HostApp.Do("search " + search);
        return HostApp.Do("tap " + station);
    }

    /// <summary>
    /// Fills From and To, then runs any extra actions (date, time, Return or Arriving toggles)
    /// before Search; it returns either the options screen or an alert.
    /// </summary>
    static string Plan(string from, string to, params string[] actions)
    {
        Choose("From", from, from);
        Choose("To", to, to);
        foreach (var action in actions) HostApp.Do(action);
        return HostApp.Do("tap Search");
    }

    /// <summary>The journey option rows: departure, arrival, duration, changes.</summary>
    static List<string[]> Options(string screen) =>
        Regex.Matches(screen, @"\] (\d\d:\d\d) · [^·]+ · (\d\d:\d\d) · [^·]+ · ([^·]+) · ([^·]+) · From")
            .Select(m => m.Groups.Values.Skip(1).Select(g => g.Value).ToArray()).ToList();

    /// <summary>
    /// Tomorrow's date in the form the host's date action takes, for example 2 days from now minus
    /// one.
    /// </summary>
    static string Tomorrow => DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

    /// <summary>
    /// Parses an en-GB money string with a pound sign and thousands separators, so "£1,234.50"
    /// gives 1234.5.
    /// </summary>
    static double Money(string text) => double.Parse(text, NumberStyles.Currency, CultureInfo.GetCultureInfo("en-GB"));

    [Fact]
    public void SearchAsksForBothStationsATimeNotPassedAndAReturnAfterTheDeparture()
    {
        // Searching with no stations chosen is refused before any other check.
        Assert.Contains("[alert] Oops: You must choose a departure and destination station first.", HostApp.Do("tap Search"));
        HostApp.Do("answer yes");

        // A time ten minutes ago today, written as H:mm without a leading zero, must be rejected
        // as already passed.
        Assert.Contains("[alert] Oops: Your departure time has already passed.",
            Plan("Hoylake", "Moorfields", $"time Departing {DateTime.Now.AddMinutes(-10):H:mm}"));
        HostApp.Do("answer yes");

        // The departure is moved to tomorrow at 12:00 with a return at 11:00, so only the
        // return-before-departure check can fail.
        HostApp.Do($"date Departing {Tomorrow}");
        HostApp.Do("time Departing 12:00");
        HostApp.Do("tap Return");
        HostApp.Do("time Return 11:00");
        Assert.Contains("[alert] Oops: Your return time must be after your departure time.", HostApp.Do("tap Search"));
        var screen = HostApp.Do("answer yes");
        Assert.StartsWith("== Journey Planner ==", screen);
        // A failed search must not add a recent journey row; "From · To ·" marks those rows.
        Assert.DoesNotContain("From · To ·", screen);
    }

    [Fact]
    public async Task RecentJourneysKeepFiveNewestFirstWithoutRepeatsAndOneIsPlannedAgainFromTheList()
    {
        // Three searches are made, the third repeating the first, so the list must hold two
        // entries with the repeated one first.
        Plan("Hoylake", "Moorfields", $"date Departing {Tomorrow}", "time Departing 12:00");
        HostApp.Do("back");
        Plan("Southport", "Sandhills", "tap Arriving");
        HostApp.Do("back");
        // Switches back from Arriving, which the second search turned on.
        HostApp.Do("tap Departing");
        Plan("Hoylake", "Moorfields");
        var screen = HostApp.Do("back");

        // Group 2 holds the station pair and time text of each recent row.
        var recent = Regex.Matches(screen, @"\] From · To · (Departing|Arriving) · (.+)").Select(m => m.Groups[2].Value).ToList();
        Assert.Equal(2, recent.Count);
        Assert.StartsWith("Hoylake · Moorfields · ", recent[0]);
        Assert.StartsWith("Southport · Sandhills · ", recent[1]);

        // Tapping a recent row plans that journey again and opens its options.
        var options = HostApp.Do("tap Southport · Sandhills");
        Assert.Contains("Southport" + Environment.NewLine + "  to" + Environment.NewLine + "  Sandhills", options);
        Assert.NotEmpty(Options(options));
        // After planning again from the list, that journey moves to the top.
        Assert.StartsWith("Southport · Sandhills · ", Regex.Match(HostApp.Do("back"), @"\] From · To · \w+ · (.+)").Groups[1].Value);

        // The planner service is taken from the app's own container to add six entries directly;
        // only five are kept, newest first, so the first one added drops off.
        var planner = HostApp.MauiApp.Services.GetRequiredService<JourneyPlannerService>();
        foreach (var crs in new[] { "HYK", "WKI", "MEO", "MNR", "LSW", "MRT" })
            planner.AddRecent(crs, "LVC", DateTime.Today.AddHours(20), null, true);
        Assert.Equal(["MRT", "LSW", "MNR", "MEO", "WKI"], (await planner.GetRecent()).Select(r => r.FromCrs));
    }

    [Fact]
    public void AReturnShowsDirectOptionsBothWaysAndLaterMovesOnlyTheReturnOnByAnHour()
    {
        // A return is planned, so the screen carries an outward list and then a return list, each
        // after a "Return" line.
        var screen = Plan("Liverpool Central", "Southport", $"date Departing {Tomorrow}", "time Departing 9:00", "tap Return", "time Return 17:00");

        var sections = screen.Split("Return" + Environment.NewLine);
        // The last two parts of the split are the outward options ([^2]) and the return options
        // ([^1]).
        var outward = Options(sections[^2]);
        var back = Options(sections[^1]);
        Assert.Equal(4, outward.Count);
        Assert.All(outward.Concat(back), o => Assert.Equal(("45 mins", "direct"), (o[2], o[3])));
        // The first outward train leaves between 09:00 and 09:30, and the first return train
        // between 17:00 and 17:30.
        Assert.InRange(TimeSpan.Parse(outward[0][0]), TimeSpan.FromHours(9), TimeSpan.Parse("09:30"));
        Assert.InRange(TimeSpan.Parse(back[0][0]), TimeSpan.FromHours(17), TimeSpan.Parse("17:30"));

        // After tapping item 8, the first four rows must still be the same outward times.
        var later = HostApp.Do("tap 8");
        Assert.Equal(outward.Select(o => o[0]), Options(later).Take(4).Select(o => o[0]));
        // The fifth row, the first return option, now leaves between 18:00 and 18:30, an hour
        // after the 17:00 window.
        Assert.InRange(TimeSpan.Parse(Options(later)[4][0]), TimeSpan.FromHours(18), TimeSpan.Parse("18:30"));

        // The details opened from the fifth row are of a return leg, from Southport to Liverpool
        // Central.
        var details = HostApp.Do("tap " + Options(later)[4][0]);
        Assert.Contains("Southport" + Environment.NewLine + "  to" + Environment.NewLine + "  Liverpool Central", details);
        Assert.Matches(@"- Southport · 18:\d\d · [^·]+ · Bramevik train to \w[^·]* · Liverpool Central · ", details);
    }

    [Fact]
    public void AOneChangeJourneyShowsItsLegsTheChangeAndFaresWithSeasonTicketSavings()
    {
        var options = Options(Plan("Hoylake", "Chester", $"date Departing {Tomorrow}", "time Departing 12:00"));
        // Every option on this route has exactly one change.
        Assert.All(options, o => Assert.Equal("1 change", o[3]));

        // Item 3 is taken as the first option, since its legs are matched against options[0]
        // below.
        var details = HostApp.Do("tap 3");
        var legs = details.Split(Environment.NewLine).Where(l => l.Contains(" · Bramevik train to ")).ToList();
        Assert.Equal(2, legs.Count);
        // The first leg ends at Hamilton Square with the change there and the connection time in
        // minutes; the second leg runs from there to Chester and arrives at the option's arrival
        // time.
        Assert.Matches(@"^\s*- Hoylake · " + options[0][0] + @" · [^·]+ · Bramevik train to Liverpool Central · Hamilton Square · .* · Change at Hamilton Square · \d+ mins$", legs[0]);
        Assert.Matches(@"^\s*- Hamilton Square · .* · Bramevik train to Chester · Chester · " + options[0][1] + " · [^·]+$", legs[1]);

        var dayReturn = Money(Regex.Match(details, @"Anytime Day Return · (£[\d.,]+)").Groups[1].Value);
        var seasons = Regex.Matches(details, @"- (Bramevik [\w ]+) · (£[\d.,]+) · Save (£[\d.,]+) based on (\d+) return trips").ToList();
        Assert.Equal(["Bramevik Weekly", "Bramevik Monthly", "Bramevik School Term", "Bramevik Annual"], seasons.Select(s => s.Groups[1].Value));
        Assert.Equal([5, 21, 65, 260], seasons.Select(s => int.Parse(s.Groups[4].Value)));
        // Each saving is day return × trips − season price, rounded to pence; for example £5.00 ×
        // 5 − £20.00 = £5.00.
        Assert.All(seasons, s => Assert.Equal(Math.Round(dayReturn * int.Parse(s.Groups[4].Value) - Money(s.Groups[2].Value), 2), Money(s.Groups[3].Value)));
        // Day tickets themselves carry no saving line.
        Assert.DoesNotMatch(@"Anytime Day \w+ · £[\d.]+ · Save", details);
    }

    [Fact]
    public async Task DetailsOfALegWhoseStationsShareNoLineAndOfFaresWithoutAReturnShowNoLineColourAndNoSavings()
    {
        var stations = HostApp.MauiApp.Services.GetRequiredService<StationsService>();
        // A leg is built by hand from stations looked up by code, with no journey search, so the
        // details view model alone decides the line and the savings.
        var leg = new JourneyLegModel { Origin = await stations.GetStationByCrs("LIV"), Destination = await stations.GetStationByCrs("LPY"), HeadingStation = await stations.GetStationByCrs("RUN") };
        var fares = new List<FareModel> { new() { Description = "Anytime Day Single", Amount = 4.9 }, new() { Description = "Bramevik Weekly", Amount = 28.4 } };
        // Applying the query attributes is what sets the leg's Line and each fare's SaveSummary,
        // which the asserts then read.
        HostApp.MauiApp.Services.GetRequiredService<JourneyOptionsDetailsViewModel>().ApplyQueryAttributes(new Dictionary<string, object>
        {
            { "JourneyOption", new JourneyOptionModel { Legs = [leg], Fares = fares } }, { "From", leg.Origin }, { "To", leg.Destination }
        });

        // With no line shared by the stations, the leg falls back to a line named "TRAIN".
        Assert.Equal("TRAIN", leg.Line.Name);
        // Without a day return fare there is nothing to base savings on, so no fare gets summary
        // spans.
        Assert.All(fares, f => Assert.Empty(f.SaveSummary.Spans));
    }

    [Fact]
    public void OptionsSayWhenThePlanIncludesASwitchOffAndWhenItCannotBeMade()
    {
        // A 22:40 departure comes after the 22:30 switch-off, so the notice is shown and options
        // are still listed.
        var screen = Plan("Hooton", "Chester", $"date Departing {Tomorrow}", "time Departing 22:40");
        Assert.Contains("Engineering works: the power is switched off between Hooton and Chester after 22:30", screen);
        Assert.NotEmpty(Options(screen));

        // Pointing the status file at a missing file makes the next planning request fail.
        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", "missing.json");
        screen = HostApp.Do("tap Later");
        Assert.Contains("There was an error planning your journey. Please try again.", screen);
        // On failure the switch-off notice goes, and the error and "no options" messages are shown
        // instead.
        Assert.DoesNotContain("Engineering works", screen);
        Assert.Contains("No options found for that journey", screen);
    }

    [Fact]
    public async Task HeadingOfALoopTrainBoundBackToTheWirralIsCorrectedToLiverpoolCentralAndOthersAreKept()
    {
        var planner = HostApp.MauiApp.Services.GetRequiredService<JourneyPlannerService>();

        // Some legs of this journey carry a raw heading other than LVC, yet every leg's heading
        // station is set to LVC.
        var loop = (await planner.GetJourneyPlanner("LIV", "LVC", DateTime.Today.AddDays(1).AddHours(12), true)).Journeys.SelectMany(j => j.Legs).ToList();
        Assert.Contains(loop, l => l.TrainHeading != "LVC");
        Assert.All(loop, l => Assert.Equal("LVC", l.HeadingStation.CrsCode));

        var chester = (await planner.GetJourneyPlanner("BKQ", "CTR", DateTime.Today.AddDays(1).AddHours(12), true)).Journeys.SelectMany(j => j.Legs).ToList();
        // On this route the raw heading and the heading station stay the same.
        Assert.All(chester, l => Assert.Equal(("CTR", "CTR"), (l.TrainHeading, l.HeadingStation.CrsCode)));
    }
}
