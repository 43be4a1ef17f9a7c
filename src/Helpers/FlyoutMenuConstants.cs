/*
 * Holds the display titles of the app's six flyout menu entries as constants.
 */
namespace WeltaTix.Helpers
{
    public class FlyoutMenuConstants
    {
        public const string MyJourneys = "My Journeys";
        public const string Map = "Station Map";
        public const string Departures = "Live Departures";
        public const string JourneyPlanner = "Journey Planner";
        public const string HelpAndSupport = "Help & Support";
        public const string Settings = "Settings";
    }
}
