using CommunityToolkit.Mvvm.ComponentModel;

namespace WeltaTix.Models
{
    /// <summary>
    /// One calling point on a route. IsPassed depends on the clock rather than a setter, so a
    /// per-instance timer raises it every second until the stop is passed.
    /// </summary>
    public class TrainProgressModel : ObservableObject, ITrainProgressModel
    {
        private IDispatcherTimer timer = Application.Current.Dispatcher.CreateTimer();

        public string ConnectingLines { get; internal set; } = "";

        public TrainProgressModel()
        {
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsPassed));
            // A passed stop stays passed, so its timer stops and lets the model go.
            if (StopTime != default && IsPassed)
                timer.Stop();
        }

        public string ActualArrival { get; set; }
        public string ActualDeparture { get; set; }
        public string ActualDepartureIfDelayed => IsDelayed ? ActualDeparture : null;
        /// <summary>
        /// Delayed only when ActualDeparture is present, is not "On time", and differs from the
        /// scheduled string. For example, "12:07" against a scheduled "12:05" counts as delayed.
        /// </summary>
        public bool IsDelayed => ActualDeparture != "On time" && ActualDeparture != ScheduledDeparture && ActualDeparture != null;
        public string ScheduledArrival { get; set; }
        public string ScheduledDeparture { get; set; }
        public string HeadingCrs { get; set; }
        public string StationCrs { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool OnWirral { get; set; }
        public LineModel ConnectingLineModel => LineModel.GetLineModels(ConnectingLines).FirstOrDefault();
        public bool IsStart { get; set; } = false;
        public bool IsEnd { get; set; } = false;
        public DateTime SectionStart { get; set; }
        public DateTime SectionEnd { get; set; }
        public DateTime StopTime { get; set; }
        public bool IsPassed => StopTime < DateTime.Now;
    }
}
