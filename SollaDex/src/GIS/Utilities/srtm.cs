using System;
using System.IO;

namespace SollaDex.GIS.Utilities
{
    /// <summary>
    /// Ground height from SRTM .hgt tiles (N22E113.hgt: big-endian 16-bit metres, 1201 or 3601 rows, north first) in
    /// datadirectory; 0 where no tile is there. No tile is downloaded.
    /// </summary>
    public static class srtm
    {
        public static string datadirectory;

        public class altresponce
        {
            public double alt;
        }

        public static altresponce getAltitude(double lat, double lng, double zoom)
        {
            int y = (int)Math.Floor(lat), x = (int)Math.Floor(lng);
            string name = string.Format("{0}{1:00}{2}{3:000}.hgt", y >= 0 ? "N" : "S", Math.Abs(y), x >= 0 ? "E" : "W", Math.Abs(x));
            string file = Path.Combine(datadirectory ?? "", name);
            if (!File.Exists(file))
                return new altresponce();
            using (var fs = File.OpenRead(file))
            {
                int size = (int)Math.Round(Math.Sqrt(fs.Length / 2));
                int row = (int)Math.Round((y + 1 - lat) * (size - 1)), col = (int)Math.Round((lng - x) * (size - 1));
                fs.Position = ((long)row * size + col) * 2;
                int hi = fs.ReadByte(), lo = fs.ReadByte();
                short h = (short)((hi << 8) | lo);
                return new altresponce { alt = h == short.MinValue ? 0 : h };
            }
        }
    }
}
