using System;
using SollaDex.Model;

namespace SollaDex.POS
{
    /// <summary>
    /// WGS84 geodetic (degrees, altitude in metres) and earth-centred coordinates, in the units of the .mrk frames:
    /// LLA2ECEF gives millimetres (ConvertMarkHelper writes them as they are); ECEF2LLA takes metres and gives the
    /// altitude in kilometres (MarkFileParser passes the frame values / 1000 and multiplies the altitude by 1000).
    /// </summary>
    public static class ECEFProjection
    {
        const double A = 6378137.0;
        const double F = 1 / 298.257223563;
        const double E2 = F * (2 - F);

        public static PosLocation LLA2ECEF(double lat, double lon, double alt)
        {
            double b = lat * Math.PI / 180, l = lon * Math.PI / 180;
            double n = A / Math.Sqrt(1 - E2 * Math.Sin(b) * Math.Sin(b));
            return new PosLocation
            {
                X = (n + alt) * Math.Cos(b) * Math.Cos(l) * 1000,
                Y = (n + alt) * Math.Cos(b) * Math.Sin(l) * 1000,
                Z = (n * (1 - E2) + alt) * Math.Sin(b) * 1000
            };
        }

        public static void ECEF2LLA(double x, double y, double z, out double lat, out double lon, out double alt)
        {
            double p = Math.Sqrt(x * x + y * y);
            double b = Math.Atan2(z, p * (1 - E2)), h = 0;
            for (int i = 0; i < 10; i++)
            {
                double n = A / Math.Sqrt(1 - E2 * Math.Sin(b) * Math.Sin(b));
                h = p / Math.Cos(b) - n;
                b = Math.Atan2(z, p * (1 - E2 * n / (n + h)));
            }
            lat = b * 180 / Math.PI;
            lon = Math.Atan2(y, x) * 180 / Math.PI;
            alt = h / 1000;
        }
    }
}
