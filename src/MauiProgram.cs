using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.LifecycleEvents;
#if ANDROID
using WeltaTix.Platforms.Android;
#endif
using CommunityToolkit.Maui;
using Microsoft.Extensions.Caching.Memory;
using Plugin.Firebase.Auth;
using Plugin.Firebase.Bundled.Platforms.Android;
using Plugin.Firebase.Bundled.Shared;
using Plugin.Maui.AppRating;
using WeltaTix.Services;
using WeltaTix.ViewModels;
using WeltaTix.ViewModels.Intro;
using WeltaTix.Views;
using WeltaTix.Views.Intro;

namespace WeltaTix;

public static class MauiProgram
{
    public static MauiApp? Current { get; set; }

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiMaps()
            .RegisterFirebaseServices();
        ConfigureMapHandlers(builder);

        builder.Services.AddSingleton<IMauiInitializeService, IocConfigurationService>();
        builder.Services.AddSingleton<HttpClient>();
        builder.Services.AddMemoryCache();
        builder.Services.AddSingleton(Geolocation.Default);
        builder.Services.AddSingleton(Preferences.Default);
        builder.Services.AddSingleton(AppRating.Default);
        builder.Services.AddSingleton(_ => Application.Current!.Dispatcher);

        builder.Services.AddSingleton<RemoteAPIService>();
        builder.Services.AddSingleton<StationsService>();
        builder.Services.AddSingleton<JourneyPlannerService>();
        builder.Services.AddSingleton<MyJourneysService>();
        builder.Services.AddSingleton<NotificationsService>();
        builder.Services.AddSingleton<RainbowBoardService>();
        builder.Services.AddSingleton<RatingService>();

        builder.Services.AddSingleton<AppShellViewModel>();
        builder.Services.AddTransient<AlertViewModel>();
        builder.Services.AddTransient<MainPageViewModel>();
        builder.Services.AddTransient<EditMyJourneysViewModel>();
        builder.Services.AddTransient<EditMyJourneyItemViewModel>();
        builder.Services.AddTransient<StationsViewModel>();
        builder.Services.AddTransient<DeparturesViewModel>();
        builder.Services.AddTransient<TrainProgressViewModel>();
        builder.Services.AddTransient<MapViewModel>();
        builder.Services.AddTransient<LineStatusViewModel>();
        builder.Services.AddTransient<JourneyPlannerViewModel>();
        builder.Services.AddTransient<JourneyOptionsViewModel>();
        builder.Services.AddTransient<JourneyOptionsDetailsViewModel>();
        builder.Services.AddTransient<HelpAndSupportViewModel>();
        builder.Services.AddTransient<ReportAProblemViewModel>();
        builder.Services.AddTransient<Welcome1ViewModel>();
        builder.Services.AddTransient<Welcome2ViewModel>();
        builder.Services.AddTransient<Welcome3ViewModel>();

        builder.Services.AddSingleton<AppShell>();
        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<StationsPage>();
        builder.Services.AddTransient<DeparturesPage>();
        builder.Services.AddTransient<TrainProgressPage>();
        builder.Services.AddTransient<MapPage>();
        builder.Services.AddTransient<JourneyPlannerPage>();
        builder.Services.AddTransient<JourneyOptionsPage>();
        builder.Services.AddTransient<JourneyOptionsDetailsPage>();
        builder.Services.AddTransient<HelpAndSupportPage>();
        builder.Services.AddTransient<ReportAProblemPage>();
        builder.Services.AddTransient<EditMyJourneysPage>();
        builder.Services.AddTransient<EditMyJourneyItemPage>();
        builder.Services.AddTransient<AlertPage>();
        builder.Services.AddTransient<Welcome1Page>();
        builder.Services.AddTransient<Welcome2Page>();
        builder.Services.AddTransient<Welcome3Page>();

        Current = builder.Build();
        return Current;
    }

    static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
    {
#if ANDROID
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
#endif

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
#if ANDROID
            // Every Maps Map is rendered through CustomMapHandler instead of the default handler.
            handlers.AddHandler<Microsoft.Maui.Controls.Maps.Map, CustomMapHandler>();
#endif
        });

        // Entry customization sample
        EntryHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
        {
            // handler - IEntryHandler
            // view - IEntry
        });
    }

}
