using System;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.Projections;

namespace SollaDex.GIS.Source
{
    /// <summary>AMap (autonavi) road map tiles.</summary>
    public class AMapProvider : GMapProvider
    {
        public static AMapProvider Instance = new AMapProvider();

        private readonly static Guid guid = Guid.Parse("ef3dd303-3f74-4938-bf40-e5cd2fa5b7a2");

        /// <summary>
        /// {0}, {1} and {2} take the tile's x, y and zoom; tile (3,5) at zoom 4 gives
        /// x=3&amp;y=5&amp;z=4.
        /// </summary>
        static string UrlFormat = "http://webrd04.is.autonavi.com/appmaptile?x={0}&y={1}&z={2}&lang=zh_cn&size=1&scale=1&style=7";

        GMapProvider[] overlays;

        public AMapProvider()
        {
            // Sent as the Referer header with each tile request.
            RefererUrl = "http://www.amap.com/";
            // The year is read when the instance is built, so it stays the year the provider was
            // created.
            Copyright = string.Format("©{0} 高德软件", DateTime.Today.Year);
        }

        public override Guid Id => guid;

        public override string Name => "高德地图";

        public override PureProjection Projection => MercatorProjection.Instance;

        /// <summary>
        /// Built on the first read and then reused; the provider is its own single overlay, so the
        /// map draws only these tiles.
        /// </summary>
        public override GMapProvider[] Overlays => overlays ?? (overlays = new GMapProvider[] { this });

        public override PureImage GetTileImage(GPoint pos, int zoom) => GetTileImageUsingHttp(string.Format(UrlFormat, pos.X, pos.Y, zoom));
    }

    /// <summary>AMap (autonavi) satellite tiles.</summary>
    public class AMapSateliteProvider : GMapProvider
    {
        public static AMapSateliteProvider Instance = new AMapSateliteProvider();

        private readonly static Guid guid = Guid.Parse("fcd7ac94-5fa1-4b4a-a9e3-4c2b8ee0e1c3");

        static string UrlFormat = "http://webst04.is.autonavi.com/appmaptile?x={0}&y={1}&z={2}&lang=zh_cn&size=1&scale=1&style=6";

        GMapProvider[] overlays;

        public AMapSateliteProvider()
        {
            RefererUrl = "http://www.amap.com/";
            Copyright = string.Format("©{0} 高德软件 Image© DigitalGlobe & chinasiwei | AIRBUS & EastDawn", DateTime.Today.Year);
        }

        public override Guid Id => guid;

        public override string Name => "高德卫星地图";

        public override PureProjection Projection => MercatorProjection.Instance;

        public override GMapProvider[] Overlays => overlays ?? (overlays = new GMapProvider[] { this });

        public override PureImage GetTileImage(GPoint pos, int zoom) => GetTileImageUsingHttp(string.Format(UrlFormat, pos.X, pos.Y, zoom));
    }
}
