/*
 * Holds one geographic point as latitude, longitude and height; the constructors that take no
 * height leave Height at its default of 0.
 */
namespace RoutePlanningLib
{
    public class PointLatLngEx
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Height { get; set; }
        public PointLatLngEx() { }
        public PointLatLngEx(double lat, double lng){
            Lat = lat;
            Lng = lng;
        }
        public PointLatLngEx(double lat, double lng,double height)
        {
            Lat = lat;
            Lng = lng;
            Height = height;
        }
    }
}
