/*
 * Advances a train marker along a line view by one step per call and wraps to the start after the
 * last step. It merges the line's platforms and tunnels by start step to find the section holding
 * the step and how far through it the train is. It keeps the reached platform in currentStop and
 * uses that platform's border to refresh the location, car count and announcement. It then moves
 * the train and tunnel icons on the main thread, sets the linkage warnings and, at the final
 * platform, may show a rating or support prompt. The fields step, currentStop, isInTunnel and
 * trainDidChange carry state between calls, so each call builds on the one before.
 */
using WeltaTix.Models;
using Plugin.Maui.AppRating;

namespace WeltaTix.Views;

public partial class TrainProgressPage : ContentPage, IPopupPage
{
    /// <summary>
    /// Moves the train forward one step.
    /// </summary>
    /// <param name="animate">Should the train be animated as moving forwards.</param>
    public void MoveTrain(bool animate = false)
    {
        ++step;

        // Reaching TotalSteps resets to step 0 with no animation, so the icon jumps back to the
        // start instead of sliding across the whole line.
        if (step == line.TotalSteps)
        {
            step = 0;
            currentStop = 0;
            animate = false;
        }

        if (!animate)
        {
            trainIcon.IsVisible = false;
            subIcon.IsVisible = false;
        }

        float progress = (step - 1) / (float)line.TotalSteps;
        float progressInSection = 0f;

        // Sorting by Start puts tunnels and platforms in track order, which the scan below and the
        // i-2 lookup depend on.
        IEnumerable<ITrainProgressModel> models = line.Platforms.Concat<ITrainProgressModel>(line.Tunnels).OrderBy(p => p.Start);

        int i = 0;
        foreach (ITrainProgressModel model in models)
        {
            // The first section whose Stop is past the step is taken, and the last section is also
            // taken while no stop is counted. For example, with Start 10, Stop 20 and step 15,
            // progressInSection is 5 / 10 = 0.5.
            if (step < model.Stop ||
                (i == models.Count() - 1 && currentStop == 0))
            {
                if (step >= model.Start)
                    ++currentStop;

                int sectionStep = step - model.Start;
                int sectionSteps = model.Stop - model.Start;

                progressInSection = sectionStep / (float)sectionSteps;
                break;
            }

            if (!(model is TunnelModel))
                currentStop = 0;
            ++i;
        }

        // If the team train is currently in a full tunnel, don't progress further.

        if (!line.AvailableLinkages.HasFlag(Links.Translator) && line.IsTeam && Content.Height is not ((34f * 2f) + 10f) and not (92f - 38f))
        {
            // Ugly mess to find in which tunnel the train is

            if (models.ElementAtOrDefault(i)?.Type is "TrainProgressTunnelHalf" &&
                models.ElementAtOrDefault(i - 2)?.Type is "TrainProgressTunnelHalf")
            {
                return;
            }
        }

        UpdateOrientation();
        // currentStop counts from 1, so a value of 0 means no platform is reached and the lookup
        // is skipped.
        if (currentStop - 1 >= 0)
            UpdateLocation(((Border)line.Platforms.OrderBy(p => p.Stop).ElementAt(currentStop - 1)).Parent.Parent as Border);
        UpdateTrainNumber(((Label)((Border)contentLine.Parent).Child));

        // trainDidChange makes the announcement play once per train change, because it is cleared
        // straight after.
        if (currentStop - 1 >= 0 && currentStop - 1 < line.Platforms.Count() && trainDidChange)
        {
            NewAnnouncement((line.Platforms.OrderBy(p => p.Stop).ElementAt(currentStop - 1) as PlatformModel)?.NextTrain, (line.Platforms.OrderBy(p => p.Stop).ElementAt(currentStop - 1) as PlatformModel)?.With);
            trainDidChange = false;
        }

        UpdateTrainModification();
        if (currentStop - 1 >= 0)
            UpdateCarCount(((Border)line.Platforms.OrderBy(p => p.Stop).ElementAt(currentStop - 1)).Parent.Parent as Border);

        foreach (var view in contentLine.Children.OfType<ContentView>().Select(c => new { element = (View)c, stop = c.BindingContext as ITrainProgressModel }))
        {
            if (view.stop is ITrainProgressModel pModel)
            {
                // Each step is win / TotalSteps wide, and the element's X is offset by half of its
                // width minus 78. For example, with win 700, TotalSteps 70 and step 10, the base
                // is 100.
                double translation = (win / line.TotalSteps) * step - (view.element.X + (view.element.DesiredSize.Width - ((34f * 2f) + 10f)) / 2f);

                // This branch needs the expanded height of 92, a win of 700 and a translation
                // strictly between 0 and 90.
                if (Content.Height == 92f && (translation > 0f && translation < 90f && win == 700))
                {
                    // While the line view is expanded there are 4 possible train icons that the user could see so we need to keep them all updated.
                    trainIcon.IsVisible = true;
                    subIcon.IsVisible = true;

                    trainIconTunnel.IsVisible = true;
                    subIconTunnelWas.IsVisible = true;
                    trainIconTrip.IsVisible = true;
                    subIconTunnelWill.IsVisible = true;
                    break;
                }

                if ((pModel.Start <= step && pModel.Stop >= step) || (pModel.Start == step && pModel.Stop == step))
                {
                    if (view.element.X > pModel.Start)
                        translation = 0;

                    // Visibility, fades and translations run on the main thread because they
                    // change views.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        trainIcon.IsVisible = true;

                        // isInTunnel latches, so the sub icon fades in once between 20% and 80% of
                        // a tunnel and fades out once past 80%.
                        if (view.stop is TunnelModel && !isInTunnel && progressInSection > 0.2 && progressInSection < 0.8)
                        {
                            isInTunnel = true;
                            subIcon.IsVisible = true;
                            subIcon.FadeTo(1, 1500);
                        }
                        else if (isInTunnel && progressInSection > 0.8)
                        {
                            isInTunnel = false;
                            subIcon.FadeTo(0, 1500);
                        }

                        // An animated move lasts one timer interval, so it ends when the next step
                        // starts, and a zero duration jumps the icon.
                        trainIcon.TranslateTo(25, translation, animate ? (uint)timer.Interval.TotalMilliseconds : 0, Easing.Linear);
                        subIcon.TranslateTo(25, translation, animate ? (uint)timer.Interval.TotalMilliseconds : 0, Easing.Linear);
                    });
                    // Only the first element that holds the step positions the icons.
                    break;
                }
                else if (!animate)
                {
                    // For a step that is not animated, the icons stay hidden unless a later
                    // element holds the step.
                    trainIcon.IsVisible = false;
                    subIcon.IsVisible = false;
                }
            }
        }

        // Hide the link warnings if the linkage has been restored
        if (Content.Height != 92f)
        {
            if (line.AvailableLinkages.HasFlag(Links.Translator))
            {
                WarningIconToXT.IsVisible = false;
                WarningTextToXT.IsVisible = false;
            }
            else
            {
                // The Translator warning appears only on team lines, and only while that linkage
                // is missing.
                WarningIconToXT.IsVisible = line.IsTeam;
                WarningTextToXT.IsVisible = line.IsTeam;
            }

            if (!line.AvailableLinkages.HasFlag(Links.Liverpool))
            {
                // The Liverpool warning shows the "to" form on outbound lines and the "from" form,
                // with its spacer, on inbound lines.
                WarningIconToLIV.IsVisible = line.Direction == Direction.Outbound;
                WarningTextToLIV.IsVisible = line.Direction == Direction.Outbound;

                WarningIconFromLIV.IsVisible = line.Direction == Direction.Inbound;
                WarningTextFromLIV.IsVisible = line.Direction == Direction.Inbound;
                WarningSpaceFromLIV.IsVisible = line.Direction == Direction.Inbound;
            }
            else
            {
                WarningIconToLIV.IsVisible = false;
                WarningTextToLIV.IsVisible = false;

                WarningIconFromLIV.IsVisible = false;
                WarningTextFromLIV.IsVisible = false;
                WarningSpaceFromLIV.IsVisible = false;
            }
        }
        else
        {
            WarningIconToLIV.IsVisible = false;
            WarningTextToLIV.IsVisible = false;

            WarningIconFromLIV.IsVisible = false;
            WarningTextFromLIV.IsVisible = false;
            WarningSpaceFromLIV.IsVisible = false;

            WarningIconToXT.IsVisible = false;
            WarningTextToXT.IsVisible = false;
        }

        // The journey ends when the step equals the Stop of the last listed platform and every
        // platform has been counted.
        if ((line.Platforms.Last() as PlatformModel)?.Stop == step && currentStop == line.Platforms.Count())
        {
            if (Application.Current is App app)
            {
                int count = app.ViewModel.JourneyCount;

                // The rating prompt is offered on journeys 7 to 10 inclusive, and the support
                // prompt only on journey 20. Each is delayed one second and can be turned off by
                // its setting.
                if (count >= 7 && count <= 10 && !(bool)app.ViewModel.GetSetting("Settings.DontShowAppRating"))
                {
                    Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(1), () =>
                    {
                        AppRating.Default.PerformInAppRateAsync();
                    });
                }
                else if (count == 20 && !(bool)app.ViewModel.GetSetting("Settings.DontShowSupportPrompt"))
                {
                    Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(1), () =>
                    {
                        // Settings is created on first use. The casts then walk a fixed layout,
                        // ScrollView, StackLayout, last Grid and first Button, so changing that
                        // layout breaks them at runtime.
                        if (Settings == null)
                            Settings = new();

                        ((Button)((Grid)((StackLayout)((ScrollView)Settings.Content).Content).Children.Last()).Children.First()).Command.Execute(nameof(Settings.support));
                    });
                }
            }
        }

        UpdateOrientation(); // Somewhat bandaid-y fix but sometimes translations leave the orientation poorly aligned.
    }
}
