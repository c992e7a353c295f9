/*
 * Tests for position (POS) records: reading text and Excel exports into POSInfo lists, shifting an
 * antenna fix to each camera by the device's lever arms and mount angles, writing several text
 * layouts and reading them back, and deriving heading from point order. Every test builds its own
 * files in a fresh folder from TestData.NewFolder, so none depends on another's output. The Gauss
 * projection serves as the ruler for lever-arm shifts, and the xUnit collection attribute keeps
 * these tests from running in parallel with the others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using SollaDex.Device;
using SollaDex.POS;
using Xunit;

namespace SollaDex.Tests
{
    [Collection("GaussProjection")]
    public class PosTests
    {
        /// <summary>
        /// The parser holds what ParseFile read, so GetAllPOS only has records after ParseFile has
        /// run on the path.
        /// </summary>
        static List<POSInfo> Parse(IFileParser parser, string path)
        {
            parser.ParseFile(path);
            return parser.GetAllPOS();
        }

        /// <summary>
        /// CreateTime equals Date plus Time, so the record agrees with itself and a round trip can
        /// compare all three fields.
        /// </summary>
        static POSInfo Pos(string id, CameraDirection d, int group, double lat, double lon) => new POSInfo
        {
            Id = id, Direction = d, Group = group, Latitude = lat, Longitude = lon, AbsoluteAltitude = 88.5, RelativeAltitude = 60.25,
            Pitch = 1.5, Roll = -2.5, Yaw = 90, HasIMU = true, RtkFlag = 50, CreateTime = new DateTime(2021, 5, 6, 10, 15, 30, 500),
            Date = new DateTime(2021, 5, 6), Time = new TimeSpan(0, 10, 15, 30, 500)
        };

        [Fact]
        public void TextWithAliasedColumnsAndDegreeMinuteSecond()
        {
            var path = Path.Combine(TestData.NewFolder(), "pos.txt");
            // The header uses alias names for the columns. The second row gives its position as
            // degrees, minutes and seconds: 30°15″36′ is 30 + 15/60 + 36/3600 = 30.26. The time is
            // written as 10.15.30.500000, which is 10:15:30.500.
            File.WriteAllLines(path, new[]
            {
                "Station,CameraNumber,PhotoNumber,Latitude(deg),Longitude(deg),H-ELL(m),Relative hight,P,R,Y,RtkFlag,Data,time",
                "6,1,2,30.5,114.25,88.5,60.25,1.5,-2.5,90,1,2021.05.06,10.15.30.500000",
                "8,3,2,30°15″36′,114°15″0′,88.5,60.25,1.5,-2.5,90,34,2021.05.06,10.15.31.000000",
                // An empty cell keeps its column.
                "9,1,3,30.5,114.25,88.5,,1.5,-2.5,90,1,2021.05.06,10.15.32.000000",
            });
            var parser = new POSFileParser();
            var list = Parse(parser, path);

            // The file has a CameraNumber column, and the test expects the parser to report that
            // it found a direction.
            Assert.True(parser.HasDirection);
            Assert.Equal(3, list.Count);
            var a = list[0];
            Assert.Equal(("6", CameraDirection.Front, 2), (a.Id, a.Direction, a.Group));
            Assert.Equal((30.5, 114.25, 88.5, 60.25), (a.Latitude.Value, a.Longitude.Value, a.AbsoluteAltitude.Value, a.RelativeAltitude.Value));
            // A quality of 1 in the file is expected to come back as an RtkFlag of 50. The flag of
            // 34 in the next row is kept as it is.
            Assert.Equal((1.5, -2.5, 90.0, 50), (a.Pitch.Value, a.Roll.Value, a.Yaw.Value, a.RtkFlag));
            Assert.True(a.HasIMU);
            Assert.Equal(new DateTime(2021, 5, 6, 10, 15, 30, 500), a.CreateTime);
            var b = list[1];
            Assert.Equal(CameraDirection.Down, b.Direction);
            Assert.Equal(30.26, b.Latitude.Value, 9);
            Assert.Equal(114.25, b.Longitude.Value, 9);
            Assert.Equal(34, b.RtkFlag);
            // The blank relative-height cell turns into null, and the cells after it still land in
            // their own columns.
            Assert.Equal((null, 1.5, 90.0, 50), (list[2].RelativeAltitude, list[2].Pitch, list[2].Yaw, list[2].RtkFlag));
        }

        [Fact]
        public void ExcelPpkExport()
        {
            var path = Path.Combine(TestData.NewFolder(), "ppk.xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("PPK");
            // The header is on the second row, row 1, and the data starts at row 3. The empty row
            // between them leaves the parser to find the header instead of assuming it is on the
            // first row.
            var header = sheet.CreateRow(1);
            // Two altitude columns are given, and the assertions expect H-Ell (90.5) to become
            // AbsoluteAltitude, not Altitude (80). The column named Raw is expected to supply
            // Roll.
            var names = new[] { "Station", "Camera Number (Read from .mrk)", "Photo Number", "Latitude(deg)", "Longitude(deg)", "Altitude(m)",
                "H-Ell(m)", "Yaw", "Pitch", "Raw", "Q", "Timestamp(ms)", "GPSWeek", "UTMNorth(m)" };
            for (int i = 0; i < names.Length; i++) header.CreateCell(i).SetCellValue(names[i]);
            // 1620296130500 ms is 1620000000 s (May 3, 2021, 00:00 UTC) plus 3 days and
            // 10:15:30.5. The expected CreateTime is therefore that UTC time with no local offset
            // applied.
            double[][] rows = { new double[] { 1, 3, 1, 30.1, 114.2, 80, 90.5, 45, -1, 2, 1, 1620296130500 },
                                new double[] { 2, 1, 1, 30.2, 114.3, 81, 91.5, 46, -2, 3, 2, 1620296131500 },
                                new double[] { 3, 1, 2, 30.3, 114.4, 82, 92.5 } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(3 + r);
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var fs = File.Create(path)) book.Write(fs);

            var list = Parse(new ExcelFileParser(), path);

            // The third row has only seven cells, yet it still counts as a record.
            Assert.Equal(3, list.Count);
            var a = list[0];
            Assert.Equal(("1", CameraDirection.Down), (a.Id, a.Direction));
            Assert.Equal((30.1, 114.2, 90.5), (a.Latitude.Value, a.Longitude.Value, a.AbsoluteAltitude.Value));
            Assert.Equal((45.0, -1.0, 2.0, 50), (a.Yaw.Value, a.Pitch.Value, a.Roll.Value, a.RtkFlag));
            Assert.Equal(new DateTime(2021, 5, 6, 10, 15, 30, 500), a.CreateTime);
            Assert.Equal((CameraDirection.Front, 34), (list[1].Direction, list[1].RtkFlag));
            // A row whose attitude, Q and time cells are blank keeps its position.
            Assert.Equal((30.3, 114.4, 92.5, (double?)null), (list[2].Latitude.Value, list[2].Longitude.Value, list[2].AbsoluteAltitude.Value, list[2].Yaw));
        }

        [Fact]
        public void TransferLeverArmAndAttitudeToEachCamera()
        {
            // The drone's arm puts the down camera 0.3 m ahead of the antenna and 0.2 m below it.
            // The device's arm puts the front camera 0.1 m from the down one.
            var device = new SupportDevice
            {
                Model = DeviceModel.SHARE202SPRO,
                FrontToDown = new Position3D { X = 0, Y = -0.1, Z = 0.05, HDistance = 0.1 },
                SelectedDrone = new SupportDrone { Model = DroneModel.DJIM300, CameraToPOS = new Position3D { Z = 0.2, HDistance = 0.3 } }
            };
            foreach (var heading in new[] { 0.0, 90.0 })
            {
                var antenna = new POSInfo { Latitude = 30, Longitude = 114, AbsoluteAltitude = 100, RelativeAltitude = 50, Pitch = 0, Roll = 0, Yaw = heading };
                (double n, double e) Shift(POSInfo p)
                {
                    // With central meridian 114, x is the northing and y the easting in metres.
                    // Each shift is the camera's offset from the antenna, rounded to the
                    // millimetre.
                    GaussProjection.Projection(30, 114, 114, out double x0, out double y0);
                    GaussProjection.Projection(p.Latitude.Value, p.Longitude.Value, 114, out double x, out double y);
                    return (Math.Round(x - x0, 3), Math.Round(y - y0, 3));
                }
                var cams = new[] { CameraDirection.Front, CameraDirection.Back, CameraDirection.Left, CameraDirection.Right, CameraDirection.Down }
                    .ToDictionary(d => d, d => POSManager.Transfer(antenna, d, device));
                double rad = heading * Math.PI / 180;
                // The horizontal arm turns with the heading. At heading 0 the shift is (0.3, 0)
                // north and east, and at heading 90 it is (0, 0.3).
                Assert.Equal((Math.Round(0.3 * Math.Cos(rad), 3), Math.Round(0.3 * Math.Sin(rad), 3)), Shift(cams[CameraDirection.Down]));
                Assert.Equal(100.2, cams[CameraDirection.Down].AbsoluteAltitude.Value, 6);
                Assert.Equal(-90, cams[CameraDirection.Down].Pitch.Value, 1);
                Assert.Equal(0.1, Math.Sqrt(Math.Pow(Shift(cams[CameraDirection.Front]).n, 2) + Math.Pow(Shift(cams[CameraDirection.Front]).e, 2)), 3);
                // Opposite oblique lenses sit at mirrored offsets, so the back shift is the front
                // shift negated, and the right shift is the left shift negated.
                Assert.Equal(Shift(cams[CameraDirection.Front]), (-Shift(cams[CameraDirection.Back]).n, -Shift(cams[CameraDirection.Back]).e));
                Assert.Equal(Shift(cams[CameraDirection.Left]), (-Shift(cams[CameraDirection.Right]).n, -Shift(cams[CameraDirection.Right]).e));
                var yaws = new[] { (CameraDirection.Front, 0), (CameraDirection.Back, 180), (CameraDirection.Left, -90), (CameraDirection.Right, 90) };
                foreach (var (d, turn) in yaws)
                {
                    Assert.Equal(-45, cams[d].Pitch.Value, 0);
                    // Each oblique lens looks 45° down, and its yaw equals the heading plus a
                    // fixed turn. IEEERemainder folds wrap-around to zero, so heading 90 plus the
                    // back turn of 180 gives 270, which counts the same as -90.
                    Assert.Equal(0, Math.Round(Math.IEEERemainder(cams[d].Yaw.Value - heading - turn, 360), 1));
                }

                // The Mivalia line: the same attitude, and the lever arm turned by the heading as on the general path.
                var down = PosHelper.Transfer(antenna, device, CameraDirection.Down);
                // On this path the third offset component is 0.25 m, and the expected altitude is
                // 100 − 0.25 = 99.75, so that component points downward.
                var arm = PosHelper.GeoProjection(new LatLon { Lat = 30, Lon = 114, Alt = 100 }, new[] { 0.3 * Math.Cos(rad), 0.3 * Math.Sin(rad), 0.25 });
                Assert.Equal(arm.Lat, down.Latitude.Value, 9);
                Assert.Equal(arm.Lon, down.Longitude.Value, 9);
                Assert.Equal(99.75, down.AbsoluteAltitude.Value, 6);
                Assert.Equal(cams[CameraDirection.Down].Pitch, down.Pitch);
            }
        }

        [Fact]
        public void WritersReadBack()
        {
            var dir = TestData.NewFolder();
            var list = new List<POSInfo> { Pos("1", CameraDirection.Front, 1, 30.12345678, 114.87654321), Pos("3", CameraDirection.Down, 1, 30.2, 114.3) };
            string qx = Path.Combine(dir, "qx.txt"), std = Path.Combine(dir, "std.txt"), cc = Path.Combine(dir, "cc.txt");
            // Each Save method returns true on success and reports a message through its out
            // parameter, which is not used here.
            Assert.True(POSManager.SaveQXPOSToFile(list, qx, out _));
            Assert.True(POSManager.SavePOSToFile(list, std, out _));
            Assert.True(POSManager.SaveCCPOSToFile(list, cc, out _));
            // SavePOSCVS writes a .csv copy beside the standard file. The last assertion requires
            // that copy to have the same text.
            Assert.True(POSManager.SavePOSCVS(std, out _));

            var parser = new POSFileParser();
            var back = Parse(parser, qx);
            // The QX layout keeps all eight decimal places and every attitude, flag and time field
            // through the round trip.
            Assert.Equal(list.Select(p => (p.Id, p.Direction, p.Group, p.Latitude, p.Longitude, p.AbsoluteAltitude, p.RelativeAltitude, p.Pitch, p.Roll, p.Yaw, p.RtkFlag, p.CreateTime)),
                back.Select(p => (p.Id, p.Direction, p.Group, p.Latitude, p.Longitude, p.AbsoluteAltitude, p.RelativeAltitude, p.Pitch, p.Roll, p.Yaw, p.RtkFlag, p.CreateTime)));

            // Edited in place and written out again.
            parser.EditContent("RltAlt", "12.5");
            // EditContent changes the lines the parser kept from its last ParseFile, so the edit
            // and the write must follow reading qx.txt.
            parser.WriteToFile(Path.Combine(dir, "edited.txt"));
            Assert.All(Parse(new POSFileParser(), Path.Combine(dir, "edited.txt")), p => Assert.Equal(12.5, p.RelativeAltitude));

            // The standard and CC layouts name their columns in the header.
            foreach (var (file, roll) in new[] { (std, -2.5), (Path.Combine(dir, "cc_CC.txt"), 2.5) })
            {
                // The CC writer was given cc.txt but writes cc_CC.txt. The loop expects that
                // layout to give roll with the opposite sign.
                var lines = File.ReadAllLines(file).Select(l => l.Split(',')).ToList();
                // Cells are found by header name, so the check does not depend on the column order
                // of either layout.
                string Cell(int row, string name) => lines[row][Array.IndexOf(lines[0], name)];
                // Absolute altitude is written with three decimals, while latitude and longitude
                // keep the eight digits they were given.
                Assert.Equal(("1", "30.12345678", "114.87654321", "88.500"), (Cell(1, "Name"), Cell(1, "Latitude"), Cell(1, "Longitude"), Cell(1, "AbsAlt")));
                Assert.Equal((60.25, roll, 90.0), (double.Parse(Cell(1, "RltAlt")), double.Parse(Cell(1, "Roll")), double.Parse(Cell(1, "Yaw"))));
            }
            Assert.Equal(File.ReadAllText(std), File.ReadAllText(Path.ChangeExtension(std, ".csv")));
        }

        [Fact]
        public void HeadingFromFlightOrder()
        {
            // The track runs north for two legs and then east for two legs.
            var flight = new[] { (30.0, 114.0), (30.001, 114.0), (30.002, 114.0), (30.002, 114.001), (30.002, 114.002) }
                .Select(p => new POSInfo { Latitude = p.Item1, Longitude = p.Item2, Pitch = 5, Roll = 5 }).ToList();
            POSManager.CalculateIMU(flight);
            // A heading of 0 on the first two points and 90 from the third point on is the bearing
            // from each point to the next one. The last point has no next point and carries the
            // previous heading of 90.
            Assert.Equal(new double?[] { 0, 0, 90, 90, 90 }, flight.Select(p => p.Yaw));
            // CalculateIMU also sets pitch and roll to zero, overwriting the 5 each point started
            // with.
            Assert.All(flight, p => Assert.Equal((0.0, 0.0), (p.Pitch.Value, p.Roll.Value)));
        }
    }
}
