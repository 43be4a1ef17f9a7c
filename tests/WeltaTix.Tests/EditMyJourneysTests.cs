// Edit My Journeys and a destination, through the app as the console host starts it, against the rail API stand-in.
using Plugin.Firebase.CloudMessaging;
using WeltaTix.Host;
using WeltaTix.Models;

namespace WeltaTix.Tests;

public class EditMyJourneysTests
{
    readonly RailApi.RailApiState server = RailApiStandIn.Start();
    readonly string dataDir = Path.Combine(Path.GetTempPath(), "weltatix-edit-" + Guid.NewGuid());

    /// <summary>
    /// Starts a fresh app on this instance's data directory and returns the My Journeys editing
    /// screen. The second test calling it reopens the app on the same directory, so it acts as a
    /// restart that keeps what was saved.
    /// </summary>
    string Open()
    {
        TestApp.StartPastIntro(dataDir);
        return HostApp.Do("go EditMyJourneysPage");
    }

    /// <summary>
    /// Runs the add flow step by step (Add, destination type, Station row, station name) and
    /// returns the screen shown after Save, so a caller can check the saved row or an error.
    /// </summary>
    static string Add(string type, string station)
    {
        foreach (var action in new[] { "tap Add", "tap " + type, "tap Station", "tap " + station }) HostApp.Do(action);
        return HostApp.Do("tap Save");
    }

    List<RailApi.AlertRecord> SavedAlerts() => server.Alerts[Preferences.Default.Get<string>("device_id", null)];

    [Fact]
    public async Task HomeAndWorkGetOneAlertPairAndADayTappedAfterARestartIsSavedWithTheToken()
    {
        Open();
        Add("Home", "Hoylake");
        Add("Work", "Moorfields");
        HostApp.Do("back");
        // Reopening the page after going back must show the evening alert time; together with the
        // count below, a Home and Work pair yields exactly two alerts.
        Assert.Contains("16:00", HostApp.Do("go EditMyJourneysPage"));
        Assert.Equal(2, SavedAlerts().Count);

        // Without a work destination no alert is created, so only the page's load can give SaveAlert the token.
        HostApp.Do("swipe Work");
        // Open restarts the app, so the 07:00 morning alert must still be listed after the restart
        // before Saturday is tapped.
        Assert.Contains("07:00", Open());
        HostApp.Do("tap Sat");

        var morning = SavedAlerts().Single(a => a.StartCRS == "HYK");
        Assert.Equal((int)(AlertDays.Weekdays | AlertDays.Saturday), morning.DaysOfWeek);
        Assert.Equal(await CrossFirebaseCloudMessaging.Current.GetTokenAsync(), morning.Device);
    }

    [Fact]
    public void DestinationIsAddedEditedAndDeletedWithoutTouchingAnotherAtTheSameStation()
    {
        Open();
        Add("Home", "Moorfields");
        Add("Work", "Moorfields");
        HostApp.Do("tap Home");
        HostApp.Do("tap Other");
        HostApp.Do("type Name Gym");
        Assert.Contains("Gym · Moorfields", HostApp.Do("tap Save"));

        // Deleting Work at Moorfields must leave the Gym entry, which was edited from Home at the
        // same station, on screen.
        var screen = HostApp.Do("swipe Work");

        Assert.Contains("Gym · Moorfields", screen);
        Assert.DoesNotContain("Work · Moorfields", screen);
    }

    [Fact]
    public void SavingWithoutAStationSaysSoAndKeepsThePageOpen()
    {
        Open();
        HostApp.Do("tap Add");

        Assert.Contains("[alert] Error: Please select a station", HostApp.Do("tap Save"));
        Assert.StartsWith("== My Destination ==", HostApp.Do("answer yes"));
    }
}
