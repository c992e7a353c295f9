using System;
using SollaDex.Model;

namespace SollaDex.POS
{
    /// <summary>
    /// WGS84 geodetic (degrees) and earth-centred coordinates. LLA2ECEF works in metres (ConvertMarkHelper writes them
    /// into .mrk frames); ECEF2LLA works in kilometres, as MarkFileParser passes the frame values / 1000 and
    /// multiplies the altitude by 1000.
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
                X = (n + alt) * Math.Cos(b) * Math.Cos(l),
                Y = (n + alt) * Math.Cos(b) * Math.Sin(l),
                Z = (n * (1 - E2) + alt) * Math.Sin(b)
            };
        }

        public static void ECEF2LLA(double x, double y, double z, out double lat, out double lon, out double alt)
        {
            const double a = A / 1000;
            double p = Math.Sqrt(x * x + y * y);
            double b = Math.Atan2(z, p * (1 - E2)), n = a;
            alt = 0;
            for (int i = 0; i < 10; i++)
            {
                n = a / Math.Sqrt(1 - E2 * Math.Sin(b) * Math.Sin(b));
                alt = p / Math.Cos(b) - n;
                b = Math.Atan2(z, p * (1 - E2 * n / (n + alt)));
            }
            lat = b * 180 / Math.PI;
            lon = Math.Atan2(y, x) * 180 / Math.PI;
        }
    }
}
