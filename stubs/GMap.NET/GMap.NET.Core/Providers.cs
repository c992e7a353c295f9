// Stand-in for GMap.NET's tile providers and cache settings (GMap.NET.Core is not served). Providers are names only:
// no tile is fetched here.
using System;
using System.Collections.Generic;
using System.IO;

namespace GMap.NET
{
    public enum AccessMode { ServerAndCache }

    public enum LanguageType { ChineseSimplified }

    public class GMaps
    {
        public AccessMode Mode;
    }

    public abstract class PureImage : IDisposable
    {
        public MemoryStream Data;

        public abstract void Dispose();
    }
}

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        public static int TimeoutMs;
        public static LanguageType Language { get; set; }

        public string RefererUrl;
        public string Copyright;

        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract PureProjection Projection { get; }
        public abstract GMapProvider[] Overlays { get; }

        public abstract PureImage GetTileImage(GPoint pos, int zoom);

        /// <summary>No tile server is reached here: every tile is missing.</summary>
        protected PureImage GetTileImageUsingHttp(string url) => null;
    }

    public static class GMapProviders
    {
        /// <summary>The library's own providers; none is served here, so the callers' own providers stand alone.</summary>
        public static List<GMapProvider> List { get; } = new List<GMapProvider>();
    }
}
