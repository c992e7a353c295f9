using System;
using System.IO;

namespace SollaDex.GIS.Utilities
{
    /// <summary>Where the map keeps its tile cache and elevation files.</summary>
    public static class Settings
    {
        public static string GetMapCachePath() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapCache");

        public static string GetSrtmCachePath() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "srtm");
    }
}
