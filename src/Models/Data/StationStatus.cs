using WeltaTix.Converters;

namespace WeltaTix.Models.Data
{
    public class StationStatus
    {
        public string BannerImage { get; set; }
        public string BannerUrl { get; set; }
        public bool IsClosed { get; set; }
        public IList<DepartureModel> Departures { get; set; }
        /// <summary>
        /// Updated is read through MicrosoftDateFormat instead of the default date handling.
        /// </summary>
        [MicrosoftDateFormat]
        public DateTime Updated { get; set; }
    }
}
