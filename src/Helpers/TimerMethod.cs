/*
 * Starts repeating dispatcher timers that run an action on the main thread, either at a given
 * interval or every second or minute.
 */
namespace WeltaTix.Helpers
{
    public static class TimerMethod
    {
        public static IDispatcherTimer Every(TimeSpan interval, Action method)
        {
            var timer = Application.Current.Dispatcher.CreateTimer();
            timer.Interval = interval;
            timer.Tick += (s, e) =>
            {
                // Each tick queues the action on the main thread instead of running it inside the
                // tick handler.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    method.Invoke();
                });
            };
            timer.Start();

            // The timer is already running, and only the caller can stop it through this returned
            // handle.
            return timer;
        }

        public static IDispatcherTimer EverySecond(Action method)
        {
           return Every(TimeSpan.FromSeconds(1), method);
        }

        public static IDispatcherTimer EveryMinute(Action method)
        {
            return Every(TimeSpan.FromMinutes(1), method);
        }
    }
}
