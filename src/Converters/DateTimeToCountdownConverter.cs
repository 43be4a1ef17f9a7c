using System.Globalization;

namespace WeltaTix.Converters
{
    /// <summary>
    /// A DateTime becomes the time left until it as a FormattedString ("Due", "5 mins", "1 hr 5 mins");
    /// a TimeSpan becomes its duration as text ("35 mins", "1 hr 5 mins").
    /// </summary>
    public class DateTimeToCountdownConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTime time:
                    var left = time - DateTime.Now;
                    return new FormattedString
                    {
                        Spans = { new Span { Text = left.TotalMinutes < 1 ? "Due" : Duration(left) } }
                    };
                case TimeSpan duration:
                    return Duration(duration);
                default:
                    return null;
            }
        }

        static string Duration(TimeSpan span)
        {
            var minutes = (int)Math.Ceiling(span.TotalMinutes - 0.0001);
            var text = $"{minutes % 60} min{(minutes % 60 == 1 ? "" : "s")}";
            return minutes >= 60 ? $"{minutes / 60} hr {text}" : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
