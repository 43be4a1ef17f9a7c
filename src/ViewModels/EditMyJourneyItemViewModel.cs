/*
 * Edits one saved journey destination in a modal page. The item arrives as the DestinationModel
 * navigation parameter, and its station is looked up from its code and kept in step whenever that
 * code changes. Saving writes the item through MyJourneysService and closes the modal unless an
 * error comes back.
 */
using WeltaTix.Helpers;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using WeltaTix.Views;
using System.Windows.Input;

namespace WeltaTix.ViewModels
{
    [QueryProperty(nameof(Item), "DestinationModel")]
    public class EditMyJourneyItemViewModel : BaseViewModel
    {
        private readonly MyJourneysService myJourneysService;
        private readonly StationsService stationsService;
        private DestinationModel item;
        private Station station;
        public DestinationModel Item
        {
            get { return item; }
            set { SetProperty(ref item, value); }
        }

        public Station Station
        {
            get { return station; }
            set { SetProperty(ref station, value); }
        }

        public ICommand SaveCommand { get; set; }
        public ICommand ChooseStationCommand { get; set; }
        public Func<Location> GetMapLocation { get; set; }

        public EditMyJourneyItemViewModel(MyJourneysService myJourneysService,
            StationsService stationsService)
        {
            this.myJourneysService = myJourneysService;
            this.stationsService = stationsService;
            SaveCommand = new Command(SaveExecuted);
            ChooseStationCommand = new Command(ChooseStation);
        }

        private async void ChooseStation()
        {
            var chosenStation = await StationsPage.ChooseStation();
            if (chosenStation != null)
            {
                // If the item raises a change for Crs, Item_PropertyChanged refreshes Station from
                // the new code.
                item.Station = chosenStation;
                item.Crs = chosenStation.CrsCode;
            }
        }

        /// <summary>
        /// Setting Item triggers a station lookup and subscribes to the item's own changes, so
        /// later Crs edits also refresh Station.
        /// </summary>
        protected async override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == nameof(Item) && Item != null)
            {
                await UpdateStation();
                Item.PropertyChanged += Item_PropertyChanged;
            }
        }

        private async void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Item.Crs))
            {
                await UpdateStation();
            }
        }

        private async Task UpdateStation()
        {
            // A blank or whitespace code clears Station instead of looking it up.
            if (string.IsNullOrWhiteSpace(item.Crs))
            {
                Station = null;
                return;
            }
            Station = await stationsService.GetStationByCrs(item.Crs);
        }

        private async void SaveExecuted()
        {
            // With OverrideNearest set, the location comes from the map through GetMapLocation,
            // which the view must assign; otherwise any stored override is cleared.
            if (Item.OverrideNearest)
            {
                Item.OverrideLocation = GetMapLocation.Invoke();
            }
            else
            {
                Item.OverrideLocation = null;
            }

            // Save returns an error message, or null on success; only success closes the modal.
            var error = await myJourneysService.Save(Item);
            if (error != null)
            {
                await Shell.Current.DisplayAlert("Error", error, "Ok");
            }
            else
            {
                await CloseModalPage();
            }
        }
    }
}
