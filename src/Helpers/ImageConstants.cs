/*
 * Maps status indicator colours to the names of the matching service indicator images.
 */
namespace WeltaTix.Helpers
{
    public class ImageConstants
    {
        public struct Indicators
        {
            public static string Green => "service_good";
            public static string Amber => "service_minor";
            public static string Purple => "service_engineering";
            public static string Black => "service_no";
            public static string Red => "service_major";
        }
    }
}
