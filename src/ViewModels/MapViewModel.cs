/*
 * Drives a map screen on top of the departures logic. Loading fills the station list and then
 * fetches line status, and choosing a station recenters the map and raises a selection flag.
 * Selection arrives through the inherited Station property, and the property-change override turns
 * a non-null Station into a StationSelected call. The view must assign UpdateMapLocation before
 * the view model can move the map; until then a selection only sets the flag.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;
using MvvmHelpers;
using WeltaTix.Extensions;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;

namespace WeltaTix.ViewModels
{
    public class MapViewModel : DeparturesViewModel
    {
        public LineStatusViewModel LineStatusViewModel { get; }
        public ObservableRangeCollection<Station> Stations { get; private set; }

        /// <summary>
        /// Takes a center and an optional zoom distance. It is invoked null-conditionally, so an
        /// unassigned callback is skipped.
        /// </summary>
        public Action<Location, Distance?> UpdateMapLocation { get; internal set; }

        private bool isStationSelected;
        public bool IsStationSelected { get => isStationSelected; set => SetProperty(ref isStationSelected, value); }

        public ICommand ChangeSelectionCommand { get; }

        public MapViewModel(LineStatusViewModel lineStatusViewModel, StationsService stationsService,
            IGeolocation geolocation, RatingService ratingService)
            : base(stationsService, geolocation, ratingService)
        {
            LineStatusViewModel = lineStatusViewModel;
            this.ratingService = ratingService;
            Stations = new ObservableRangeCollection<Station>();
            // Only clears the flag and leaves the Station value as it was.
            ChangeSelectionCommand = new Command(() => IsStationSelected = false);
        }

        /// <summary>
        /// Null until the first map change, true after a radius under 3 km, false after one over 3
        /// km.
        /// </summary>
        private bool? showingLargeIcon = null;

        private readonly RatingService ratingService;

        public async Task MapViewChanged(MapSpan span)
        {
            // A radius of exactly 3 km matches neither branch, so the previous value stays.
            if (span.Radius.Kilometers < 3)
            {
                if (showingLargeIcon == null || showingLargeIcon == false)
                {
                    showingLargeIcon = true;
                }
            }
            if (span.Radius.Kilometers > 3)
            {
                if (showingLargeIcon == null | showingLargeIcon == true)
                {
                    showingLargeIcon = false;
                }
            }
        }

        public async Task MapLoaded()
        {
            var stations = await stationsService.GetStations(true);
            // The additions are posted to the UI thread and not awaited, so line status loading
            // can begin before the stations appear. Stations are appended to the list, not
            // replaced.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Stations.AddRange(stations, NotifyCollectionChangedAction.Add);
                OnPropertyChanged(nameof(Stations));
            });

            // Network failures while loading line status are swallowed so the map still shows its
            // stations. Other exceptions reach the caller.
            try
            {
                await LineStatusViewModel.LoadData();
            }
            catch (Exception e) when (e is HttpRequestException
                                   || e is WebException)
            {
            }
        }

        protected override void StationSelected(Station station)
        {
            UpdateMapLocation?.Invoke(station.Location, Distance.FromMeters(500));
            IsStationSelected = true;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A change of Station to null does not clear IsStationSelected.
            if (e.PropertyName == nameof(Station) && Station != null)
            {
                StationSelected(Station);
            }
        }
    }
}
