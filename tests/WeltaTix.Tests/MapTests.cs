// The station map with line status, through the app as the console host starts it, against the rail API stand-in.
using System.Text.RegularExpressions;
using WeltaTix.Host;
using WeltaTix.ViewModels;
using MapView = Microsoft.Maui.Controls.Maps.Map;

namespace WeltaTix.Tests;

public class MapTests : IDisposable
{
    public MapTests() => RailApiStandIn.Start();

    public void Dispose() => Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", null);

    /// <summary>
    /// The status file is set before the app starts, so the map's line statuses come from it; null
    /// leaves the variable unset.
    /// </summary>
    static string OpenMap(string statusFile)
    {
        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", statusFile);
        TestApp.StartPastIntro(Path.Combine(Path.GetTempPath(), "weltatix-map-" + Guid.NewGuid()));
        return HostApp.Do("go //MapPage");
    }

    /// <summary>
    /// Each data string gives every section's status line colour as hex without '#', or "-" for
    /// transparent.
    /// </summary>
    [Theory]
    // Sections in LineStatusViewModel.MapSections order: West Kirby, New Brighton, Birkenhead North, Loop, Hooton,
    // Chester, Ellesmere Port, Southport, Ormskirk, Headbolt Lane, Hunts Cross, Kirkdale, Central.
    [InlineData("status.json", "E39D0D,-,E39D0D,8C2BD6,8C2BD6,8C2BD6,-,-,-,-,-,-,-")]
    [InlineData("status-disrupted.json", "E39D0D,-,E39D0D,8C2BD6,8C2BD6,8C2BD6,-,A62829,8C2BD6,E39D0D,A62829,8C2BD6,8C2BD6")]
    public void EachSectionIsDrawnInItsLineColourUnderTheWorstStatusOfItsRoutes(string statusFile, string statusColours)
    {
        var screen = OpenMap(statusFile);

        // The map must show 69 station pins.
        Assert.Equal(69, Regex.Matches(screen, @"\] pin ").Count);
        var page = Screen.CurrentPage();
        var sections = ((MapViewModel)page.BindingContext).LineStatusViewModel.MapSections;
        // "-" becomes transparent; any other value gets '#' in front, so "E39D0D" becomes #E39D0D.
        var expected = statusColours.Split(',').Select(c => c == "-" ? Colors.Transparent : Color.FromArgb("#" + c)).ToList();
        Assert.Equal(expected, sections.Select(s => s.StatusLine.StrokeColor));

        var elements = page.FindByName<MapView>("map").MapElements;
        // The map's elements are, for each section in order, its status line, spacer and
        // foreground line.
        Assert.Equal(sections.SelectMany(s => new[] { s.StatusLine, s.Spacer, s.ForegroundLine }), elements);
        Assert.All(sections, s =>
        {
            Assert.Equal(s.Color, s.ForegroundLine.StrokeColor);
            // Strictly decreasing widths keep the status colour showing as an outer band around
            // the line colour.
            Assert.True(s.StatusLine.StrokeWidth > s.Spacer.StrokeWidth && s.Spacer.StrokeWidth > s.ForegroundLine.StrokeWidth);
            // The status line has one point for each of the section's locations.
            Assert.Equal(s.Locations.Count, s.StatusLine.Geopath.Count);
        });
    }

    [Fact]
    public void ChoosingAPinMovesTheMapToItAndShowsItsDeparturesUntilTheMapIsTapped()
    {
        OpenMap(null);

        // Choosing the Chester pin must centre the map at Chester's coordinates and show its
        // departures.
        var screen = HostApp.Do("tap pin Chester");
        Assert.StartsWith("== Chester ==", screen);
        Assert.Contains("(map at 53.1967,-2.8796 ", screen);
        Assert.Matches(@"\] Liverpool Central · Platform 1 · \d\d:\d\d · On time", screen);
        var first = TimeSpan.Parse(Regex.Match(screen, @"Platform 1 · (\d\d:\d\d)").Groups[1].Value);
        var later = TimeSpan.Parse(Regex.Match(HostApp.Do("tap Later"), @"Platform 1 · (\d\d:\d\d)").Groups[1].Value);
        // Later moves the board on by an hour; adding a day before the modulo handles midnight, so
        // 23:30 to 00:30 gives (−1380 + 1440) % 1440 = 60.
        Assert.Equal(60, ((later - first).TotalMinutes + 24 * 60) % (24 * 60));

        // Tapping the map elsewhere hides the departures, and choosing the pin again brings them
        // back.
        Assert.DoesNotContain("Live Departures", HostApp.Do("map 53.3,-2.9"));
        Assert.Contains("Live Departures", HostApp.Do("tap pin Chester"));
    }
}
