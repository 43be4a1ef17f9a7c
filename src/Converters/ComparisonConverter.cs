/*
 * Binds a value to a bool that is true when it equals the parameter; setting true writes the
 * parameter back, and anything else does nothing.
 */
using System.Globalization;

namespace WeltaTix.Converters
{
    public class ComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.Equals(parameter);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value?.Equals(true) == true ? parameter : Binding.DoNothing;
    }
}
