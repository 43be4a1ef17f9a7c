/*
 * Drives the departures board for one station. The station comes from a navigation query, the
 * saved preference or the station picker, its departures are loaded through StationsService, and
 * the board can be paged an hour earlier or later. The paging methods share a running time offset,
 * which is reset when the station changes and sent with every status request. The view supplies
 * four callbacks that the paging code awaits before and after each load. When permission is
 * granted, device location is used to update the station's distance.
 */
using WeltaTix.Helpers;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using WeltaTix.Views;
using Microsoft.Maui.ApplicationModel;
using System.Windows.Input;

namespace WeltaTix.ViewModels
{
    public class DeparturesViewModel : BaseViewModel, IQueryAttributable
    {
        protected readonly StationsService stationsService;
        protected readonly IGeolocation geolocation;
        private readonly RatingService ratingService;
        private bool locationEnabled;
        /// <summary>
        /// Minutes from now of the board currently shown; it moves in steps of 60 and is reset to 0
        /// when the station changes.
        /// </summary>
        int timeoffset;
        private Station _station;

        /// <summary>
        /// Set by the view before the load commands can run; LoadOffset awaits them without a null
        /// check.
        /// </summary>
        public Func<Task> OnBeforeLoadingEarlier { get; set; }
        public Func<Task> OnFinishedLoadingEarlier { get; set; }
        public Func<Task> OnBeforeLoadingLater { get; set; }
        public Func<Task> OnFinishedLoadingLater { get; set; }

        public ICommand DisplayTrainProgressCommand { get; private set; }

        public ICommand LoadEarlierCommand { get; set; }
        public ICommand LoadLaterCommand { get; set; }

        protected Location Location { get; set; }

        public bool LocationEnabled
        {
            get { return locationEnabled; }
            set { SetProperty(ref locationEnabled, value); }
        }

        public Station Station { get => _station; set => SetProperty(ref _station, value); }

        public DeparturesViewModel(StationsService stationsService,
            IGeolocation geolocation,
            RatingService ratingService)
        {
            this.stationsService = stationsService;
            this.geolocation = geolocation;
            this.ratingService = ratingService;

            DisplayTrainProgressCommand = new Command<DepartureModel>(OnDisplayTrainProgressExecuted);
            LoadEarlierCommand = new Command(LoadEarlier);
            LoadLaterCommand = new Command(LoadLater);
        }

        public ICommand ChooseStationCommand => new Command(async _ =>
        {
            var chosenStation = await StationsPage.ChooseStation();
            if (chosenStation != null)
                SetCurrentStation(chosenStation);
        });

        /// <summary>
        /// Id of the last navigation query applied, so the same query delivered again is ignored;
        /// it stays Guid.Empty until a query arrives, which LoadData checks.
        /// </summary>
        Guid paramInstance;

        public async void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            if (!query.ContainsKey("ParamInstance") || paramInstance == (Guid)query["ParamInstance"])
            {
                return;
            }

            paramInstance = (Guid)query["ParamInstance"];

            // Crs is optional; when present, the station is looked up by that code and loaded like
            // one chosen by the user.
            if (query.ContainsKey("Crs"))
            {
                SetCurrentStation(await stationsService.GetStationByCrs(query["Crs"].ToString()));
            }
        }

        private async void OnDisplayTrainProgressExecuted(DepartureModel departure)
        {
            var parameters = new Dictionary<string, object>
            {
                { "DepartureModel", departure }
            };

            await GoToPage(nameof(TrainProgressPage), parameters);
        }

        public void LoadLater()
        {
            LoadOffset(60);
        }

        public void LoadEarlier()
        {
            LoadOffset(-60);
        }

        /// <summary>
        /// Offsets add up, so calling LoadLater twice and then LoadEarlier leaves timeoffset at 60.
        /// The status request starts before the before-loading callback is awaited, so the two
        /// overlap, and DeparturesUpdated is blanked to DateTime.MinValue while the board reloads.
        /// Station must already be set.
        /// </summary>
        public async void LoadOffset(int minutes)
        {
            timeoffset += minutes;
            var statusTask = stationsService.GetStationStatus(Station.CrsCode, timeoffset);
            var updated = Station.DeparturesUpdated;
            Station.DeparturesUpdated = DateTime.MinValue;
            SetBusyStatus(true);


            if (minutes > 0)
            {
                await OnBeforeLoadingLater();
            }
            else
            {
                await OnBeforeLoadingEarlier();
            }

            try
            {
                await stationsService.PopulateDepartures(Station, await statusTask);
                SetBusyStatus(false);
                if (minutes > 0)
                {
                    await OnFinishedLoadingLater();
                }
                else
                {
                    await OnFinishedLoadingEarlier();
                }
            }
            catch (Exception ex)
            {
                // Undo the step so the next request starts from the offset the board still shows.
                timeoffset -= minutes;
                // The board still shows the departures it had, so it shows their time again.
                Station.DeparturesUpdated = updated;
                SetBusyStatus(false);
                if (minutes > 0)
                {
                    await OnFinishedLoadingEarlier();
                }
                else
                {
                    await OnFinishedLoadingLater();
                }
            }
            finally
            {
                SetBusyStatus(false);
            }
        }

        public ICommand ClosureBannerCommand => new Command(async _ =>
        {
            // Nothing happens without a banner link; the toolbar colour is picked by OrIfDark from
            // two values.
            if (!string.IsNullOrEmpty(Station.BannerUrl))
            {
                await Browser.Default.OpenAsync(Station.BannerUrl, 
                    new BrowserLaunchOptions 
                    { 
                        PreferredToolbarColor = ColorConstants.OrIfDark("#fae100","#CCA300").ToColor(), 
                        PreferredControlColor = Colors.Black 
                    });
            }
        });

        /// <summary>
        /// Saves the station's code under currentStation so LoadData can bring it back next time,
        /// resets the offset to the current hour and loads the board; errors are shown as an alert
        /// and not rethrown.
        /// </summary>
        public async void SetCurrentStation(Station station)
        {
            SetBusyStatus(true);
            try
            {
                Station = station;
                Preferences.Default.Set("currentStation", Station.CrsCode);
                station.UpdateDistance(Location);
                timeoffset = 0;
                var status = await stationsService.GetStationStatus(Station.CrsCode, timeoffset);
                await stationsService.PopulateDepartures(Station, status);
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert(Shell.Current.Title, 
                    "There was an error loading the departures information.",
                    "Ok");
            }
            finally
            {
                SetBusyStatus(false);
                // Raised even when the same Station instance was set, because PopulateDepartures
                // changes it in place and SetProperty skips equal values.
                OnPropertyChanged(nameof(Station));
            }
        }

        protected virtual void StationSelected(Station station)
        {
        }

        public override async Task LoadData()
        {
            await base.LoadData();
            // A station passed in the query is still being looked up; only without one does the last station come back.
            if (Station == null && paramInstance == Guid.Empty)
            {
                SetCurrentStation(await stationsService.GetStationByCrs(
                    Preferences.Default.Get("currentStation", "LVC")));
            }

            // Location is read only when the permission is already granted, so no prompt is shown
            // here, and GetLocation is started without waiting for it.
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
            {
                LocationEnabled = true;

                GetLocation();
            }
            await ratingService.PositiveInteraction();
        }

        private async Task GetLocation()
        {
            Location = await geolocation.GetLastKnownLocationAsync();
            // A last known fix older than ten minutes is replaced by a fresh one: a timestamp 15
            // minutes ago gives -15, which is below -10, so GetLocationAsync is called.
            if (Location == null || Location.Timestamp.Subtract(DateTime.Now).TotalMinutes < -10)
            {
                Location = await geolocation.GetLocationAsync();
            }

            // Distance is updated only once a station is loaded; SetCurrentStation applies the
            // stored Location itself.
            if (Station != null)
            {
                Station.UpdateDistance(Location);
            }
        }
    }
}
