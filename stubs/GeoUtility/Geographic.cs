// Stand-in for GeoUtility (not served): a geographic coordinate in degrees. The code calls no conversion.
namespace GeoUtility.GeoSystem
{
    public class Geographic
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
