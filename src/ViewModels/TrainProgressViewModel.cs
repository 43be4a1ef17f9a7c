/*
 * Shows the calling points of one departure. Shell navigation delivers the DepartureModel, whose
 * calling points are filled through StationsService while the busy status is shown. The first
 * not-yet-passed train stop becomes the current progress, then LoadData starts on the thread pool.
 */
using WeltaTix.Models;
using WeltaTix.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace WeltaTix.ViewModels
{
    public class TrainProgressViewModel : BaseViewModel, IQueryAttributable
    {
        private readonly StationsService stationsService;

        public DepartureModel DepartureModel { get; set; }

        public ObservableCollection<ITrainProgressModel> Places { get; private set; }

        private ITrainProgressModel currentProgress;
        public ITrainProgressModel CurrentProgress 
        { 
            get => currentProgress; 
            set => SetProperty(ref currentProgress, value);
        }

        public TrainProgressViewModel(StationsService stationsService)
        {
            this.stationsService = stationsService;
        }

        public async void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            if (query != null && query.Count > 0)
            {
                // A non-empty query without this key throws KeyNotFoundException; a value of
                // another type becomes null. A null or empty query keeps the previous model.
                DepartureModel = query["DepartureModel"] as DepartureModel;
            }
            OnPropertyChanged(nameof(DepartureModel));

            if (DepartureModel != null)
            {
                try
                {
                    SetBusyStatus(true);
                    // Any failure is reported to AppCenter and swallowed, and the finally block
                    // always clears the busy status.
                    await stationsService.PopulateCalling(DepartureModel);
                }
                catch (Exception ex)
                {

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
                finally
                {
                    SetBusyStatus(false);
                }
            }

            // Notified again after the calling points are filled, so bindings see the populated
            // model.
            OnPropertyChanged(nameof(DepartureModel));

            // Only TrainProgressModel entries qualify; the result is null when none is unpassed or
            // there is no model.
            this.CurrentProgress = DepartureModel?.Calling.FirstOrDefault(c => c is TrainProgressModel && !c.IsPassed);
            // LoadData runs on the thread pool and is not awaited.
            _ = Task.Run(LoadData);
        }
    }
}
