using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using WeltaTix.Models;

namespace WeltaTix.Converters
{
    /// <summary>
    /// The single flags set in a FacilityTypes value, in declaration order; None is never listed.
    /// </summary>
    static class FacilityFlags
    {
        public static IEnumerable<FacilityTypes> Of(object value) =>
            value is FacilityTypes facilities
                ? Enum.GetValues<FacilityTypes>().Where(f => f != FacilityTypes.None && facilities.HasFlag(f))
                : Enumerable.Empty<FacilityTypes>();

        public static T Attribute<T>(FacilityTypes facility) where T : Attribute =>
            typeof(FacilityTypes).GetField(facility.ToString())?.GetCustomAttribute<T>();
    }

    /// <summary>
    /// Facilities as a row of icon glyphs; a facility without an icon is left out.
    /// </summary>
    public class FacilityTypeToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.Join(" ", FacilityFlags.Of(value).Select(f => FacilityFlags.Attribute<IconAttribute>(f)?.Glyph).Where(g => g != null));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Facilities as a list of their descriptions.
    /// </summary>
    public class FacilityTypeToListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            FacilityFlags.Of(value).Select(f => FacilityFlags.Attribute<DescriptionAttribute>(f)?.Description ?? f.ToString()).ToList();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
