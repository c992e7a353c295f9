using JpgTool;
using NPOI.XSSF.UserModel;
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.FlightTask;
using SollaDex.Helper;
using SollaDex.Imaging;
using SollaDex.KML;
using SollaDex.POS;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SollaDex.Tests
{
    /// <summary>The jobs of the data-management pages, through the classes below the pages.</summary>
    [Collection("Device")]
    public class DataManagementTests
    {
        static List<POSInfo> Square(double lat, double lon, double size) =>
            new[] { (0, 0), (0, 1), (1, 1), (1, 0), (0, 0) }.Select(p => new POSInfo { Latitude = lat + p.Item1 * size, Longitude = lon + p.Item2 * size }).ToList();

        [Fact]
        public void CopyDatabaseKeepsTheCopySettingsTheRenameAndTheKML()
        {
            var device = Rig.Cards(out var root);
            var flight = Rig.Flights(device)[0];
            flight.FlightCustomContent = "A";
            flight.FlightName = "A_" + flight.FlightName;
            var kml = Path.Combine(root, "area.kml");
            BaseKML.CreateKMLFile(kml, null, new List<List<POSInfo>> { Square(30.095, 114.095, 0.01) }, null);
            var filter = new KMLFilter();
            Assert.True(filter.ReadKML(kml, out _));
            var config = new CopyConfig { WriteMetadata = true, WriteGimbalDegree = true, GenerateExcel = true, Coordinate = EnumHelper.Coordinate.CGCS2000, IgnoreLow = true, IgnoreLowHeight = 30, CreateMrkFile = true };
            ShareDB.Init();
            ShareDB.AbandonCopyTask();
            var db = ShareDB.NewCopyTaskDB(device, new List<IFlight> { flight }, Directory.CreateDirectory(Path.Combine(root, "copy")).FullName, config, device.Offset, filter);
            db.UpdateTaskState(CopyState.Copying);
            db.Disconnect();

            // The program starts again and reads the flight from the card under its own name.
            flight.FlightName = flight.OrigFlightName;
            flight.FlightCustomContent = null;
            var task = ShareDB.GetUncompleteCopyTask(device, out var msg);
            Assert.Equal("", msg);
            Assert.Equal(("A_0501_0001", "A"), (flight.FlightName, flight.FlightCustomContent));
            var c = task.CopyConfig;
            Assert.Equal((true, true, true, EnumHelper.Coordinate.CGCS2000, true, 30.0, true), (c.WriteMetadata, c.WriteGimbalDegree, c.GenerateExcel, c.Coordinate, c.IgnoreLow, c.IgnoreLowHeight, c.CreateMrkFile));
            Assert.Equal(new[] { true, false, false }, flight.DownImage.Select(x => task.KMLFilter.CheckInKML(x.TransferedPOS)));
            ShareDB.AbandonCopyTask();
            task.DB.Disconnect();
        }

        [Fact]
        public void POSWithColumnsMappedByHandIsWrittenSoFlightsReadIt()
        {
            var file = Path.Combine(TestData.NewFolder(), "raw.txt");
            File.WriteAllLines(file, new[] { "c0 c1 c2 c3 c4 c5 c6", "7 30.1 114.1 101 51 2024-05-01 10:00:01.000", "8 30.2 114.2 102 52 2024-05-01 10:00:02.000" });
            // As LocalManagementPage.btnCreateFlight_Click does for a single-camera device without an RTK column.
            var parser = new POSFileParser { IgnoreLineCount = 1, SplitChars = new[] { ' ', ',' } };
            parser.ParseFile(file);
            parser.ResetHeadDefine();
            var defines = new[] { "Id", "Lat", "Lon", "AbsAlt", "RltAlt", "Date", "Time" };
            for (int i = 0; i < defines.Length; i++) parser.SetIndex(defines[i], i);
            parser.MaxIndex = parser.DicColumn.Values.Max(x => x.Index);
            parser.AutoParseHead = false;
            parser.ParseFile(file);
            parser.EditContent("Camera", "3");
            parser.EditContent("Q", "50");
            var written = Path.Combine(Path.GetDirectoryName(file), "20240501_100000_000000_000raw.txt");
            parser.WriteToFile(written, true, true);

            var back = new POSFileParser();
            back.ParseFile(written);
            var pos = back.GetAllPOS();
            Assert.Equal(new[] { ("7", 30.1, 114.1, 51.0), ("8", 30.2, 114.2, 52.0) }, pos.Select(x => (x.Id, x.Latitude.Value, x.Longitude.Value, x.RelativeAltitude.Value)));
            Assert.All(pos, x => Assert.Equal((CameraDirection.Down, 50), (x.Direction, x.RtkFlag)));
            Assert.Equal(new System.DateTime(2024, 5, 1, 10, 0, 2), pos[1].CreateTime);
        }
    }
}
