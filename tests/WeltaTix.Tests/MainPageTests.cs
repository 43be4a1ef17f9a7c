// The My Journeys dashboard, through the app as the console host starts it, against the rail API stand-in.
using System.Text.RegularExpressions;
using WeltaTix.Host;
using WeltaTix.Models;
using WeltaTix.Services;

namespace WeltaTix.Tests;

/// <summary>
/// Each test sets the location and permission variables through StartWith; Dispose restores the
/// values captured when the instance was created.
/// </summary>
public class MainPageTests : IDisposable
{
    /// <summary>
    /// Given to the app as the device location; it must make Liverpool Central the nearest station,
    /// which the banner assert checks.
    /// </summary>
    const string AtLiverpoolCentral = "53.4048,-2.9794";
    readonly string dataDir = Path.Combine(Path.GetTempPath(), "weltatix-main-" + Guid.NewGuid());
    readonly string location = Environment.GetEnvironmentVariable("WELTATIX_LOCATION");
    readonly string permissions = Environment.GetEnvironmentVariable("WELTATIX_PERMISSIONS");

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("WELTATIX_LOCATION", location);
        Environment.SetEnvironmentVariable("WELTATIX_PERMISSIONS", permissions);
    }

    /// <summary>Saves the destinations as a returning user has them, then starts the app on My Journeys.</summary>
    string StartWith(params DestinationModel[] destinations)
    {
        // The device is installed into the data directory before saving, so the app later started
        // from that directory finds these destinations as a returning user's.
        RailApiStandIn.Start();
        Environment.SetEnvironmentVariable("WELTATIX_LOCATION", AtLiverpoolCentral);
        Environment.SetEnvironmentVariable("WELTATIX_PERMISSIONS", "granted");
        Host.Device.Install(dataDir);
        var saved = new MyJourneysService(null);
        // Each save is waited on in turn, so every destination is stored before the app starts.
        foreach (var destination in destinations) saved.Save(destination).Wait();

        return TestApp.StartPastIntro(dataDir);
    }

    /// <summary>The lines drawn under a destination's heading, up to the next item.</summary>
    static List<string> Under(string screen, string heading) =>
        screen.Split(Environment.NewLine).SkipWhile(l => l.Trim() != "- " + heading).Skip(1)
            .TakeWhile(l => l.StartsWith("      ")).Select(l => l.Trim()).ToList();

    [Fact]
    public void BannersNearestStationAndASavedDestinationsNextTrainsFromThere()
    {
        // A single Work destination at CTR, to be listed with trains from the nearest station.
        var screen = StartWith(new DestinationModel { Type = DestinationType.Work, Crs = "CTR" });

        Assert.Contains("Delays between West Kirby and Liverpool in the morning", screen);
        Assert.Contains("(image days-out.png)", screen);
        Assert.Matches(@"Next train \d\d:\d\d to ", screen);
        Assert.Contains("Liverpool Central · NORTHERN · WIRRAL", screen);
        // Trains under a heading are the six-space-indented lines, each an item number, a
        // description and a time.
        var trains = Under(screen, "Work · Chester");
        Assert.NotEmpty(trains);
        Assert.All(trains, t => Assert.Matches(@"^\[\d+\] .* · \d\d:\d\d$", t));

        // Taps the first train by its item number, which must open its journey details from
        // Liverpool Central to Chester.
        var details = HostApp.Do("tap " + Regex.Match(trains[0], @"\d+").Value);
        Assert.StartsWith("== Journey Details ==", details);
        Assert.Contains("Liverpool Central" + Environment.NewLine + "  to" + Environment.NewLine + "  Chester", details);
    }

    [Fact]
    public void DestinationAtTheNearestStationIsAlreadyThereUnlessItsTrainsStartElsewhere()
    {
        // Both destinations are at LVC; Gran overrides the nearest station with a location
        // elsewhere.
        var screen = StartWith(
            new DestinationModel { Type = DestinationType.Other, Name = "Town", Crs = "LVC" },
            new DestinationModel { Type = DestinationType.Other, Name = "Gran", Crs = "LVC", OverrideNearest = true, OverrideLocation = new Location(53.3727, -3.1836) });

        // Town is at the nearest station, so it shows "already there" and lists no trains.
        Assert.Contains("- Town · Liverpool Central · You're already there!", screen);
        Assert.Empty(Under(screen, "Town · Liverpool Central · You're already there!"));
        // Gran's trains start from its own location, so trains are listed under it.
        Assert.NotEmpty(Under(screen, "Gran · Liverpool Central"));
    }
}
