/*
 * Maps a LegType value to an icon name for binding: bus, trainfront or walk, and any other leg
 * type falls back to trainfront.
 */
using System.Globalization;
using WeltaTix.Models;

namespace WeltaTix.Converters
{
    class ChangeTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input, and any value that is not a LegType, yield null, so the target gets no
            // icon.
            if (value == null) return null;

            if (value is LegType legType)
            {
                switch (legType)
                {
                    case LegType.Bus: return "bus";
                    case LegType.Train: return "trainfront";
                    case LegType.Walk: return "walk";
                    default: return "trainfront";
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hands the value back unchanged; icon names are not mapped back to a LegType.
            return value;
        }
    }
}
