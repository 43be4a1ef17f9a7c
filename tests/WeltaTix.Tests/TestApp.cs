using WeltaTix.Host;

namespace WeltaTix.Tests;

static class TestApp
{
    /// <summary>
    /// Starts the app as the console host does and skips the intro, shown over My Journeys once per
    /// process; the screen then shown.
    /// </summary>
    public static string StartPastIntro(string dataDir)
    {
        HostApp.Start(dataDir);
        var screen = HostApp.Render();
        return screen.StartsWith("== Bramevik ==") ? HostApp.Do("tap Skip") : screen;
    }
}
