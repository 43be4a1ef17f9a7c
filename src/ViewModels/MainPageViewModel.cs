/*
 * Drives a home screen made of alert banners, the nearest station with its live departures, and
 * the next trains to each saved destination. LoadLiveTimes runs banners, location, nearest station
 * and destinations in that order, because the trains are planned from the station found in the
 * step before. A loading flag drops a call that arrives while another is running. Network errors
 * in banners, departures and plans are swallowed, so the later steps still run. The other commands
 * open departures, journey editing, option details, banner links or an alert page.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.AppCenter.Crashes;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.Services;

namespace WeltaTix.ViewModels;

public class MainPageViewModel : BaseViewModel
{
    private readonly RainbowBoardService rainbowBoardService;
    private readonly StationsService stationsService;
    private readonly MyJourneysService myJourneysService;
    private readonly JourneyPlannerService journeyPlannerService;
    private readonly IGeolocation geolocation;

    private List<AlertBannerModel> banners;
    private AlertBannerModel currentBanner;
    private bool isLocationShared;
    private Station nearestStation;
    private ObservableCollection<DestinationModel> destinations;
    private bool loading;

    public List<AlertBannerModel> Banners { get => banners; set => SetProperty(ref banners, value); }
    public AlertBannerModel CurrentBanner { get => currentBanner; set => SetProperty(ref currentBanner, value); }
    public bool IsLocationShared { get => isLocationShared; set => SetProperty(ref isLocationShared, value); }
    public Station NearestStation
    {
        get => nearestStation;
        // DepartureTitle is computed from NearestStation, so a change to the station also
        // announces the title.
        set => SetProperty(ref nearestStation, value, onChanged: () => OnPropertyChanged(nameof(DepartureTitle)));
    }
    public ObservableCollection<DestinationModel> Destinations { get => destinations; set => SetProperty(ref destinations, value); }

    /// <summary>
    /// Heads the nearest station: its next live departure once the board has loaded.
    /// </summary>
    public string DepartureTitle
    {
        get
        {
            // The title uses the first live departure. It falls back to "Nearest Station" when
            // there is no station or its departure list is empty.
            var next = NearestStation?.LiveDepartures.FirstOrDefault();
            return next == null ? "Nearest Station" : $"Next train {next.ScheduledDeparture} to {next.Name}";
        }
    }

    public ICommand LoadLiveTimesCommand { get; }
    public ICommand ShareLocationCommand { get; }
    public ICommand GotoStationCommand { get; }
    public ICommand AddEditMyJourneysCommand { get; }
    public ICommand AlertTappedCommand { get; }
    public ICommand JourneyViewCommand { get; }

    public MainPageViewModel(RainbowBoardService rainbowBoardService,
        StationsService stationsService,
        MyJourneysService myJourneysService,
        JourneyPlannerService journeyPlannerService,
        IGeolocation geolocation)
    {
        this.rainbowBoardService = rainbowBoardService;
        this.stationsService = stationsService;
        this.myJourneysService = myJourneysService;
        this.journeyPlannerService = journeyPlannerService;
        this.geolocation = geolocation;

        // The banner that is showing is passed through so that it stays current after the reload.
        LoadLiveTimesCommand = new Command<AlertBannerModel>(async b => await LoadLiveTimes(b));
        ShareLocationCommand = new Command(OnShareLocationExecuted);
        GotoStationCommand = new Command(async () =>
        {
            if (NearestStation != null)
            {
                // A fresh Guid makes each navigation's parameters differ from those of the
                // previous tap.
                await GoToPage("DeparturesPage", new Dictionary<string, object>
                {
                    { "ParamInstance", Guid.NewGuid() },
                    { "Crs", NearestStation.CrsCode }
                });
            }
        });
        AddEditMyJourneysCommand = new Command(async () => await GoToPage("EditMyJourneysPage"));
        AlertTappedCommand = new Command<AlertBannerModel>(OnAlertTappedExecuted);
        // The stations come from the option's own first and last legs, because these options come
        // from a destination's next trains rather than from a search with chosen stations.
        JourneyViewCommand = new Command<JourneyOptionModel>(async option => await GoToPage("JourneyOptionsDetailsPage", new Dictionary<string, object>
        {
            { "JourneyOption", option },
            { "From", option.FirstLeg.Origin },
            { "To", option.LastLeg.Destination }
        }));
    }

    private async void OnShareLocationExecuted()
    {
        // Once permission is granted, a full reload lets GetLocation find a position. The current
        // banner is passed so that it is kept.
        if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
        {
            await LoadLiveTimes(CurrentBanner);
        }
    }

    private async void OnAlertTappedExecuted(AlertBannerModel banner)
    {
        // A command sent without a parameter falls back to the banner that is showing.
        banner ??= CurrentBanner;
        if (banner == null)
        {
            return;
        }

        // A banner with a link opens in the browser. Any other banner opens the AlertPage resolved
        // from Ioc as a modal page, with the banner as its parameter.
        if (!string.IsNullOrEmpty(banner.Url))
        {
            await Browser.Default.OpenAsync(banner.Url);
            return;
        }

        var modal = Ioc.Default.GetService<Views.AlertPage>();
        modal.Parameters = new Dictionary<string, object>
        {
            { "AlertBannerModel", banner }
        };
        await GoToModalPage(modal);
    }

    /// <summary>
    /// Reloads banners, the nearest station with its departures and each destination's next
    /// trains. The banner that was showing stays current when it is still there.
    /// </summary>
    public async Task LoadLiveTimes(AlertBannerModel shownBanner)
    {
        // An overlapping call returns at once with nothing refreshed. It does not wait for the run
        // already in progress.
        if (loading)
        {
            return;
        }

        loading = true;
        try
        {
            await LoadBanners(shownBanner);
            var location = await GetLocation();
            await LoadNearestStation(location);
            await LoadDestinations();
        }
        finally
        {
            // The flag is reset even when a step throws, so that later refreshes are not blocked.
            loading = false;
        }
    }

    private async Task LoadBanners(AlertBannerModel shownBanner)
    {
        try
        {
            var loaded = await rainbowBoardService.GetAlertBanners();
            Banners = loaded;
            // A banner is matched on both Title and RemoteId. If banner "A" with id 7 was showing
            // and the reload returns [B, A/7], A stays current. If A is gone, the first banner is
            // used, and an empty list gives null.
            CurrentBanner = loaded.FirstOrDefault(b => b.Title == shownBanner?.Title && b.RemoteId == shownBanner?.RemoteId)
                ?? loaded.FirstOrDefault();
        }
        catch (Exception ex) when (ex is HttpRequestException or WebException) { }
    }

    private async Task<Location> GetLocation()
    {
        // Permission is only checked here, never requested. A null location then clears the
        // nearest station in the next step.
        if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
        {
            IsLocationShared = false;
            return null;
        }

        var location = await geolocation.GetLastKnownLocationAsync();
        // A last known fix more than 10 minutes old triggers a fresh fix. A fix from 15 minutes
        // ago gives −15 and is refreshed, while one from 5 minutes ago gives −5 and is kept.
        if (location == null || location.Timestamp.Subtract(DateTimeOffset.Now).TotalMinutes < -10)
        {
            location = await geolocation.GetLocationAsync();
        }

        IsLocationShared = location != null;
        return location;
    }

    private async Task LoadNearestStation(Location location)
    {
        if (location == null)
        {
            NearestStation = null;
            return;
        }

        var station = (await stationsService.GetNearestStations(location.Latitude, location.Longitude, 1, true)).FirstOrDefault();
        // When the station is the same one already shown, the existing object is kept. Its
        // departures then remain on screen while they reload, and anything bound to it is not
        // replaced.
        if (station != null && station.CrsCode == NearestStation?.CrsCode)
        {
            station = NearestStation;
        }

        station?.UpdateDistance(location);
        NearestStation = station;

        if (station != null)
        {
            try
            {
                // If the network fails, the station keeps whatever departures it already had.
                await stationsService.PopulateDepartures(station, await stationsService.GetStationStatus(station.CrsCode, 0));
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException) { }
            // This runs after the departures are filled in. The setter fired before they were
            // loaded, or the same object was assigned again.
            OnPropertyChanged(nameof(DepartureTitle));
        }
    }

    private async Task LoadDestinations()
    {
        var saved = await myJourneysService.GetDestinations();

        // Keep the shown items while the saved list is unchanged, so only their trains refresh.
        if (Destinations == null || !saved.Select(d => d.Id).SequenceEqual(Destinations.Select(d => d.Id)))
        {
            // The collection is rebuilt only when the ids differ in membership or order. For
            // example, shown [1,2] against saved [2,1] rebuilds it.
            Destinations = new ObservableCollection<DestinationModel>(saved);
        }

        foreach (var destination in Destinations)
        {
            // Destinations are planned one at a time, each awaiting its own request.
            await LoadNextTrains(destination);
        }
    }

    private async Task LoadNextTrains(DestinationModel destination)
    {
        var origin = NearestStation;
        // A destination with an override location plans from the station nearest to that location
        // instead of the device's nearest station.
        if (destination.OverrideNearest && destination.OverrideLocation != null)
        {
            origin = (await stationsService.GetNearestStations(destination.OverrideLocation.Latitude,
                destination.OverrideLocation.Longitude, 1, true)).FirstOrDefault();
        }

        // When the origin is the destination station itself, no trains are planned and the list is
        // emptied.
        destination.IsNearest = origin != null && origin.CrsCode == destination.Crs;
        if (origin == null || destination.IsNearest)
        {
            // This also empties the list when there is no origin, for example when location is not
            // shared.
            destination.NextTrains.Clear();
            return;
        }

        destination.IsBusy = true;
        try
        {
            var plan = await journeyPlannerService.GetJourneyPlanner(origin.CrsCode, destination.Crs, DateTime.Now, true);
            // The old trains are cleared only once a plan has arrived. They stay visible during
            // the request and after a network failure.
            destination.NextTrains.Clear();
            foreach (var option in plan.Journeys)
            {
                destination.NextTrains.Add(option);
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or WebException) { }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
        }
        finally
        {
            destination.IsBusy = false;
        }
    }
}
