// Stand-in for Microsoft.Maui.Controls.Maps and Microsoft.Maui.Maps (not served here): the map model with pins, elements, regions and distances; nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Maps;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Controls.Maps")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Maps")]

namespace Microsoft.Maui.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public readonly struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new(meters);
        public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);
        public static Distance FromMiles(double miles) => new(miles * MetersPerMile);

        public override string ToString() => $"{Meters:0.#} m";
    }

    public sealed class MapSpan
    {
        internal const double KilometersPerDegree = 111.32;
        const double MinimumDegrees = 1e-6;

        public MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center ?? throw new ArgumentNullException(nameof(center));
            LatitudeDegrees = Math.Clamp(Math.Abs(latitudeDegrees), MinimumDegrees, 90);
            LongitudeDegrees = Math.Clamp(Math.Abs(longitudeDegrees), MinimumDegrees, 180);
        }

        public Location Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // Half the smaller of the two spans, in distance at the centre's latitude.
        public Distance Radius => Distance.FromKilometers(
            Math.Min(LatitudeDegrees * KilometersPerDegree, LongitudeDegrees * KilometersPerLongitudeDegree(Center.Latitude)) / 2);

        public static MapSpan FromCenterAndRadius(Location center, Distance radius)
        {
            ArgumentNullException.ThrowIfNull(center);
            var spanKm = 2 * radius.Kilometers;
            return new MapSpan(center, spanKm / KilometersPerDegree, spanKm / KilometersPerLongitudeDegree(center.Latitude));
        }

        static double KilometersPerLongitudeDegree(double latitude) =>
            KilometersPerDegree * Math.Max(Math.Cos(latitude * Math.PI / 180), 1e-6);

        public override string ToString() => $"{Center.Latitude},{Center.Longitude} ±{LatitudeDegrees}°/{LongitudeDegrees}°";
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class MapsAppHostBuilderExtensions
    {
        /// <summary>
        /// This registers nothing and returns the builder as it is, whereas the maps package
        /// registers the map's handlers here.
        /// </summary>
        public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) => builder;
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Location location) => Location = location;

        public Location Location { get; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin));
        public static readonly BindableProperty LocationProperty = BindableProperty.Create(nameof(Location), typeof(Location), typeof(Pin));
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public Location Location { get => (Location)GetValue(LocationProperty); set => SetValue(LocationProperty, value); }
        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;
        public event EventHandler<PinClickedEventArgs> InfoWindowClicked;

        // A tap on the marker; returns whether a handler asked to hide the info window.
        public bool SendMarkerClick() => Raise(MarkerClicked);

        // A tap on the marker's info window; returns whether a handler asked to hide it.
        public bool SendInfoWindowClick() => Raise(InfoWindowClicked);

        bool Raise(EventHandler<PinClickedEventArgs> handler)
        {
            var args = new PinClickedEventArgs();
            handler?.Invoke(this, args);
            return args.HideInfoWindow;
        }
    }

    public class MapElement : Element
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(MapElement), Colors.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(MapElement), 5f);

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
    }

    public class Polyline : MapElement
    {
        public IList<Location> Geopath { get; } = new ObservableCollection<Location>();
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty IsTrafficEnabledProperty = BindableProperty.Create(nameof(IsTrafficEnabled), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty IsScrollEnabledProperty = BindableProperty.Create(nameof(IsScrollEnabled), typeof(bool), typeof(Map), true);
        public static readonly BindableProperty IsZoomEnabledProperty = BindableProperty.Create(nameof(IsZoomEnabled), typeof(bool), typeof(Map), true);
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map),
            propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map),
            propertyChanged: (b, o, n) => ((Map)b).CreatePinItems());
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.Create(nameof(ItemTemplateSelector), typeof(DataTemplateSelector), typeof(Map),
            propertyChanged: (b, o, n) => ((Map)b).CreatePinItems());

        readonly ObservableCollection<Pin> pins = new();
        readonly ObservableCollection<MapElement> mapElements = new();
        readonly HashSet<Pin> itemPins = new(), shownPins = new();
        readonly HashSet<MapElement> shownElements = new();
        MapSpan visibleRegion;

        public Map()
        {
            pins.CollectionChanged += (s, e) =>
            {
                if (e.NewItems?.Cast<Pin>().Any(p => p.Label == null) == true)
                    throw new ArgumentException("Pin must have a Label to be added to a map");
                itemPins.IntersectWith(pins);
                SyncLogicalChildren(shownPins, pins);
            };
            mapElements.CollectionChanged += (s, e) => SyncLogicalChildren(shownElements, mapElements);
        }

        /// <summary>
        /// VisibleRegion is this span at once and no PropertyChanged is raised, whereas a drawn map
        /// reports its region only after the platform has shown it.
        /// </summary>
        public Map(MapSpan region) : this() => visibleRegion = region ?? throw new ArgumentNullException(nameof(region));

        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public bool IsTrafficEnabled { get => (bool)GetValue(IsTrafficEnabledProperty); set => SetValue(IsTrafficEnabledProperty, value); }
        public bool IsScrollEnabled { get => (bool)GetValue(IsScrollEnabledProperty); set => SetValue(IsScrollEnabledProperty, value); }
        public bool IsZoomEnabled { get => (bool)GetValue(IsZoomEnabledProperty); set => SetValue(IsZoomEnabledProperty, value); }
        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplateSelector ItemTemplateSelector { get => (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); set => SetValue(ItemTemplateSelectorProperty, value); }

        public IList<Pin> Pins => pins;
        public IList<MapElement> MapElements => mapElements;

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set { visibleRegion = value; OnPropertyChanged(); }
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        // With no map on screen, the region asked for is the region shown.
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));

        // A tap on the map at a location.
        public void SendMapClicked(Location location) => MapClicked?.Invoke(this, new MapClickedEventArgs(location));

        // Pins and map elements are the map's logical children, as they are in a drawn map.
        void SyncLogicalChildren<T>(HashSet<T> shown, IEnumerable<T> now) where T : Element
        {
            var current = now.ToHashSet();
            foreach (var gone in shown.Except(current).ToList()) RemoveLogicalChild(gone);
            foreach (var added in current.Except(shown).ToList()) AddLogicalChild(added);
            shown.Clear();
            shown.UnionWith(current);
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldObservable) oldObservable.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (newSource is INotifyCollectionChanged newObservable) newObservable.CollectionChanged += OnItemsSourceCollectionChanged;
            CreatePinItems();
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItems(e.NewItems, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItems(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveItems(e.OldItems);
                    AddItems(e.NewItems, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    CreatePinItems();
                    break;
            }
        }

        void CreatePinItems()
        {
            foreach (var pin in pins.Where(itemPins.Contains).ToList())
                pins.Remove(pin);
            if (ItemsSource != null)
                AddItems(ItemsSource, -1);
        }

        void AddItems(IEnumerable items, int index)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                var template = ItemTemplateSelector?.SelectTemplate(item, this) ?? ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, this);
                if (template == null) continue;
                if (template.CreateContent() is not Pin pin)
                    throw new InvalidOperationException("A Map item template must make a Pin.");
                pin.BindingContext = item;
                if (index >= 0 && index <= pins.Count) pins.Insert(index++, pin);
                else pins.Add(pin);
                itemPins.Add(pin);
            }
        }

        void RemoveItems(IList items)
        {
            foreach (var item in items ?? Array.Empty<object>())
            {
                var pin = pins.FirstOrDefault(p => itemPins.Contains(p) && Equals(p.BindingContext, item));
                if (pin != null) pins.Remove(pin);
            }
        }
    }
}
