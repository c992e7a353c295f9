/*
 * Writes a small square region to KML with BaseKML.CreateKMLFile, loads it into KMLFilter and
 * checks which shots fall inside. It then repeats the check with the altitudes stripped, widens
 * the region with Clip, and builds a region from the shots themselves. The "GaussProjection"
 * collection runs it apart from MarkTests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SollaDex.KML;
using SollaDex.POS;
using Xunit;

namespace SollaDex.Tests
{
    [Collection("GaussProjection")]
    public class KmlTests
    {
        /// <summary>
        /// Only latitude and longitude matter for the region checks; the other values just fill a
        /// nadir shot.
        /// </summary>
        static POSInfo Shot(double lat, double lon) => new POSInfo { Latitude = lat, Longitude = lon, AbsoluteAltitude = 150, RelativeAltitude = 100, Pitch = -90, Yaw = 0 };

        [Fact]
        public void RegionFiltersAndWidens()
        {
            var path = Path.Combine(TestData.NewFolder(), "area.kml");
            // The square is 0.01° on a side, and its first corner is repeated to close the ring.
            var square = new[] { (30.0, 114.0), (30.0, 114.01), (30.01, 114.01), (30.01, 114.0), (30.0, 114.0) }.Select(p => Shot(p.Item1, p.Item2)).ToList();
            BaseKML.CreateKMLFile(path, null, new List<List<POSInfo>> { square }, null);

            var filter = new KMLFilter();
            Assert.True(filter.ReadKML(path, out _));
            // near is 0.0002° north of the top edge, about 22 m outside; far is 0.01° north, about
            // 1.1 km outside.
            POSInfo inside = Shot(30.005, 114.005), near = Shot(30.0102, 114.005), far = Shot(30.02, 114.005);
            Assert.Equal((true, false, false), (filter.CheckInKML(inside), filter.CheckInKML(near), filter.CheckInKML(far)));

            // The same border written as longitude,latitude pairs, with no altitude.
            var flat = Path.Combine(Path.GetDirectoryName(path), "flat.kml");
            // The regex keeps the first two numbers of each lon,lat,alt triple and drops the
            // third.
            File.WriteAllText(flat, Regex.Replace(File.ReadAllText(path), @"([-\d.]+,[-\d.]+),[-\d.]+", "$1"));
            var pairs = new KMLFilter();
            Assert.True(pairs.ReadKML(flat, out _));
            Assert.Equal((true, false), (pairs.CheckInKML(inside), pairs.CheckInKML(far)));

            // About 22 m north of the border: inside once the region is widened by 50 m.
            Assert.True(filter.Clip(50, out _));
            Assert.Equal((true, true, false), (filter.CheckInKML(inside), filter.CheckInKML(near), filter.CheckInKML(far)));

            // A region made from the shots themselves.
            var auto = new KMLFilter();
            // The four corners plus one inside point; 30.002, 114.008 lies within the square they
            // span.
            Assert.True(auto.CreateRegionFromPOS(square.Take(4).Concat(new[] { inside }).ToList(), out _));
            Assert.Equal((true, false), (auto.CheckInKML(Shot(30.002, 114.008)), auto.CheckInKML(far)));
        }
    }
}
