// Stand-in for Plugin.Maui.AppRating (not served here): records each in-app rating request; it never marks the app as rated.
namespace Plugin.Maui.AppRating
{
    public interface IAppRating
    {
        Task PerformInAppRateAsync(bool isTestOrDebugMode = false);
    }

    public static class AppRating
    {
        static readonly AppRatingImplementation instance = new();

        public static IAppRating Default => instance;
    }

    public class AppRatingImplementation : IAppRating
    {
        int requestCount;

        public int RequestCount => Volatile.Read(ref requestCount);

        public Task PerformInAppRateAsync(bool isTestOrDebugMode = false)
        {
            Interlocked.Increment(ref requestCount);
            Console.WriteLine("Rating requested");
            return Task.CompletedTask;
        }
    }
}
