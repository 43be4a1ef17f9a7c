using Plugin.Maui.AppRating;

namespace WeltaTix.Services;

public class RatingService
{
    private readonly IAppRating appRating;
    private readonly IDispatcher dispatcher; // MAUI dispatcher for thread handling (between the timer and the rest of the code)

    // Magic numbers to show a pop to review. Hard-coding these should be ok, given this application is never going to be updated all that regularly..
    private static readonly int[] interactionsToPromptAt = [10, 20, 50];

    public RatingService(IAppRating appRating, IDispatcher dispatcher)
    {
        this.appRating = appRating;
        this.dispatcher = dispatcher;
    }

    /// <summary>
    /// Should be called when the user has positively interacted with the application
    /// </summary>
    public async Task PositiveInteraction()
    {
        if (Preferences.Get("review_interaction_rated", false))
        {
            return; // User has rated the application
        }
        var count = Preferences.Get("review_interaction_counter", 0);
        count++;
        Preferences.Set("review_interaction_counter", count);

        if (interactionsToPromptAt.Contains(count))
        {
            // Only prompt the user on certain points
            StartTimerToPrompt();
        }
    }

    /// <summary>
    /// We wait 2 seconds for the user to pass through the 'Success' popup to view their journey
    /// </summary>
    private void StartTimerToPrompt()
    {
        var timer = Application.Current!.Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(2);
        timer.IsRepeating = false;
        timer.Tick += (s, e) => _ = RateApplicationInApp(); // We don't await this call back and leave it to run in the background
        timer.Start();
    }

    /// <summary>
    /// Rates the application in app, if the user agrees to it
    /// </summary>
    private async Task RateApplicationInApp()
    {
        if (Preferences.Get("review_interaction_rated", false))
        {
            return; // User has rated the application
        }
        if (!await Shell.Current.DisplayAlert("Rate Bramevik", "Are you enjoying the app so far? Would you like to leave a review in the store?", "Yes", "No"))
        {
            return;
        }
        dispatcher.Dispatch(async () =>
        {
            await appRating.PerformInAppRateAsync();
        });
        Preferences.Set("review_interaction_rated", true);
    }
}
