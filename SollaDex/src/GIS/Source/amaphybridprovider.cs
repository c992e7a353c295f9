using System;
using GMap.NET.MapProviders;
using GMap.NET;
using GMap.NET.Projections;


namespace SollaDex.GIS.Source
{
    public class AMapHybridProvider : GMapProvider
    {


        /// <summary>
        /// Built on the first read of Overlays and reused after that.
        /// </summary>
        GMapProvider[] overlays;

        private readonly static Guid guid = Guid.Parse("9c033099-2779-47de-bf22-f602c7951f06");

        /// <summary>
        /// The placeholders are {0} for the tile column, {1} for the tile row and {2} for the zoom
        /// level; MakeTileImageUrl fills them in.
        /// </summary>
        static string UrlFormat = "http://webst04.is.autonavi.com/appmaptile?x={0}&y={1}&z={2}&lang=zh_cn&size=1&scale=1&style=8";

        public override Guid Id => guid;

        public override string Name => "高德混合地图";

        public override PureProjection Projection => MercatorProjection.Instance;

        public override GMapProvider[] Overlays
        {
            get
            {
                if (overlays == null)
                {
                    overlays = new GMapProvider[]
                    {
                        AMapSateliteProvider.Instance,this
                    };
                }
                return overlays;
            }
        }

        public static AMapHybridProvider Instance = new AMapHybridProvider();
        public AMapHybridProvider()
        {
            RefererUrl = "http://www.amap.com/";
            // The year is read once, when the instance is built, so it stays fixed while the
            // program runs.
            Copyright = string.Format("©{0} 高德软件 Image© DigitalGlobe & chinasiwei | AIRBUS & EastDawn", DateTime.Today.Year);
        }

        public override PureImage GetTileImage(GPoint pos, int zoom)
        {
            string url = MakeTileImageUrl(pos, zoom);
            return GetTileImageUsingHttp(url);
        }

        /// <summary>
        /// Example: tile X=3, Y=5 at zoom 4 gives x=3, y=5 and z=4 in the query string.
        /// </summary>
        string MakeTileImageUrl(GPoint pos, int zoom)
        {
            return string.Format(UrlFormat, pos.X, pos.Y, zoom);
        }
    }
}
