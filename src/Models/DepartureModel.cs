/*
 * Describes one departure for display. The actual and scheduled times and the delay flag raise
 * change notifications, so bound views refresh when they are updated in place. Its other
 * properties are plain, and BusOrPlatform, LineModel and HasLine are worked out on each read.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using WeltaTix.Helpers;

namespace WeltaTix.Models
{
    public class DepartureModel : ObservableObject
    {
        private string actualDeparture;
        private string scheduledDeparture;
        private bool isDelayed;

        public string DestinationCRS { get; set; }
        public string OriginCRS { get; set; }
        public string ServiceId { get; set; }
        public string Name { get; set; }
        public string ActualDeparture
        {
            get { return actualDeparture; }
            set { SetProperty(ref actualDeparture, value); }
        }
        public string ScheduledDeparture
        {
            get { return scheduledDeparture; }
            set { SetProperty(ref scheduledDeparture, value); }
        }
        public string Platform { get; set; }
        public bool IsDelayed
        {
            get { return isDelayed; }
            set { SetProperty(ref isDelayed, value); }
        }
        public string Via { get; set; }
        public bool IsBus { get; set; }
        public string BusOrPlatform
        {
            get
            {
                // A bus shows Bus whatever its platform; a train with a blank or missing platform
                // shows an empty string, and otherwise shows text such as Platform 3.
                if (!IsBus)
                {
                    if (string.IsNullOrWhiteSpace(Platform)) return "";

                    return $"Platform {Platform}";
                }

                return "Bus";
            }
        }
        public string Line { get; set; }

        /// <summary>
        /// First throws if GetLineModels returns no entries for this Line.
        /// </summary>
        public LineModel LineModel => LineModel.GetLineModels(Line).First();

        public string ConnectingLine { get; set; } = "";
        private Color backgroundColor = ColorConstants.OrIfDark(Colors.White, Colors.Black);
        public Color ConnectingLineColor { get; set; }
        /// <summary>
        /// A blank or whitespace ConnectingLine counts as no line, and it starts as an empty
        /// string.
        /// </summary>
        public bool HasLine => !string.IsNullOrWhiteSpace(ConnectingLine);
        public ObservableCollection<ITrainProgressModel> Calling { get; set; } = new ObservableCollection<ITrainProgressModel>();
        public string Description { get; set; }
    }
}
