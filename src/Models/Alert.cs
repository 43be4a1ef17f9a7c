/*
 * Holds a saved journey alert: a daily time window, start and end station codes, and a set of
 * weekdays kept as AlertDays flags in one field. The seven OnXxx booleans read and write single
 * bits of that field. The DayTapped command toggles a bit from a numeric string and raises change
 * notifications for the field and all seven booleans. The file also defines AlertBannerModel, a
 * banner description with default colours, and CustomPin, a map pin with a bindable image source.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WeltaTix.Converters;
using WeltaTix.Helpers;
using WeltaTix.Models.Data;
using System;
using System.Text.Json.Serialization;
using System.Windows.Input;

namespace WeltaTix.Models
{
    public class Alert : ObservableObject
    {
        public Alert()
        {
            // The command parameter must be the integer value of one AlertDays flag as text;
            // int.Parse throws on anything non-numeric. XOR toggles that bit, so tapping a set day
            // clears it and tapping again sets it. All seven day booleans are notified, so the
            // bound one updates whichever it is.
            DayTapped = new Command<string>((day) =>
            {
                var flag = int.Parse(day);
                DaysOfWeek ^= (AlertDays)flag;
                OnPropertyChanged(nameof(DaysOfWeek));
                OnPropertyChanged(nameof(OnMon));
                OnPropertyChanged(nameof(OnTue));
                OnPropertyChanged(nameof(OnWed));
                OnPropertyChanged(nameof(OnThu));
                OnPropertyChanged(nameof(OnFri));
                OnPropertyChanged(nameof(OnSat));
                OnPropertyChanged(nameof(OnSun));
            });
        }

        public ICommand DayTapped { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Plain auto-property with no change notification; assigning it directly, or through the
        /// OnXxx setters, raises no events. Only DayTapped notifies.
        /// </summary>
        public AlertDays DaysOfWeek { get; set; }

        private TimeSpan startTime, endTime;

        [JsonTimeSpanTicksFormat]
        public TimeSpan StartTime { get => startTime; set => SetProperty(ref startTime, value); }

        [JsonTimeSpanTicksFormat]
        public TimeSpan EndTime { get => endTime; set => SetProperty(ref endTime, value); }

        public string Updated { get; set; }

        public string StartCRS { get; set; }

        public string EndCRS { get; set; }

        /// <summary>
        /// Only the CRS strings are serialized; this and the other ignored station and destination
        /// objects are empty after deserialization until something assigns them.
        /// </summary>
        [JsonIgnore]
        public Station StartStation { get; set; }

        [JsonIgnore]
        public Station EndStation { get; set; }

        [JsonIgnore]
        public DestinationModel StartDestination { get; set; }

        [JsonIgnore]
        public DestinationModel EndDestination { get; set; }

        public bool OnMon
        {
            get => DaysOfWeek.HasFlag(AlertDays.Monday);
            set => SetDay(AlertDays.Monday, value);
        }

        public bool OnTue
        {
            get => DaysOfWeek.HasFlag(AlertDays.Tuesday);
            set => SetDay(AlertDays.Tuesday, value);
        }

        public bool OnWed
        {
            get => DaysOfWeek.HasFlag(AlertDays.Wednesday);
            set => SetDay(AlertDays.Wednesday, value);
        }

        public bool OnThu
        {
            get => DaysOfWeek.HasFlag(AlertDays.Thursday);
            set => SetDay(AlertDays.Thursday, value);
        }

        public bool OnFri
        {
            get => DaysOfWeek.HasFlag(AlertDays.Friday);
            set => SetDay(AlertDays.Friday, value);
        }

        public bool OnSat
        {
            get => DaysOfWeek.HasFlag(AlertDays.Saturday);
            set => SetDay(AlertDays.Saturday, value);
        }

        public bool OnSun
        {
            get => DaysOfWeek.HasFlag(AlertDays.Sunday);
            set => SetDay(AlertDays.Sunday, value);
        }

        /// <summary>
        /// The bit is flipped only when its state differs from the requested value, so setting true
        /// on a day that is already set leaves it set, where a bare XOR would clear it.
        /// </summary>
        private void SetDay(AlertDays day, bool value)
        {
            if (DaysOfWeek.HasFlag(day) != value)
            {
                DaysOfWeek ^= day;
            }
        }
    }

    public class AlertBannerModel
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public string RemoteId { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// True only for a non-null, non-empty Image string.
        /// </summary>
        public bool IsImage => !string.IsNullOrEmpty(Image);

        public string Background { get; set; }

        public string Url { get; set; }

        public GradientColors BackgroundColor { get; set; } = Helpers.ColorConstants.AlertBanners.Minor;

        /// <summary>
        /// Colour channels here are fractions from 0 to 1, so the default is white at half opacity.
        /// </summary>
        public Color IndicatorColor { get; set; } = Color.FromRgba(1, 1, 1, 0.5);
    }

    public class CustomPin : Microsoft.Maui.Controls.Maps.Pin
    {
        public virtual ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Registers the ImageSource wrapper above as a bindable property owned by CustomPin, so it
        /// can be data-bound and styled.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(CustomPin));
    }
}
