/*
 * Backs a station picker with recent, nearest, all and searched stations. LoadData fills recent
 * stations, loads the full list once and starts a location lookup for the three nearest stations.
 * Selecting a station records it with the service. A modal picker then hands the station to
 * OnStationSelected and closes itself; otherwise it navigates to departures.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;

namespace WeltaTix.ViewModels
{
	public partial class StationsViewModel : BaseViewModel
	{
		[ObservableProperty]
		private IList<Station> recentStations;

		[ObservableProperty]
		private IList<Station> nearestStations;

		[ObservableProperty]
		private IList<Station> allStations;

		[ObservableProperty]
		private IList<Station> searchResults;

		private string searchText;

		private readonly StationsService stationsService;
		private readonly IGeolocation geolocation;

		/// <summary>
		/// canExec blocks a second selection while the first one's navigation is awaited; isNew
		/// makes the full station list load only on the first LoadData.
		/// </summary>
		private bool canExec = true;
		private bool isNew = true;

		public StationsViewModel(StationsService stationsService, IGeolocation geolocation)
		{
			this.stationsService = stationsService;
			this.geolocation = geolocation;

			CloseCommand = new Command(OnCloseExecuted);
		}

		/// <summary>
		/// A new Command is built on every read. An empty or null query clears the results and
		/// refreshes the nearest stations instead of searching.
		/// </summary>
		public ICommand PerformSearch => new Command<string>(async (query) =>
			{
				if (string.IsNullOrEmpty(query))
				{
					SearchResults = null;
					await GetLocation();
				}
				else
				{
					SearchResults = await stationsService.SearchStations(query);
				}
			});


		public ICommand SelectionChanged => new Command<Station>(async (selected) =>
		{
			if (!canExec)
			{
				return;
			}

			canExec = false;

			stationsService.SelectedStation(selected);

			if (IsModal)
			{
				OnStationSelected(selected);
				await CloseModalPage();
			}
			else
			{
				// Passes the selected CRS code and a fresh Guid as navigation parameters.
				await GoToPage("DeparturesPage", new
				{
					Crs = selected.CrsCode,
					ParamInstance = Guid.NewGuid()
				});
			}

			canExec = true;
		});

		public string SearchText
		{
			get => searchText;
			set
			{
				SetProperty(ref searchText, value);
				OnSearchExecuted();
			}
		}

		private async void OnSearchExecuted()
		{
		}

		public ICommand CloseCommand { get; private set; }
		public Action<Station> OnStationSelected { get; internal set; }
		public bool IsModal { get; set; }

		private async void OnCloseExecuted(object obj)
        {
			// Reports null as the selection before closing, so OnStationSelected must be set or
			// this throws.
			OnStationSelected(null);
			await CloseModalPage();
        }

        public override async Task LoadData()
        {
			RecentStations = await stationsService.GetRecentStations();
			if (isNew)
			{
				isNew = false;
				AllStations = await stationsService.GetStations(true);
			}
			// Not awaited, so LoadData returns before the nearest stations arrive.
			GetLocation();
        }

		private async Task GetLocation()
        {
			var location = await geolocation.GetLastKnownLocationAsync();

			// The last known fix is reused unless it is missing or more than 10 minutes old, e.g.
			// a 15-minute-old fix gives -15, which is below -10, so a fresh location is requested.
			if (location == null ||
				location.Timestamp.Subtract(DateTimeOffset.Now).TotalMinutes < -10)
			{
				location = await geolocation.GetLocationAsync();
			}
				
			if (location != null)
			{
				var stations = await stationsService.GetNearestStations(location.Latitude, location.Longitude, 3, true);

				foreach (var station in stations)
				{
					// Each returned station's distance is updated from the same location before
					// the list is published.
					station.UpdateDistance(location);
				}

				NearestStations = stations;
			}
		}

	}
}
