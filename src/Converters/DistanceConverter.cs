using System.Globalization;

namespace WeltaTix.Converters
{
    /// <summary>
    /// A distance in kilometres as "350 m" or "1.2 km"; no distance gives an empty text.
    /// </summary>
    public class DistanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
        {
            double km when km < 1 => $"{km * 1000:0} m",
            double km => $"{km:0.0} km",
            _ => string.Empty
        };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
