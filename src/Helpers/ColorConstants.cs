/*
 * Holds the app's shared colours as hex strings and as parsed colours, plus helpers that parse a
 * hex string and choose between light and dark theme values.
 */
namespace WeltaTix.Helpers
{
    public static class ColorConstants
    {
        public const string WarningBackgroundColor = "#ffe6e6";
        public const string WarningTextColor = "#b30000";

        public static Color ToColor(this string color) => Color.Parse(color);
        /// <summary>
        /// The theme is checked when this is called, not later: dark returns the second argument,
        /// and any other theme returns the first, so stored results keep the theme that was active
        /// then.
        /// </summary>
        public static T OrIfDark<T>(this T light, T dark) => Application.Current.RequestedTheme != AppTheme.Dark ? light : dark;

        public static class AlertBanners
        {
            /// <summary>
            /// Each banner gradient is parsed once, when the class is first used.
            /// </summary>
            public static readonly GradientColors Good = new GradientColors(from: "#54BF41", to: "#2DA700");
            public static readonly GradientColors Major = new GradientColors(from: "#E63234", to: "#A70C0E");
            public static readonly GradientColors Minor = new GradientColors(from: "#C16F00", to: "#AD7400");
            public static readonly GradientColors Engineering = new GradientColors(from: "#9814DE", to: "#7B00BC");
        }

        public static class LineColor
        {
            public const string WIRRAL = "#28A74C";
            public const string NORTHERN = "#0072bc";
            public const string CITY = "#a62829";
        }
    }

    public class GradientColors
    {
        public GradientColors(string from, string to)
        {
            From = from.ToColor();
            To = to.ToColor();
        }
        
        public Color From { get; private set; }
        public Color To { get; private set; }
    }
}
