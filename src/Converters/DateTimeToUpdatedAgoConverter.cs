using System.Globalization;

namespace WeltaTix.Converters
{
    /// <summary>
    /// How long ago a time was, as "Updated just now" or "Updated 3 mins ago"; DateTime.MinValue
    /// means an update is under way. Usable as a markup extension.
    /// </summary>
    public class DateTimeToUpdatedAgoConverter : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DateTime updated)
                return null;
            if (updated == DateTime.MinValue)
                return "Updating...";

            var minutes = (int)(DateTime.Now - updated).TotalMinutes;
            return minutes < 1 ? "Updated just now" : $"Updated {minutes} min{(minutes == 1 ? "" : "s")} ago";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
