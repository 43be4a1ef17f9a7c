// Stands in for Android (the device and MAUI's Android platform): MainApplication and MainActivity starting the app, and a user's touches.
using System.Globalization;
using System.Reflection;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;

namespace WeltaTix.Host;

/// <summary>Starts the app as Android would and drives it: Start, then Do("tap ...") / Render().</summary>
public static class HostApp
{
    public static MauiApp MauiApp { get; private set; }
    public static Application App { get; private set; }
    public static Window Window { get; private set; }
    /// <summary>The screen as last drawn; `tap N` counts on it.</summary>
    public static Screen Screen { get; private set; }
    static readonly TimeSpan SettleTime = TimeSpan.FromMilliseconds(300), SettleCap = TimeSpan.FromSeconds(8);
    static bool hooked;

    public static string DefaultDataDir()
    {
        var dir = Environment.GetEnvironmentVariable("WELTATIX_DATA_DIR");
        if (!string.IsNullOrEmpty(dir)) return dir;
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return string.IsNullOrEmpty(local) ? Path.GetFullPath(".weltatix-data") : Path.Combine(local, "weltatix");
    }

    /// <summary>Installs the device, starts the app and its window, and runs the loop until the first page has settled.</summary>
    public static Window Start(string dataDir = null) => OnLoop(() =>
    {
        DispatcherProvider.SetCurrent(Loop.Main);
        Loop.Main.Reset();
        Device.Install(dataDir ?? DefaultDataDir());
        Http.Watch();
        if (!hooked)
        {
            hooked = true;
            AppDomain.CurrentDomain.UnhandledException += (_, e) => Loop.Unhandled(e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (_, e) => { Loop.Unhandled(e.Exception); e.SetObserved(); };
        }
        // A new process on a phone starts with an empty Ioc.Default; so does each start here.
        typeof(Ioc).GetField("serviceProvider", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(Ioc.Default, null);

        MauiApp = MauiProgram.CreateMauiApp();
        MauiProgram.Current ??= MauiApp;
        var services = MauiApp.Services; // Build() has run the IMauiInitializeServices (Ioc.Default, MainThread, Essentials)

        var application = services.GetRequiredService<IApplication>();
        App = (Application)application;
        var animations = new AnimationManager(new LoopTicker());
        App.Handler = new PlatformHandler(new MauiContext(new PlatformServices(services, animations)));
        // No handler sets IsPlatformEnabled here; without it a page keeps its alerts to itself.
        App.DescendantAdded += (_, e) => { if (e.Element is Page page) page.IsPlatformEnabled = true; };
        App.PageAppearing += (_, page) => page.IsPlatformEnabled = true;

        var scope = services.CreateScope().ServiceProvider;
        var context = new MauiContext(new PlatformServices(scope, animations));
        foreach (var service in scope.GetServices<IMauiInitializeScopedService>()) service.Initialize(scope);
        Window = (Window)application.CreateWindow(new ActivationState(context));
        Window.Handler = new PlatformHandler(context);
        ((IWindow)Window).FrameChanged(new Rect(0, 0, 411, 891)); // a phone's screen in device-independent units
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
        if (Window.Page is Shell shell)
        {
            shell.PropertyChanged += (_, e) => { if (e.PropertyName is "CurrentItem" or "CurrentState") Loop.Main.Dispatch(ShowShellContent); };
            ShowShellContent();
        }
        Loop.Main.Settle(SettleTime, SettleCap);
        return Window;
    });

    /// <summary>Runs on the calling thread as the main thread, then gives the thread its own SynchronizationContext back (a test runner's, say).</summary>
    static T OnLoop<T>(Func<T> run)
    {
        var previous = SynchronizationContext.Current;
        try
        {
            Loop.Main.Enter();
            return run();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    /// <summary>What Android's shell renderer does for the shown ShellContent: create its page (from its template, through the services) and make it appear.</summary>
    static void ShowShellContent()
    {
        if (Shell.Current?.CurrentItem?.CurrentItem?.CurrentItem is not IShellContentController content) return;
        var page = content.GetOrCreateContent();
        if (page.Navigation.ModalStack.Count == 0 && Shell.Current.CurrentPage == page) page.SendAppearing();
    }

    /// <summary>The Application's and Window's platform handler: nothing on screen, only the MauiContext pages are created through.</summary>
    sealed class PlatformHandler(IMauiContext context) : IElementHandler
    {
        public object PlatformView => null;
        public IElement VirtualView { get; private set; }
        public IMauiContext MauiContext => context;
        public void SetMauiContext(IMauiContext mauiContext) { }
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() => VirtualView = null;
    }

    /// <summary>The app's services as the platform hands them to MAUI, with animations ticking on the main loop.</summary>
    sealed class PlatformServices(IServiceProvider services, IAnimationManager animations) : IKeyedServiceProvider
    {
        public object GetService(Type type) => type == typeof(IAnimationManager) ? animations : services.GetService(type);
        public object GetKeyedService(Type type, object key) => ((IKeyedServiceProvider)services).GetKeyedService(type, key);
        public object GetRequiredKeyedService(Type type, object key) => ((IKeyedServiceProvider)services).GetRequiredKeyedService(type, key);
    }

    /// <summary>Draws the current page as text.</summary>
    public static string Render()
    {
        Screen = Screen.Draw();
        return Screen.ToString();
    }

    /// <summary>Runs the loop for a while (timers, delays) without touching anything.</summary>
    public static void Wait(double seconds) => OnLoop(() => { Loop.Main.RunFor(TimeSpan.FromSeconds(seconds)); return 0; });

    /// <summary>Does one action line (tap, type, search, swipe, toggle, time, date, map, flyout, back, go, wait, answer, resume), lets the app settle, and returns the screen.</summary>
    public static string Do(string line) => OnLoop(() =>
    {
        var message = Act(line.Trim());
        Loop.Main.Settle(SettleTime, SettleCap);
        var screen = Render();
        return message == null ? screen : message + Environment.NewLine + screen;
    });

    static string Act(string line)
    {
        var space = line.IndexOf(' ');
        var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();
        var shell = Shell.Current;
        if (Device.PendingAlert is { } alert && verb is not ("answer" or "wait" or "tap"))
            return "(an alert is open: answer yes|no)";
        switch (verb)
        {
            case "tap":
                if (Device.PendingAlert is { } open)
                {
                    if (Same(rest, open.Accept)) Device.Answer(true);
                    else if (Same(rest, open.Cancel)) Device.Answer(false);
                    else return "(an alert is open: answer yes|no)";
                    return null;
                }
                return Touch(rest, n => n.Tap != null, n => n.Tap());
            case "type":
            case "search":
            case "time":
            case "date":
                string field = "", value = rest;
                if (verb != "search") (field, value) = SplitField(rest);
                return Touch(field, n => Accepts(n.Element, verb), n => Enter(n.Element, value));
            case "toggle":
                return Touch(rest, n => n.Element is Switch or CheckBox or RadioButton, n => n.Tap());
            case "swipe":
                return Touch(rest, n => SwipeOf(n.Element) != null, n =>
                {
                    var swipe = SwipeOf(n.Element);
                    var item = swipe.RightItems.Concat(swipe.LeftItems).FirstOrDefault();
                    (item as Microsoft.Maui.ISwipeItem)?.OnInvoked();
                });
            case "map":
                var map = (Screen.CurrentPage() as IVisualTreeElement)?.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.Maps.Map>().FirstOrDefault();
                var at = rest.Split(',');
                if (map == null || at.Length != 2) return "(map LAT,LON: needs a map on the page)";
                map.SendMapClicked(new Location(double.Parse(at[0], CultureInfo.InvariantCulture), double.Parse(at[1], CultureInfo.InvariantCulture)));
                return null;
            case "flyout":
                if (shell == null) return "(no flyout)";
                shell.FlyoutIsPresented = true;
                return null;
            case "back":
                return Back(shell);
            case "go":
                if (shell == null) return "(no shell)";
                Watch(shell.GoToAsync(rest), line);
                return null;
            case "wait":
                Wait(double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) ? seconds : 1);
                return null;
            case "answer":
                if (Device.PendingAlert == null) return "(no alert is open)";
                Device.Answer(rest.StartsWith('y') || rest.StartsWith('Y'));
                return null;
            case "resume":
                // The user leaves the app and comes back to it.
                var window = (IWindow)Window;
                window.Deactivated();
                window.Stopped();
                window.Resumed();
                window.Activated();
                return null;
            default:
                return $"(unknown action '{verb}': tap, type, search, swipe, toggle, time, date, map, flyout, back, go, wait, answer, resume, quit)";
        }
    }

    static SwipeView SwipeOf(Element e) => e == null ? null : e as SwipeView ?? SwipeOf(e.Parent);

    static bool Same(string a, string b) => !string.IsNullOrEmpty(b) && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    static (string Field, string Value) SplitField(string rest)
    {
        if (rest.StartsWith('"') && rest.IndexOf('"', 1) is > 0 and var close)
            return (rest[1..close], rest[(close + 1)..].Trim());
        var space = rest.IndexOf(' ');
        return space < 0 ? (rest, "") : (rest[..space], rest[(space + 1)..].Trim());
    }

    static bool Accepts(Element e, string verb) => verb switch
    {
        "type" => e is InputView,
        "search" => e is SearchBar,
        "time" => e is TimePicker,
        _ => e is DatePicker,
    };

    static void Enter(Element e, string value)
    {
        if (e is InputView input) input.Text = value;
        if (e is SearchBar bar) bar.OnSearchButtonPressed();
        if (e is TimePicker time) time.Time = TimeSpan.ParseExact(value, @"h\:mm", CultureInfo.InvariantCulture);
        if (e is DatePicker date) date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>Finds the node by number (on the screen as last drawn) or by text (on the screen as it is now) and acts on it.</summary>
    static string Touch(string what, Func<Node, bool> fits, Action<Node> act)
    {
        Node node;
        if (int.TryParse(what, out var number))
            node = (Screen ?? Screen.Draw()).Nodes.FirstOrDefault(n => n.Number == number && fits(n));
        else
        {
            var nodes = Screen.Draw().Nodes.Where(fits).ToList();
            node = what == "" ? nodes.FirstOrDefault()
                : nodes.FirstOrDefault(n => n.Texts.Any(t => Same(what, t)) || Same(what, n.Label))
                ?? nodes.FirstOrDefault(n => n.Text.Contains(what, StringComparison.OrdinalIgnoreCase) || n.Label?.Contains(what, StringComparison.OrdinalIgnoreCase) == true);
        }
        if (node == null) return $"(nothing here fits '{what}')";
        Loop.Run(() => act(node));
        return null;
    }

    static string Back(Shell shell)
    {
        var navigation = shell?.Navigation ?? Window.Navigation;
        if (shell is { FlyoutIsPresented: true }) shell.FlyoutIsPresented = false;
        else if (navigation.ModalStack.LastOrDefault() is NavigationPage { Navigation.NavigationStack.Count: > 1 } modalStack)
            Watch(modalStack.PopAsync(), "back");
        else if (navigation.ModalStack.Count > 0) Watch(navigation.PopModalAsync(), "back");
        else if (shell != null && shell.Navigation.NavigationStack.Count > 1) Watch(shell.GoToAsync(".."), "back");
        else return "(nothing to go back to)";
        return null;
    }

    static void Watch(Task task, string what) =>
        task.ContinueWith(t => Console.WriteLine($"[{what}] failed: {t.Exception?.InnerException}"), TaskContinuationOptions.OnlyOnFaulted);
}
