// The stations list and the station picker, through the app as the console host starts it, against the rail API stand-in.
using WeltaTix.Host;

namespace WeltaTix.Tests;

public class StationsTests : IDisposable
{
    /// <summary>
    /// Saved so that Dispose can restore the location that the constructor overrides.
    /// </summary>
    readonly string location = Environment.GetEnvironmentVariable("WELTATIX_LOCATION");

    public StationsTests()
    {
        RailApiStandIn.Start();
        Environment.SetEnvironmentVariable("WELTATIX_LOCATION", "53.4048,-2.9794"); // at Liverpool Central
        // Each test gets a new data directory, so no recent stations carry over between tests.
        TestApp.StartPastIntro(Path.Combine(Path.GetTempPath(), "weltatix-stations-" + Guid.NewGuid()));
    }

    public void Dispose() => Environment.SetEnvironmentVariable("WELTATIX_LOCATION", location);

    /// <summary>The rows under a heading of the stations page, up to the next heading.</summary>
    static List<string> Section(string screen, string heading)
    {
        var lines = screen.Split(Environment.NewLine).Select(l => l.Trim()).ToList();
        // Takes the lines after the heading while they start with '[' and cuts off the bracketed
        // number and the space after it, so "[3] Moorfields · 775 m" becomes "Moorfields · 775 m".
        // If the heading is missing, IndexOf returns -1 and the scan starts at the first line.
        return lines.Skip(lines.IndexOf(heading) + 1).TakeWhile(l => l.StartsWith('[')).Select(l => l[(l.IndexOf(']') + 2)..]).ToList();
    }

    [Fact]
    public void ListsNearestAllAndSearchedStationsAndTheChosenOneOpensItsDeparturesAndBecomesRecent()
    {
        var screen = HostApp.Do("go //StationsPage");
        // With a new data directory there are no recent stations yet, so no Recent section is
        // shown.
        Assert.DoesNotContain("Recent", screen);
        // The three nearest stations are ordered by distance from the location set in the
        // constructor.
        Assert.Equal(["Liverpool Central · 43 m", "Liverpool Lime Street · 315 m", "Moorfields · 775 m"], Section(screen, "Nearest"));
        var all = Section(screen, "A-Z");
        Assert.Equal(69, all.Count);
        // The A-Z list must already be in ordinal order, so sorting it changes nothing.
        Assert.Equal(all.Order(StringComparer.Ordinal), all);
        Assert.DoesNotContain("Runcorn", all);

        // After a search, the search field line is the heading the results follow, so the rows
        // under it are the matches.
        Assert.Equal(["Port Sunlight", "Southport", "Ellesmere Port"], Section(HostApp.Do("search port"), "[1] search \"Search\" = \"port\""));
        Assert.StartsWith("== Port Sunlight ==", HostApp.Do("tap Port Sunlight"));
        HostApp.Do("back");
        HostApp.Do("go //StationsPage");
        HostApp.Do("tap Southport");
        HostApp.Do("back");

        screen = HostApp.Do("search");
        // Recent lists the latest pick first, and a search with no text brings back the full list.
        Assert.Equal(["Southport", "Port Sunlight"], Section(screen, "Recent"));
        Assert.Equal(69, Section(screen, "A-Z").Count);
    }

    [Fact]
    public void PickerGivesBackTheChosenStationAndNothingWhenClosed()
    {
        HostApp.Do("go //StationsPage");
        Assert.StartsWith("== Liverpool Central ==", HostApp.Do("tap Liverpool Central"));

        // Choose station opens the picker with a Close toolbar item.
        Assert.Contains("(toolbar) Close", HostApp.Do("tap Choose station"));
        // Closing the picker gives back nothing, so the same station's page stays.
        Assert.StartsWith("== Liverpool Central ==", HostApp.Do("tap Close"));

        HostApp.Do("tap Choose station");
        HostApp.Do("search sandhills");
        var screen = HostApp.Do("tap Sandhills");
        Assert.StartsWith("== Sandhills ==", screen);
        Assert.Contains("Southport · Platform 1 ·", screen);
        // Picking a station closes the picker, leaving no modal open.
        Assert.Empty(HostApp.Window.Navigation.ModalStack);
    }
}
