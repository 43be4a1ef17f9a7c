// Stands in for Android (the device and MAUI's Android platform): the Essentials implementations a phone gives the app.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace WeltaTix.Host;

/// <summary>Installs the device's Essentials through Essentials' own SetDefault/SetCurrent hooks, and the patches for what has none.</summary>
public static class Device
{
    static bool patched;

    public static void Install(string dataDir)
    {
        Directory.CreateDirectory(dataDir);
        PendingAlert = null;
        var prefs = new PreferencesFile(Path.Combine(dataDir, "preferences.json"));
        Set(typeof(Preferences), prefs);
        Set(typeof(FileSystem), new Files(dataDir));
        Set(typeof(VersionTracking), new Versions(prefs));
        Set(typeof(DeviceInfo), new Phone());
        Set(typeof(AppInfo), new App());
        Set(typeof(Geolocation), new Gps());
        Set(typeof(Browser), new Launchers());
        Set(typeof(Microsoft.Maui.ApplicationModel.Map), new Launchers());
        Set(typeof(MediaPicker), new Photos());
        DependencyService.Register<IFontNamedSizeService, NamedSizes>();
        if (patched) return;
        patched = true;
        var harmony = new Harmony("weltatix.host");
        var basePermission = typeof(Permissions.BasePlatformPermission);
        var answer = new HarmonyMethod(typeof(Device), nameof(AnswerPermission));
        harmony.Patch(basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.CheckStatusAsync)), prefix: answer);
        harmony.Patch(basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.RequestAsync)), prefix: answer);
        harmony.Patch(AccessTools.Method(typeof(FileBase), "PlatformOpenReadAsync"), prefix: new HarmonyMethod(typeof(Device), nameof(OpenRead)));
        var alertManager = typeof(Page).Assembly.GetType("Microsoft.Maui.Controls.Platform.AlertManager");
        harmony.Patch(AccessTools.Method(alertManager, "RequestAlert"), prefix: new HarmonyMethod(typeof(Device), nameof(ShowAlert)));
    }

    /// <summary>Calls the internal static SetDefault/SetCurrent of an Essentials class.</summary>
    static void Set(Type essentials, object implementation) =>
        essentials.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            .Single(m => m.Name is "SetDefault" or "SetCurrent" && m.GetParameters().Length == 1)
            .Invoke(null, [implementation]);

    static string Env(string name) => Environment.GetEnvironmentVariable(name);

    /// <summary>
    /// Unlike MAUI, which checks with or asks the operating system, every check and request here
    /// resolves at once to Granted, or to Denied when WELTATIX_PERMISSIONS is "denied" in any
    /// letter case. Returning false skips the real method.
    /// </summary>
    static bool AnswerPermission(ref Task<PermissionStatus> __result)
    {
        var denied = string.Equals(Env("WELTATIX_PERMISSIONS"), "denied", StringComparison.OrdinalIgnoreCase);
        __result = Task.FromResult(denied ? PermissionStatus.Denied : PermissionStatus.Granted);
        return false;
    }

    static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }

    /// <summary>The alert the app shows, waiting for `answer yes|no`.</summary>
    public static AlertArguments PendingAlert { get; private set; }

    /// <summary>
    /// No dialog appears, unlike in MAUI: the alert is printed and kept in PendingAlert, and the
    /// app's awaited result stays open until Answer is called.
    /// </summary>
    static bool ShowAlert(AlertArguments arguments)
    {
        PendingAlert = arguments;
        Console.WriteLine("[alert] " + AlertText(arguments));
        return false;
    }

    public static string AlertText(AlertArguments a) =>
        $"{a.Title}: {a.Message} [{string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => !string.IsNullOrEmpty(b)))}]";

    public static void Answer(bool yes)
    {
        var alert = PendingAlert;
        PendingAlert = null;
        alert?.SetResult(yes && alert.Accept != null);
    }

    /// <summary>Android's sizes (sp) for named font sizes such as FontSize="Title".</summary>
    sealed class NamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            _ => 14,
        };
    }

    sealed class PreferencesFile : IPreferences
    {
        readonly string path;
        readonly Dictionary<string, Dictionary<string, string>> shared;

        public PreferencesFile(string path)
        {
            this.path = path;
            shared = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                : new();
        }

        Dictionary<string, string> Values(string sharedName)
        {
            sharedName ??= "";
            if (!shared.TryGetValue(sharedName, out var values)) shared[sharedName] = values = new();
            return values;
        }

        void Save() => File.WriteAllText(path, JsonSerializer.Serialize(shared, new JsonSerializerOptions { WriteIndented = true }));

        public bool ContainsKey(string key, string sharedName = null) => Values(sharedName).ContainsKey(key);
        public void Remove(string key, string sharedName = null) { Values(sharedName).Remove(key); Save(); }
        public void Clear(string sharedName = null) { Values(sharedName).Clear(); Save(); }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            if (value == null) Values(sharedName).Remove(key);
            else Values(sharedName)[key] = value switch
            {
                DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
            Save();
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            if (!Values(sharedName).TryGetValue(key, out var text)) return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object value = type == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return (T)value;
        }
    }

    sealed class Files(string dataDir) : IFileSystem
    {
        static string Package(string name) => Path.Combine(AppContext.BaseDirectory, "Raw", name);
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(dataDir, "files")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Package(filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Package(filename)));
    }

    /// <summary>Version 1.0 (build 1), the only one ever installed; the first launch is the one before Track() is first called.</summary>
    sealed class Versions(IPreferences prefs) : IVersionTracking
    {
        /// <summary>
        /// Unlike MAUI's VersionTracking, which records each launched version and build, this
        /// always reports 1.0 build 1 with no previous version, and the first launch for a version
        /// counts only as the first launch ever.
        /// </summary>
        const string Key = "VersionTracking.Versions";
        public bool IsFirstLaunchEver => !prefs.ContainsKey(Key);
        public bool IsFirstLaunchForCurrentVersion => IsFirstLaunchEver;
        public bool IsFirstLaunchForCurrentBuild => IsFirstLaunchEver;
        public string CurrentVersion => "1.0";
        public string CurrentBuild => "1";
        public string PreviousVersion => null;
        public string PreviousBuild => null;
        public string FirstInstalledVersion => CurrentVersion;
        public string FirstInstalledBuild => CurrentBuild;
        public IReadOnlyList<string> VersionHistory => [CurrentVersion];
        public IReadOnlyList<string> BuildHistory => [CurrentBuild];
        public void Track() => prefs.Set(Key, CurrentVersion);
        public bool IsFirstLaunchForVersion(string version) => version == CurrentVersion && IsFirstLaunchEver;
        public bool IsFirstLaunchForBuild(string build) => build == CurrentBuild && IsFirstLaunchEver;
    }

    sealed class Phone : IDeviceInfo
    {
        public string Model => "Phone";
        public string Manufacturer => "Host";
        public string Name => "Console phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    sealed class App : IAppInfo
    {
        public string PackageName => "weltatix";
        public string Name => "Bramevik";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "1";
        /// <summary>
        /// Fixed to Light, whereas MAUI reports the system theme.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => Console.WriteLine("[settings] app settings");
    }

    sealed class Gps : IGeolocation
    {
        static Location Here()
        {
            var parts = Env("WELTATIX_LOCATION")?.Split(',');
            if (parts is not { Length: 2 }) return null;
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), DateTimeOffset.Now);
        }

        public bool IsListeningForeground { get; private set; }
        public bool IsEnabled => Here() != null;
        /// <summary>
        /// Handlers are discarded, so no location updates are ever raised, unlike MAUI while it is
        /// listening.
        /// </summary>
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Here());
        /// <summary>
        /// The request's accuracy and timeout and the cancel token are ignored; the position comes
        /// only from WELTATIX_LOCATION, or is null.
        /// </summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Here());
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(IsListeningForeground = IsEnabled);
        public void StopListeningForeground() => IsListeningForeground = false;
    }

    sealed class Launchers : IBrowser, IMap
    {
        static Task<bool> Print(string what)
        {
            Console.WriteLine(what.TrimEnd());
            return Task.FromResult(true);
        }

        /// <summary>
        /// Prints the address and reports success instead of opening a browser.
        /// </summary>
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Print("[browser] " + uri);
        public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) => TryOpenAsync(latitude, longitude, options);
        public Task OpenAsync(Placemark placemark, MapLaunchOptions options) => TryOpenAsync(placemark, options);
        public Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) =>
            Print(FormattableString.Invariant($"[maps] {latitude},{longitude} {options?.Name} {options?.NavigationMode}"));
        public Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) =>
            Print($"[maps] {placemark.Thoroughfare} {placemark.Locality} {placemark.PostalCode} {options?.Name}");
    }

    sealed class Photos : IMediaPicker
    {
        /// <summary>
        /// Capture and video are not offered: those methods always give null or an empty list,
        /// where MAUI would use the camera or the gallery.
        /// </summary>
        public bool IsCaptureSupported => false;

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var path = Env("WELTATIX_PHOTO");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return Task.FromResult<FileResult>(null);
            var type = Path.GetExtension(path).ToLowerInvariant() == ".png" ? "image/png" : "image/jpeg";
            return Task.FromResult(new FileResult(Path.GetFullPath(path), type));
        }

        public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) =>
            await PickPhotoAsync(options) is { } file ? [file] : [];

        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    }
}
