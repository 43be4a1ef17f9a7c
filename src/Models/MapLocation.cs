/*
 * A latitude and longitude pair set through the constructor; both values can still be changed
 * afterwards.
 */
namespace WeltaTix.Models
{
    public class MapLocation
    {
        public MapLocation(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
