/*
 * Starts the app on Android and sets up its screen and push notifications. The constructor fixes
 * the screen orientation before the window is created. Launch and resume intents both go to
 * Firebase Cloud Messaging through one helper. On Android 8.0 and later an "Incidents" channel is
 * created, and its id is handed to the plugin. Touch dispatch checks each down, move and up event
 * against the map views' screen rectangles. When a touch lands on a map, its parent is told to
 * stop intercepting, so dragging moves the map rather than the surrounding layout.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.OS;
using Android.OS.Storage;
using Android.Provider;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Plugin.Firebase.CloudMessaging;

namespace WeltaTix;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// Runs in the constructor so the orientation applies before OnCreate; tablets get landscape,
    /// every other idiom gets portrait.
    /// </summary>
    public MainActivity() => RequestedOrientation = GetOrientation();


    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Handle when your app starts
        HandleIntent(Intent);

        // Runs on every creation; Android leaves an existing channel with the same id in place, so
        // repeats are harmless.
        CreateNotificationChannelIfNeeded();
    }

    /// <summary>
    /// Receives intents delivered while the activity already exists, and routes them to Firebase
    /// the same way as the launch intent.
    /// </summary>
    protected override void OnNewIntent(Android.Content.Intent intent)
    {
        base.OnNewIntent(intent);

        // Handle when your app resumes
        HandleIntent(intent);
    }

    private ScreenOrientation GetOrientation()
    {
        return DeviceInfo.Idiom == DeviceIdiom.Tablet
            ? ScreenOrientation.Landscape
            : ScreenOrientation.Portrait;
    }

    private Android.Graphics.Color GetColor()
    {
        if ((int)Android.OS.Build.VERSION.SdkInt >= 8)
        {
            var uiMode = BaseContext.Resources.Configuration.UiMode & Android.Content.Res.UiMode.NightMask;
            switch (uiMode)
            {
                case Android.Content.Res.UiMode.NightYes:
                    return Android.Graphics.Color.Black;
                case Android.Content.Res.UiMode.NightNo:
                    return Android.Graphics.Color.White;
                default:
                    return Android.Graphics.Color.White;
            }
        }

        return Android.Graphics.Color.White;
    }

    private static void HandleIntent(Android.Content.Intent intent)
    {
        FirebaseCloudMessagingImplementation.OnNewIntent(intent);
    }

    private void CreateNotificationChannelIfNeeded()
    {
        // Notification channels exist only from API 26, so earlier versions skip creation
        // entirely.
        if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
        {
            CreateNotificationChannel();
        }
    }

    private void CreateNotificationChannel()
    {
        // The same string is used as both the channel id and its visible name.
        var pushNotificationsChannelId = "Incidents";
        var notificationManager = GetSystemService(NotificationService) as Android.App.NotificationManager;

        // Create the notification channel for incident notifications
        Android.App.NotificationChannel pushNotificationsChannel = new(pushNotificationsChannelId,
                                                                       "Incidents",
                                                                       Android.App.NotificationImportance.Max);
        notificationManager.CreateNotificationChannel(pushNotificationsChannel);
        // Must match the id registered above, or plugin notifications would target a channel that
        // does not exist.
        FirebaseCloudMessagingImplementation.ChannelId = pushNotificationsChannelId;
    }

    public override bool DispatchTouchEvent(Android.Views.MotionEvent e)
    {
        // Only down, move and up are checked; cancel and secondary-pointer actions pass through
        // unchanged.
        if ((e.Action == Android.Views.MotionEventActions.Down)
            ||(e.Action == Android.Views.MotionEventActions.Move)
            ||(e.Action == Android.Views.MotionEventActions.Up))
        {
            var rootView = Window.DecorView as Android.Views.ViewGroup;

            var children = rootView.GetChildrenOfType<MapView>();

            foreach (var child in children)
            {
                var childLocation = new int[2];
                child.GetLocationOnScreen(childLocation);
                var rectWidth = child.Width;
                var rectHeight = child.Height;
                // Maui Rect takes x, y, width and height, so a map at (0, 300) sized 1080×800
                // covers y 300 to 1100.
                var rect = new Rect(childLocation[0], childLocation[1], rectWidth, rectHeight);

                if (rect.Contains(e.GetX(), e.GetY()))
                {
                    // Stops ancestors from intercepting the rest of this gesture, which leaves
                    // dragging to the map.
                    child.Parent.RequestDisallowInterceptTouchEvent(true);
                }
            }
        }

        // The event is always passed on, so the check above only affects interception and never
        // consumes input.
        return base.DispatchTouchEvent(e);
    }
}
