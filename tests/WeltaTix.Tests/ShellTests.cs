// The flyout menu with route statuses, the service status alert and the intro, through the app as the
// console host starts it, against the rail API stand-in.
using System.Reflection;
using Microsoft.Extensions.Caching.Memory;
using WeltaTix.Host;
using WeltaTix.Session;

namespace WeltaTix.Tests;

public class ShellTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own new data directory under the temp path, so stored state such
    /// as the last opened page starts empty unless a test starts the app twice on the same
    /// directory.
    /// </summary>
    readonly string dataDir = Path.Combine(Path.GetTempPath(), "weltatix-shell-" + Guid.NewGuid());
    /// <summary>
    /// Keeps the status file setting as it was before any test changes it, and Dispose puts it back
    /// so later tests see the same board.
    /// </summary>
    readonly string statusFile = Environment.GetEnvironmentVariable("RAILAPI_STATUS_FILE");

    public void Dispose() => Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", statusFile);

    /// <summary>
    /// Returns the one trimmed screen line that contains the text; Single throws when no line or
    /// more than one line matches, so each assertion also checks that the route appears exactly
    /// once.
    /// </summary>
    static string Line(string screen, string text) =>
        screen.Split(Environment.NewLine).Select(l => l.Trim()).Single(l => l.Contains(text));

    [Fact]
    public void MenuRowsOpenTheirPagesAndCloseTheFlyoutAndTheLastStoredPageShowsOnTheNextStart()
    {
        RailApiStandIn.Start();
        TestApp.StartPastIntro(dataDir);

        // Each pair is a menu row and the title of the page it opens; Station Map's page is titled
        // Liverpool Central. The flyout is opened again on every pass because each tap must close
        // it.
        foreach (var (row, title) in new[] { ("Live Departures", "Stations"), ("Station Map", "Liverpool Central"),
            ("Journey Planner", "Journey Planner"), ("My Journeys", "My Journeys"), ("Help & Support", "Help & Support") })
        {
            HostApp.Do("flyout");
            Assert.StartsWith($"== {title} ==", HostApp.Do("tap " + row));
            Assert.False(Shell.Current.FlyoutIsPresented);
        }

        // Starting again on the same data directory shows the last page opened, which is Help &
        // Support from the final pass of the loop.
        Assert.StartsWith("== Help & Support ==", TestApp.StartPastIntro(dataDir));
    }

    [Fact]
    public void ARouteRowShowsTheNewStatusInItsPlaceOnTheNextOpeningAfterTheBoardChanges()
    {
        RailApiStandIn.Start();
        TestApp.StartPastIntro(dataDir);
        var menu = HostApp.Do("flyout");
        Assert.Equal("[8] Ormskirk - Liverpool Central · Good Service", Line(menu, "Ormskirk"));
        Assert.Equal("[9] Headbolt Lane via Kirkby · Good Service", Line(menu, "Headbolt"));
        HostApp.Do("back");

        // From here on the API serves the disrupted board, but the menu only sees it once its
        // cached statuses are dropped.
        Environment.SetEnvironmentVariable("RAILAPI_STATUS_FILE", "status-disrupted.json");
        HostApp.MauiApp.Services.GetRequiredService<IMemoryCache>().Remove("rainbow"); // as when its two minutes pass
        menu = HostApp.Do("flyout");
        Assert.Equal("[8] Ormskirk - Liverpool Central · No Service", Line(menu, "Ormskirk"));
        // On the changed board the WIRRAL row has no status suffix.
        Assert.Equal("[11] WIRRAL", Line(menu, "WIRRAL"));
        // The number of split lines less one must stay at 15, so the changed statuses replace rows
        // in place and add none.
        Assert.Equal(15, menu.Split(Environment.NewLine).Length - 1);
    }

    [Fact]
    public void WithTheApiStoppedTheMenuStillShowsWithoutRoutesAndTheAppGoesOn()
    {
        // Reads the private static server field by reflection so the test can stop that server and
        // clear the field, leaving the app with no API to reach.
        var server = typeof(RailApiStandIn).GetField("server", BindingFlags.NonPublic | BindingFlags.Static);
        RailApiStandIn.Start();
        ((Microsoft.AspNetCore.Builder.WebApplication)server.GetValue(null)).StopAsync().Wait();
        server.SetValue(null, null);
        // The finally block starts the API again whatever the assertions do, so later tests find
        // it running.
        try
        {
            TestApp.StartPastIntro(dataDir);
            var menu = HostApp.Do("flyout").Split(Environment.NewLine).Select(l => l.Trim()).ToList();
            // Only the five fixed rows remain, numbered from 1, and no route rows are shown.
            Assert.Equal(["== menu ==", "[1] My Journeys", "[2] Live Departures", "[3] Station Map", "[4] Journey Planner", "[5] Help & Support"], menu);
            Assert.StartsWith("== Stations ==", HostApp.Do("tap Live Departures"));
        }
        finally
        {
            RailApiStandIn.Start();
        }
    }

    [Fact]
    public void ARouteWithIncidentsOpensItsFirstIncidentUntilClosedAndARouteWithoutOpensNothing()
    {
        RailApiStandIn.Start();
        TestApp.StartPastIntro(dataDir);
        HostApp.Do("flyout");
        var alert = HostApp.Do("tap West Kirby - Liverpool");
        Assert.StartsWith("== Alert ==", alert);
        // The alert text is the incident's title and detail joined by a middle dot.
        Assert.Contains("Delays between West Kirby and Liverpool in the morning · A signalling fault at Bidston", alert);

        // Closing the alert returns to My Journeys and leaves no modal behind.
        Assert.StartsWith("== My Journeys ==", HostApp.Do("tap close"));
        Assert.Empty(HostApp.Window.Navigation.ModalStack);

        HostApp.Do("flyout");
        // A route without incidents opens nothing, so the screen stays on My Journeys.
        Assert.StartsWith("== My Journeys ==", HostApp.Do("tap New Brighton - Liverpool"));
        Assert.Empty(HostApp.Window.Navigation.ModalStack);
    }

    [Fact]
    public void IntroGoesThroughItsThreePagesToMyJourneysAndIsNotShownAgainInThatRun()
    {
        RailApiStandIn.Start();
        // A new process starts with the intro unseen.
        typeof(SessionHelper).GetField("_userHasSeenIntro", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Starts without skipping the intro, so its first page is shown.
        HostApp.Start(dataDir);

        Assert.StartsWith("== Bramevik ==" + Environment.NewLine + "  Personalised Dashboard", HostApp.Render());
        Assert.Contains("New Feature Info", HostApp.Do("tap Next"));
        Assert.Contains("Live Maps", HostApp.Do("tap Next"));
        Assert.StartsWith("== My Journeys ==", HostApp.Do("tap Next"));

        // A second start in the same process goes straight to My Journeys, because the flag was
        // set when the intro finished.
        HostApp.Start(dataDir);
        Assert.StartsWith("== My Journeys ==", HostApp.Render());
    }
}
