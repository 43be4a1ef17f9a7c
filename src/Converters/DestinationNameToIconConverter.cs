using System.Globalization;
using WeltaTix.Models;

namespace WeltaTix.Converters
{
    /// <summary>
    /// Maps a DestinationType to the name of its icon image: home, work, school or other.
    /// </summary>
    public class DestinationNameToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DestinationType type ? type.ToString().ToLowerInvariant() : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
