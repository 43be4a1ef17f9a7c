/*
 * Holds the display text for the five service status levels, from good service down to no service.
 */
namespace WeltaTix.Helpers
{
    public class ServiceConstants
    {
        public static string GoodService => "Good Service";
        public static string MinorDisruption => "Minor Disruption";
        public static string MajorDisruption => "Major Disruption";
        public static string PlannedEngineering => "Planned Engineering";
        public static string NoService => "No Service";
    }
}
