// Help and support, report a problem and the rating prompt, through the app as the console host starts
// it, against the rail API stand-in.
using Plugin.Maui.AppRating;
using WeltaTix.Host;

namespace WeltaTix.Tests;

public class HelpAndSupportTests : IDisposable
{
    readonly string dataDir = Path.Combine(Path.GetTempPath(), "weltatix-help-" + Guid.NewGuid());
    readonly string photo = Environment.GetEnvironmentVariable("WELTATIX_PHOTO");
    readonly RailApi.RailApiState server;

    public HelpAndSupportTests()
    {
        server = RailApiStandIn.Start();
        TestApp.StartPastIntro(dataDir);
    }

    public void Dispose() => Environment.SetEnvironmentVariable("WELTATIX_PHOTO", photo);

    [Fact]
    public void AReportWithStationAndPhotoReachesTheStandInFromHelpAndSupport()
    {
        var picture = Path.Combine(dataDir, "lift.png");
        // Writes a small image file into the test's data directory; its exact bytes are later
        // compared, base64-encoded, against the report's imagedata field.
        File.WriteAllBytes(picture, [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3]);
        // Attach Photo is expected to take its picture from this path, which is why the screen
        // then shows "(photo)".
        Environment.SetEnvironmentVariable("WELTATIX_PHOTO", picture);

        var help = HostApp.Do("go //HelpAndSupportPage").Split(Environment.NewLine).Select(l => l.Trim()).ToList();
        Assert.Equal(["[1] Report a Problem", "[2] App Introduction"], help[1..3]);
        HostApp.Do("tap Report a Problem");
        HostApp.Do("type Name Ada Lovelace");
        HostApp.Do("type Email ada@example.org");
        HostApp.Do("tap Station");
        HostApp.Do("search Moorfields");
        // Picking the station from the search results must show it on the form; the report later
        // carries the station's code, not its name.
        Assert.Contains("Station · Moorfields", HostApp.Do("tap Moorfields"));
        Assert.Contains("Attach Photo · (photo)", HostApp.Do("tap Attach Photo"));
        HostApp.Do("type Comments The lift is out of use");

        Assert.Contains("[alert] Report a Problem: Thank you, your report has been sent.", HostApp.Do("tap Submit"));
        // Answering the thank-you alert leaves the form and returns to Help & Support.
        Assert.StartsWith("== Help & Support ==", HostApp.Do("answer yes"));
        var report = server.Reports.Last();
        Assert.True(Guid.TryParse(report["problem_uid"], out _));
        Assert.Equal(("MRF", "Ada Lovelace", "ada@example.org", "The lift is out of use"),
            (report["station"], report["name"], report["email"], report["message"]));
        Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(picture)), report["imagedata"]);
    }

    [Fact]
    public void AReportTheStandInRefusesIsToldAndTheFormStays()
    {
        // The report count is noted first, so the refused submission can be shown to add nothing;
        // only a name is filled in, with no comments.
        var reports = server.Reports.Count;
        HostApp.Do("go //HelpAndSupportPage");
        HostApp.Do("tap Report a Problem");
        HostApp.Do("type Name Ada Lovelace");

        Assert.Contains("[alert] Report a Problem: Your report could not be sent.", HostApp.Do("tap Submit"));
        var screen = HostApp.Do("answer yes");
        Assert.StartsWith("== Report a Problem ==", screen);
        // The name typed earlier is still in the form after the failure alert is dismissed.
        Assert.Contains("\"Ada Lovelace\"", screen);
        Assert.Equal(reports, server.Reports.Count);
    }

    /// <summary>Opens a station's departures from the stations page and goes back; true if the rating prompt follows.</summary>
    static bool LoadDeparturesAndAsked()
    {
        HostApp.Do("tap Moorfields");
        HostApp.Do("back");
        // Waits so that a rating prompt raised after the departures load has time to appear before
        // the pending alert is read; with no pending alert the null-conditional gives false.
        HostApp.Wait(2.5);
        return Host.Device.PendingAlert?.Title == "Rate Bramevik";
    }

    [Fact]
    public void RatingIsAskedAtTheTenthDeparturesLoadNotTheEleventhAgainAtTheTwentiethAfterNoAndNeverAfterYes()
    {
        // The rating request count is read as a baseline because the rating plugin instance is
        // shared between tests.
        var rated = ((AppRatingImplementation)AppRating.Default).RequestCount;
        HostApp.Do("go //StationsPage");
        // The loop runs nine loads (i from 1 to 9), so the call in the next assert is the tenth.
        for (var i = 1; i < 10; i++)
        {
            HostApp.Do("tap Moorfields");
            HostApp.Do("back");
        }
        Assert.True(LoadDeparturesAndAsked());
        HostApp.Do("answer no");
        // The eleventh load must not prompt again after a "no" answer.
        Assert.False(LoadDeparturesAndAsked());

        Preferences.Default.Set("review_interaction_counter", 19); // as after eight more loads
        // With the counter at 19 this load makes the twentieth, when the prompt must return.
        Assert.True(LoadDeparturesAndAsked());
        HostApp.Do("answer yes");
        // Answering yes must request a rating exactly once from the plugin.
        Assert.Equal(rated + 1, ((AppRatingImplementation)AppRating.Default).RequestCount);

        // Setting 49 makes the next load the fiftieth; after a yes no prompt may follow.
        Preferences.Default.Set("review_interaction_counter", 49);
        Assert.False(LoadDeparturesAndAsked());
    }
}
