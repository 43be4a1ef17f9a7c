/*
 * Holds a chosen date and time with a return flag for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace WeltaTix.Models
{
    public class TimeModel : ObservableObject
    {
        private bool isReturn;
        private DateTime time;

        public string Description { get; set; }

        public DateTime Time
        {
            get { return time; }
            // Setting Time also raises a change for SelectedDateTime, which shows it with the
            // current culture's short date and short time pattern.
            set { SetProperty(ref time, value); OnPropertyChanged(nameof(SelectedDateTime)); }
        }

        public string SelectedDateTime => time.ToString("g");

        public bool IsReturn 
        {
            get { return isReturn; }
            set { SetProperty(ref isReturn, value); }
        }
    }
}
