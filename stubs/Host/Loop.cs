// Stands in for Android (the device and MAUI's Android platform): the UI thread's looper, its dispatcher and timers.
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace WeltaTix.Host;

/// <summary>The main loop: one thread runs queued actions and due timers; MAUI's IDispatcher for every thread.</summary>
public sealed class Loop : IDispatcherProvider, IDispatcher
{
    public static readonly Loop Main = new();
    readonly object gate = new();
    readonly Queue<Action> queue = new();
    readonly List<(DateTime Due, Action Action)> delayed = new();
    internal readonly List<LoopTimer> Timers = new();
    readonly LoopContext context;
    int threadId;

    Loop() => context = new LoopContext(this);

    /// <summary>Makes the calling thread the main thread (with this loop's SynchronizationContext).</summary>
    public void Enter()
    {
        threadId = Environment.CurrentManagedThreadId;
        SynchronizationContext.SetSynchronizationContext(context);
    }

    /// <summary>Drops what an app started earlier in this process left queued or ticking, as a new process would.</summary>
    internal void Reset()
    {
        lock (gate) { queue.Clear(); delayed.Clear(); }
        lock (Timers) Timers.Clear();
    }

    public IDispatcher GetForCurrentThread() => this;
    public bool IsDispatchRequired => Environment.CurrentManagedThreadId != threadId;
    public bool Dispatch(Action action) { lock (gate) queue.Enqueue(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { lock (gate) delayed.Add((DateTime.UtcNow + delay, action)); return true; }
    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    /// <summary>Runs what is queued and what is due now; true if anything ran.</summary>
    public bool RunOnce()
    {
        Enter();
        var now = DateTime.UtcNow;
        var work = new List<Action>();
        lock (gate)
        {
            while (queue.Count > 0) work.Add(queue.Dequeue());
            for (int i = 0; i < delayed.Count; i++)
                if (delayed[i].Due <= now) { work.Add(delayed[i].Action); delayed.RemoveAt(i--); }
        }
        List<LoopTimer> timers;
        lock (Timers) timers = Timers.ToList();
        foreach (var t in timers)
            if (t.IsRunning && t.Due <= now) work.Add(t.Fire);
        foreach (var action in work) Run(action);
        return work.Count > 0;
    }

    public static void Run(Action action)
    {
        try { action(); }
        catch (Exception ex) { Unhandled(ex); }
    }

    public static void Unhandled(object ex) => Console.WriteLine("[unhandled] " + ex);

    int idleBusy = int.MaxValue;
    DateTime idleSeen;

    /// <summary>Whether the thread pool has work (the app's background tasks: database, files), beyond the threads that
    /// stay busy whatever the app does (a test runner's, say): those the lowest count seen in the last two seconds.</summary>
    bool PoolBusy()
    {
        ThreadPool.GetMaxThreads(out var max, out _);
        ThreadPool.GetAvailableThreads(out var available, out _);
        int busy = max - available;
        var time = DateTime.UtcNow;
        if (busy <= idleBusy || time - idleSeen > TimeSpan.FromSeconds(2)) (idleBusy, idleSeen) = (busy, time);
        return ThreadPool.PendingWorkItemCount > 0 || busy > idleBusy;
    }

    /// <summary>Runs the loop for the given time.</summary>
    public void RunFor(TimeSpan time)
    {
        var end = DateTime.UtcNow + time;
        while (DateTime.UtcNow < end)
            if (!RunOnce()) Thread.Sleep(5);
    }

    /// <summary>Runs the loop at least <paramref name="settle"/>, then until nothing ran for a while and no HTTP request is open, at most <paramref name="cap"/>.</summary>
    public void Settle(TimeSpan settle, TimeSpan cap)
    {
        var start = DateTime.UtcNow;
        var busy = start;
        while (DateTime.UtcNow - start < cap)
        {
            bool ran = RunOnce();
            var now = DateTime.UtcNow;
            if (ran || Http.Pending > 0 || PoolBusy()) busy = now;
            if (now - start >= settle && now - busy >= TimeSpan.FromMilliseconds(150)) return;
            if (!ran) Thread.Sleep(5);
        }
    }
}

/// <summary>IDispatcherTimer ticking on the main loop.</summary>
sealed class LoopTimer(Loop loop) : IDispatcherTimer
{
    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning { get; private set; }
    public event EventHandler Tick;
    internal DateTime Due;

    public void Start()
    {
        if (IsRunning) return;
        IsRunning = true;
        Due = DateTime.UtcNow + Interval;
        lock (loop.Timers) loop.Timers.Add(this);
    }

    public void Stop()
    {
        IsRunning = false;
        lock (loop.Timers) loop.Timers.Remove(this);
    }

    internal void Fire()
    {
        if (!IsRunning) return;
        if (IsRepeating) Due = DateTime.UtcNow + Interval; else Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>The animation ticker on the main loop (Android's runs on the UI thread; MAUI's own ticks on a pool thread).</summary>
sealed class LoopTicker : Microsoft.Maui.Animations.Ticker
{
    IDispatcherTimer timer;
    public override bool IsRunning => timer?.IsRunning == true;

    public override void Start()
    {
        if (timer == null)
        {
            timer = Loop.Main.CreateTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
            timer.Tick += (_, _) => Fire?.Invoke();
        }
        timer.Start();
    }

    public override void Stop() => timer?.Stop();
}

/// <summary>Posts await continuations (and async void exceptions) back to the main loop.</summary>
sealed class LoopContext(Loop loop) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object state) => loop.Dispatch(() => d(state));
    public override SynchronizationContext CreateCopy() => this;
}

/// <summary>Counts the app's open HTTP requests, so the host waits for them before it draws the screen.</summary>
sealed class Http : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    static int pending;
    static IDisposable subscription;
    public static int Pending => Volatile.Read(ref pending);
    public static void Watch() => subscription ??= DiagnosticListener.AllListeners.Subscribe(new Http());

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref pending);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref pending);
    }

    public void OnCompleted() { }
    public void OnError(Exception error) { }
}
