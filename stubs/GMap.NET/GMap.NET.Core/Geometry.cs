// Stand-in for GMap.NET's value types (GMap.NET.Core is not served): a point, size and rectangle in degrees and a
// pixel point.
using System;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public static bool operator ==(PointLatLng a, PointLatLng b) => a.Lat == b.Lat && a.Lng == b.Lng;
        public static bool operator !=(PointLatLng a, PointLatLng b) => !(a == b);
        public override bool Equals(object obj) => obj is PointLatLng p && p == this;
        public override int GetHashCode() => Lat.GetHashCode() ^ (Lng.GetHashCode() * 397);
    }

    public struct SizeLatLng
    {
        public SizeLatLng(double heightLat, double widthLng)
        {
            HeightLat = heightLat;
            WidthLng = widthLng;
        }

        public double HeightLat { get; }
        public double WidthLng { get; }
    }

    /// <summary>A rectangle from its top-left (north-west) corner, spanning south and east.</summary>
    public struct RectLatLng
    {
        public RectLatLng(PointLatLng locationTopLeft, SizeLatLng size)
        {
            LocationTopLeft = locationTopLeft;
            Size = size;
        }

        public PointLatLng LocationTopLeft { get; }
        public SizeLatLng Size { get; }
    }

    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; }
        public long Y { get; }
    }
}
