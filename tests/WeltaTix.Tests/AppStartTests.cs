// The app started as the console host (stubs/Host) starts it on Android's behalf, against the rail API stand-in.
using WeltaTix.Host;

namespace WeltaTix.Tests;

public class AppStartTests
{
    [Fact]
    public void ShellOpensOnMyJourneysAndItsFlyoutListsTheMenuAndRouteStatuses()
    {
        RailApiStandIn.Start();
        HostApp.Start(Path.Combine(Path.GetTempPath(), "weltatix-start-" + Guid.NewGuid()));

        var screen = HostApp.Render();
        if (screen.StartsWith("== Bramevik ==")) // the intro, shown over My Journeys once per process
            screen = HostApp.Do("tap Skip");
        Assert.StartsWith("== My Journeys ==", screen);

        var menu = HostApp.Do("flyout").Split(Environment.NewLine).Select(line => line.Trim()).ToList();
        Assert.Equal("== menu ==", menu[0]);
        Assert.Equal(["[1] My Journeys", "[2] Live Departures", "[3] Station Map", "[4] Journey Planner", "[5] Help & Support"], menu[1..6]);
        Assert.Contains(menu, line => line.EndsWith("West Kirby - Liverpool · Minor Disruption"));
    }
}
