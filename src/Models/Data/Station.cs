/*
 * Station record stored in SQLite, where members marked Ignore are runtime-only and not stored as
 * columns. It raises change notifications for its banner, closure, distance and departure-time
 * properties so bound views refresh. It offers two commands: one opens the device map at the
 * station's coordinates and one pushes a modal facilities page. Each instance starts a timer that
 * raises a change for DeparturesUpdated every second, so bindings to it read the value again.
 */
using Microsoft.AppCenter.Crashes;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WeltaTix.Helpers;
using WeltaTix.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace WeltaTix.Models.Data
{
    public class Station : ObservableObject
    {
        private string bannerImage;
        private string bannerUrl;
        private bool isClosed;
        private double? distanceFromCurrentLocation;
        /// <summary>
        /// Starts as an empty collection per instance rather than null.
        /// </summary>
        [Ignore] public ObservableCollection<DepartureModel> LiveDepartures { get; set; } = new ObservableCollection<DepartureModel>();
        private DateTime departuresUpdated;

        [Ignore] public bool ShowLargeIcon { get; set; } = true;

        public Station()
        {
            DirectionsCommand = new Command(DirectionsCommandExecuted);
            FacilitiesCommand = new Command(FacilitiesCommandExecuted);

            // Only the notification fires here; the value itself stays the same, once a second
            // from construction on.
            TimerMethod.EverySecond(() => OnPropertyChanged(nameof(DeparturesUpdated)));
        }

        [Ignore] public ICommand DirectionsCommand { get; set; }
        [Ignore] public ICommand FacilitiesCommand { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsBramevik { get; set; }
        public bool OnWirral { get; set; }
        public string CrsCode { get; set; }
        public string TipLoc { get; set; }
        public string HTMLInfo { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public string Lines { get; set; }
        public string ClosureBanner { get; set; }
        public string ClosureUrl { get; set; }
        public DateTime? ClosureStart { get; set; }
        public DateTime? ClosureEnd { get; set; }
        public string BannerImage
        {
            get { return bannerImage; }
            set { SetProperty(ref bannerImage, value); }
        }
        public string BannerUrl
        {
            get { return bannerUrl; }
            set { SetProperty(ref bannerUrl, value); }
        }
        public bool IsClosed
        {
            get { return isClosed; }
            set { SetProperty(ref isClosed, value); }
        }
        public FacilityTypes Facilities { get; set; }
        /// <summary>
        /// Built fresh from Lat and Lon on each read.
        /// </summary>
        [Ignore] public Location Location => new Location(Lat, Lon);
        [Ignore] public double? DistanceFromCurrentLocation 
        { 
            get { return distanceFromCurrentLocation; }
            // Only UpdateDistance sets this, and SetProperty raises a notification only when the
            // value differs.
            private set { SetProperty(ref distanceFromCurrentLocation, value); }
        }
        /// <summary>
        /// Parsed again from the Lines string on each read.
        /// </summary>
        [Ignore] public IEnumerable<LineModel> LineModels { get { return LineModel.GetLineModels(Lines); } }
        [Ignore] public DateTime DeparturesUpdated
        {
            get { return departuresUpdated; }
            set { SetProperty(ref departuresUpdated, value); }
        }

        /// <summary>
        /// Picks the map pin image from ShowLargeIcon, which starts true.
        /// </summary>
        [Ignore] public string PinImage => ShowLargeIcon ? "pin_droid" : "pin_small";

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Async void so it can serve as a command action; a failure to open the map is reported to
        /// App Center as an error tagged with the station name instead of being thrown.
        /// </summary>
        public async void DirectionsCommandExecuted()
        {
            var options = new MapLaunchOptions { Name = Name };

            try
            {
                await Map.Default.OpenAsync(Location, options);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    { "Where", "Getting directions" },
                    { "Station", Name },
                });
            }
        }

        public async void FacilitiesCommandExecuted()
        {
            NavigationPage navigationPage = null;

            var page = new FacilitiesPage(this);

            // Tablets get the page inside a NavigationPageSheet and other devices a plain
            // NavigationPage; both are titled Facilities and pushed modally on the current shell.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                navigationPage = new Controls.NavigationPageSheet(page) { Title = "Facilities" };
            }
            else
            {
                navigationPage = new NavigationPage(page)
                {
                    Title = "Facilities",
                };
            }

            await Shell.Current.Navigation.PushModalAsync(navigationPage);
        }

        public void UpdateDistance(Location location)
        {
            if (location != null)
            {
                // The distance is in kilometres; a null location leaves the previous distance in
                // place, and that starts as null.
                DistanceFromCurrentLocation = Location.CalculateDistance(location, DistanceUnits.Kilometers);
            }
        }
    }
}
