/*
 * A plain latitude, longitude and altitude holder; altitude is 0 when the constructor is given
 * only two values.
 */
namespace SollaDex.GIS.Utilities
{
    public class PointLatLngAlt
    {
        public PointLatLngAlt(double lat, double lng, double alt = 0)
        {
            Lat = lat;
            Lng = lng;
            Alt = alt;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Alt { get; set; }
    }
}
