// Stand-in for Plugin.Firebase (not served here): this device's cloud-messaging token, IFirebaseAuth and the settings; no sign-in.
namespace Plugin.Firebase.CloudMessaging
{
    public interface IFirebaseCloudMessaging
    {
        Task CheckIfValidAsync();

        Task<string> GetTokenAsync();
    }

    public static class CrossFirebaseCloudMessaging
    {
        static readonly Lazy<IFirebaseCloudMessaging> current = new(() => new DeviceCloudMessaging());

        public static IFirebaseCloudMessaging Current => current.Value;

        // One token for this device, made on first use and kept for the process.
        sealed class DeviceCloudMessaging : IFirebaseCloudMessaging
        {
            /// <summary>
            /// The token is a random GUID made on this machine, not one issued by Firebase, and it
            /// stays the same for the life of the process.
            /// </summary>
            readonly Lazy<string> token = new(() => Guid.NewGuid().ToString("N"));

            /// <summary>
            /// This completes at once and checks nothing, whereas the plugin's check can fail on a
            /// device that cannot receive messages.
            /// </summary>
            public Task CheckIfValidAsync() => Task.CompletedTask;

            public Task<string> GetTokenAsync() => Task.FromResult(token.Value);
        }
    }
}

namespace Plugin.Firebase.Auth
{
    public interface IFirebaseAuth { }

    public static class CrossFirebaseAuth
    {
        static readonly IFirebaseAuth current = new FirebaseAuth();

        public static IFirebaseAuth Current => current;

        sealed class FirebaseAuth : IFirebaseAuth { }
    }
}

namespace Plugin.Firebase.Bundled.Shared
{
    public class CrossFirebaseSettings
    {
        public CrossFirebaseSettings(bool isAnalyticsEnabled = false, bool isAuthEnabled = false, bool isCloudMessagingEnabled = false,
            bool isDynamicLinksEnabled = false, bool isFirestoreEnabled = false, bool isFunctionsEnabled = false,
            bool isRemoteConfigEnabled = false, bool isStorageEnabled = false, bool isCrashlyticsEnabled = false,
            string googleRequestIdToken = null)
        {
            IsAnalyticsEnabled = isAnalyticsEnabled;
            IsAuthEnabled = isAuthEnabled;
            IsCloudMessagingEnabled = isCloudMessagingEnabled;
            IsDynamicLinksEnabled = isDynamicLinksEnabled;
            IsFirestoreEnabled = isFirestoreEnabled;
            IsFunctionsEnabled = isFunctionsEnabled;
            IsRemoteConfigEnabled = isRemoteConfigEnabled;
            IsStorageEnabled = isStorageEnabled;
            IsCrashlyticsEnabled = isCrashlyticsEnabled;
            GoogleRequestIdToken = googleRequestIdToken;
        }

        public bool IsAnalyticsEnabled { get; }
        public bool IsAuthEnabled { get; }
        public bool IsCloudMessagingEnabled { get; }
        public bool IsDynamicLinksEnabled { get; }
        public bool IsFirestoreEnabled { get; }
        public bool IsFunctionsEnabled { get; }
        public bool IsRemoteConfigEnabled { get; }
        public bool IsStorageEnabled { get; }
        public bool IsCrashlyticsEnabled { get; }
        public string GoogleRequestIdToken { get; }
    }
}

namespace Plugin.Firebase.Bundled.Platforms.Android
{
    using Plugin.Firebase.Bundled.Shared;

    public static class CrossFirebase
    {
        public static CrossFirebaseSettings Settings { get; private set; }

        /// <summary>
        /// Only the settings are kept, whereas the plugin also starts Firebase and each service the
        /// settings enable.
        /// </summary>
        public static void Initialize(object activity, CrossFirebaseSettings settings) =>
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }
}
