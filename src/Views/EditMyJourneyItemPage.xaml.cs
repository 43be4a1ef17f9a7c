/*
 * Edit page that keeps a map centred for picking a journey item's override location, while the
 * view model reads the map's centre through the GetMapLocation delegate. When the view model's
 * Item changes, the page subscribes to that item's changes and centres the map on the override
 * location, then the device's last known location, then the station, then a fixed fallback. Later
 * Station or OverrideNearest changes recentre through SetLocationDefault, which works off the UI
 * thread and posts the map move back to the main thread. OnAppearing starts the view model's data
 * load without waiting for it.
 */
using CommunityToolkit.Maui.Views;
using WeltaTix.Models;
using WeltaTix.ViewModels;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

namespace WeltaTix.Views;

public partial class EditMyJourneyItemPage : ContentPage
{
    /// <summary>
    /// Used for the initial centring and in SetLocationDefault; any exception it throws is
    /// swallowed so the next fallback applies.
    /// </summary>
    readonly IGeolocation geolocation;

    public EditMyJourneyItemPage(EditMyJourneyItemViewModel viewModel, IGeolocation geolocation)
	{
		InitializeComponent();
		BindingContext = viewModel;
        viewModel.PropertyChanged += ViewModel_PropertyChanged;

        // Read on demand, so it always reflects the map as the user last left it; yields null
        // while the map has no visible region.
        viewModel.GetMapLocation = () => {
            return overrideMap.VisibleRegion?.Center;
        };

        this.geolocation = geolocation;
    }

    private async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(EditMyJourneyItemViewModel.Item))
        {
            var item = ((EditMyJourneyItemViewModel)BindingContext).Item;

            if (item == null)
            {
                return;
            }

            item.PropertyChanged += Item_PropertyChanged;

            var spanLocation = item.OverrideLocation;

            try
            {
                if(spanLocation == null)
                {
                    spanLocation = await geolocation.GetLastKnownLocationAsync();
                }
            }
            catch(Exception) { }

            if(spanLocation == null && item.Station != null)
            {
                spanLocation = new Location(item.Station.Lat, item.Station.Lon);
            }
            // A 0,0 location counts as unset, as does null.
            if(spanLocation == null || (spanLocation.Latitude == 0 && spanLocation.Longitude == 0)) //liverpool
            {
                spanLocation = new Location(53.40768, -2.97883);
            }
            // A 200 m radius around the chosen point.
            var mapSpan = MapSpan.FromCenterAndRadius(spanLocation, Distance.FromMeters(200));
            overrideMap.MoveToRegion(mapSpan);
        }
    }

    async void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if(e.PropertyName == nameof(DestinationModel.Station))
        {
            var item = ((EditMyJourneyItemViewModel)BindingContext).Item;

            if (item == null)
            {
                return;
            }

            if (item.Station == null)
            {
                return;
            }

            // While overriding is on, station changes leave the map alone, so the user's chosen
            // region stays.
            if (item.OverrideNearest)
            {
                return;
            }

            await SetLocationDefault(item);
        }
        else if(e.PropertyName == nameof(DestinationModel.OverrideNearest))
        {
            var item = ((EditMyJourneyItemViewModel)BindingContext).Item;

            if (item == null)
            {
                return;
            }

            // Only switching override on recentres; switching it off does nothing here.
            if (!item.OverrideNearest)
            {
                return;
            }

            //existing location set, ignore
            if (item.OverrideLocation != null && item.OverrideLocation.Latitude != 0)
            {
                return;
            }

            await SetLocationDefault(item);
        }
    }

    async Task SetLocationDefault(DestinationModel item)
    {
        // Runs on a worker thread, so the map move below must be posted to the main thread.
        await Task.Run(async () =>
        {
            //` give a delay else the view doesn't update
            await Task.Delay(300);

            Location location = null;
            try
            {
                location = await geolocation.GetLastKnownLocationAsync();
            }
            catch (Exception) { }

            if (location == null)
            {
                // No 0,0 check or fixed fallback here, unlike the first centring.
                location = new Location(item.Station.Lat, item.Station.Lon);
            }
            var mapSpan = MapSpan.FromCenterAndRadius(location, Distance.FromMeters(200));
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                overrideMap.MoveToRegion(mapSpan);
            });
        });
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Discarded task: the page appears at once while data loads in the background.
        _= Task.Run(async () =>
        {

            await (BindingContext as BaseViewModel)?.LoadData();
        });
    }
}
