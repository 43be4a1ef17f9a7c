/*
 * Shows map pins on an Android Google map, with custom pins drawn using their own image. The
 * handler swaps in a property mapper whose Pins entry removes every marker it has placed and
 * re-adds all pins. A MapCallbackHandler, registered when the view connects, re-runs that mapping
 * once the GoogleMap is ready, because adding pins is skipped while the map or Maui context is
 * still null. The Markers list is the handler's record of placed markers, and each pin's MarkerId
 * marks it as placed.
 */
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Microsoft.Maui;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using WeltaTix.Models;

namespace WeltaTix.Platforms.Android;

public class CustomMapHandler : MapHandler
{
    /// <summary>
    /// Copies MapHandler.Mapper and overrides only the Pins entry, so every other map property
    /// keeps the base behaviour.
    /// </summary>
    public static readonly IPropertyMapper<IMap, IMapHandler> CustomMapper
        = new PropertyMapper<IMap, IMapHandler>(MapHandler.Mapper)
        {
            [nameof(IMap.Pins)] = MapPins //MapPins for GoogleMap
        };

    public List<global::Android.Gms.Maps.Model.Marker> Markers { get; } = new();

    public CustomMapHandler() : base(CustomMapper, MapHandler.CommandMapper)
    {
    }

    protected override void ConnectHandler(global::Android.Gms.Maps.MapView platformView)
    {
        base.ConnectHandler(platformView);
        var mapCallbackHandler = new MapCallbackHandler(this);
        // Pins mapped before the map is ready are dropped by AddPins, so the ready callback asks
        // for the Pins mapping again.
        base.PlatformView.GetMapAsync(mapCallbackHandler);
    }

    static void MapPins(IMapHandler handler, IMap map)
    {
        if (handler is CustomMapHandler customMapHandler)
        {
            // Takes the old markers off the map, so the current pins are all added again.
            customMapHandler.Markers.ForEach(marker => marker.Remove());
            customMapHandler.Markers.Clear();
            foreach (var pin in map.Pins)
                pin.MarkerId = null;

            customMapHandler.AddPins(map.Pins);
        }
    }

    void AddPins(IEnumerable<IMapPin> mapPins)
    {
        if (Map == null || MauiContext == null)
        {
            return;
        }

        foreach (var pin in mapPins.Where(p => p.MarkerId == null))
        {
            if (pin.ToHandler(MauiContext) is IMapPinHandler handler)
            {
                var markerOption = handler.PlatformView;
                if (pin is CustomPin customPin)
                {
                    // The image loads asynchronously, so a custom pin's marker may be added after
                    // the markers for plain pins. If the result is not a BitmapDrawable, the
                    // marker still goes in with the icon the pin handler set.
                    customPin.ImageSource.LoadImage(MauiContext, result =>
                    {
                        if (result?.Value is BitmapDrawable bitmapDrawable)
                        {
                            //the result IImageSourceServiceResult.Value is a Drawable so cast to a BitmapDrawable then .Bitmap
                            markerOption.SetIcon(BitmapDescriptorFactory.FromBitmap(bitmapDrawable.Bitmap!));
                        }
                        AddMarker(Map, pin, Markers, markerOption);
                    });
                }
                else
                {
                    AddMarker(Map, pin, Markers, markerOption);
                }
            }
        }
    }

    static void AddMarker(global::Android.Gms.Maps.GoogleMap map, IMapPin pin, List<global::Android.Gms.Maps.Model.Marker> markers, MarkerOptions markerOption)
    {
        var marker = map.AddMarker(markerOption)!;
        // Storing the id marks the pin as placed, and the marker goes into the list so the next
        // Pins mapping can remove it.
        pin.MarkerId = marker.Id;
        markers.Add(marker);
    }
}

public class MapCallbackHandler : Java.Lang.Object, global::Android.Gms.Maps.IOnMapReadyCallback
{
    readonly IMapHandler mapHandler;

    public MapCallbackHandler(IMapHandler mapHandler)
    {
        this.mapHandler = mapHandler;
    }

    public void OnMapReady(global::Android.Gms.Maps.GoogleMap googleMap)
    {
        mapHandler.UpdateValue(nameof(IMap.Pins));
    }
}
