// Stand-in for CommunityToolkit.Maui (not served here): the converters, behaviours and builder extension the app uses.
using System.Collections;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Animations")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Core")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Layouts")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// This registers nothing and returns the builder as it is, whereas the toolkit's method
        /// registers its handlers and services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

// The app imports these namespaces but uses none of their types.
namespace CommunityToolkit.Maui.Animations { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Layouts { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Views { static class NamespaceMarker { } }

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Converters
{
    // Usable as a resource (<toolkit:X />) and inline as a markup extension ({toolkit:X}).
    [AcceptEmptyServiceProvider]
    public abstract class ConverterExtension : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException($"{GetType().Name} converts one way only.");

        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;

        protected static bool HasItems(object value) => value switch
        {
            null => false,
            IEnumerable items => items.GetEnumerator().MoveNext(),
            _ => throw new ArgumentException($"Expected an IEnumerable, got {value.GetType().Name}.", nameof(value)),
        };
    }

    public class InvertedBoolConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
    }

    public class IsNullConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is null;
    }

    public class IsNotNullConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not null;
    }

    public class IsListNullOrEmptyConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !HasItems(value);
    }

    public class IsListNotNullOrEmptyConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => HasItems(value);
    }

    public class IsStringNotNullOrWhiteSpaceConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !string.IsNullOrWhiteSpace(value as string);
    }

    public class BoolToObjectConverter : ConverterExtension
    {
        public object TrueObject { get; set; }

        public object FalseObject { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? TrueObject : FalseObject;

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, TrueObject)) return true;
            if (Equals(value, FalseObject)) return false;
            throw new ArgumentException("The value is neither TrueObject nor FalseObject.", nameof(value));
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    using CommunityToolkit.Maui.Core;

    // This machine has no status bar: the behaviour keeps the colour and style the page asks for.
    public class StatusBarBehavior : Behavior<Page>
    {
        public static readonly BindableProperty StatusBarColorProperty =
            BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);

        public static readonly BindableProperty StatusBarStyleProperty =
            BindableProperty.Create(nameof(StatusBarStyle), typeof(StatusBarStyle), typeof(StatusBarBehavior), StatusBarStyle.Default);

        public Color StatusBarColor
        {
            get => (Color)GetValue(StatusBarColorProperty);
            set => SetValue(StatusBarColorProperty, value);
        }

        public StatusBarStyle StatusBarStyle
        {
            get => (StatusBarStyle)GetValue(StatusBarStyleProperty);
            set => SetValue(StatusBarStyleProperty, value);
        }
    }

    // Nothing is drawn here: the behaviour keeps the tint the icon asks for.
    public class IconTintColorBehavior : Behavior<View>
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
