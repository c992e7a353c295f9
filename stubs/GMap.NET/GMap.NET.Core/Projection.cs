// Stand-in for GMap.NET's projections (GMap.NET.Core is not served): Web Mercator on 256-pixel tiles, at any zoom.
using System;

namespace GMap.NET
{
    public abstract class PureProjection
    {
    }
}

namespace GMap.NET.Projections
{
    public class MercatorProjection : PureProjection
    {
        public static readonly MercatorProjection Instance = new MercatorProjection();

        const double MaxLat = 85.05112878;

        static double WorldSize(double zoom) => 256 * Math.Pow(2, zoom);

        /// <summary>Global pixel of a point at a zoom; (0,0) is the north-west corner of the world.</summary>
        public (double X, double Y) ToPixel(PointLatLng p, double zoom)
        {
            double size = WorldSize(zoom);
            double lat = Math.Max(-MaxLat, Math.Min(MaxLat, p.Lat)) * Math.PI / 180;
            return ((p.Lng + 180) / 360 * size, (0.5 - Math.Log(Math.Tan(Math.PI / 4 + lat / 2)) / (2 * Math.PI)) * size);
        }

        public PointLatLng FromPixel(double x, double y, double zoom)
        {
            double size = WorldSize(zoom);
            return new PointLatLng(Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / size))) * 180 / Math.PI, x / size * 360 - 180);
        }
    }
}
