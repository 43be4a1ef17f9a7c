using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.LifecycleEvents;
using WeltaTix.Platforms.Android;
using Plugin.Firebase.Auth;
using Plugin.Firebase.Bundled.Platforms.Android;
using Plugin.Firebase.Bundled.Shared;

namespace WeltaTix;

public static class MauiProgram
{
    public static MauiApp? Current { get; set; }

    static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
    {
        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddAndroid(android => android.OnCreate((activity, _) =>
            {
                try
                {
                    // Runs on each activity creation; a failed init is reported to App Center
                    // rather than crashing startup.
                    CrossFirebase.Initialize(activity, CreateCrossFirebaseSettings());
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                
            }));
        });

        // The factory defers reading CrossFirebaseAuth.Current until the first resolution.
        builder.Services.AddSingleton<IFirebaseAuth>(_ => CrossFirebaseAuth.Current);
        return builder;
    }

    private static CrossFirebaseSettings CreateCrossFirebaseSettings()
    {
        // Positional flags bound by order; check the constructor signature before adding or moving
        // one.
        return new CrossFirebaseSettings(
            false,
            true,
            true,
            false,
            false,
            false,
            false,
            false,
            false,
            null);
    }

    private static void ConfigureMapHandlers(MauiAppBuilder builder)
    {
        builder
        .ConfigureMauiHandlers(handlers =>
        {
            // Every Maps Map is rendered through CustomMapHandler instead of the default handler.
            handlers.AddHandler<Microsoft.Maui.Controls.Maps.Map, CustomMapHandler>();
        });

        // Entry customization sample
        EntryHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
        {
            // handler - IEntryHandler
            // view - IEntry
        });
    }

}
