using System.Collections.Generic;
using System.IO;
using System.Linq;
using SollaDex.Helper;
using SollaDex.MivaLia.Project;
using SollaDex.MivaLia.RoutePlanning;
using Xunit;

namespace SollaDex.Tests
{
    public class CloudTests
    {
        readonly string dir = TestData.NewFolder();

        [Fact]
        public void ControlPointsAreParsedFromAFile()
        {
            string path = Path.Combine(dir, "gcp.txt");
            File.WriteAllLines(path, new[] { "name,lon,lat,h", "G1,114.30,30.50,21.5", "", "G2,114.31,30.51,22.0" });
            // As UploadPage sets it for the first field order "name, longitude, latitude, height".
            var parser = new PointFileParser(path) { SplitChars = new[] { ',' }, IgnoreLineCount = 1, PointStyle = (PointStyle)0, Coordinate = EnumHelper.Coordinate.WGS84 };
            parser.ParseFile();
            List<PointInfo> points = parser.GetPointInfos();

            Assert.Equal(new[] { "G1", "G2" }, points.Select(o => o.name));
            // The grid shows longitude from y0 and latitude from x0.
            Assert.Equal(114.31, points[1].y0);
            Assert.Equal(30.51, points[1].x0);
            Assert.Equal(22.0, points[1].z0);
        }
    }
}
