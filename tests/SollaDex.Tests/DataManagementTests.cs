/*
 * Tests drive the classes behind the data-management pages on the card rig from Rig.Cards and
 * Rig.Flights, which lays out five lens cards with three photos each and a POS file. They cover a
 * copy-task database round trip that must restore the settings, the flight rename and the KML
 * area. They also cover a POS file with hand-mapped columns written and read back, lens .opt files
 * read into each camera, the XMP of a saved photo, POS export, the default lens of every camera
 * model, and re-clipping a KML border with a margin. The "Device" collection keeps these tests
 * from running alongside the other tests that set the same static configuration.
 */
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
        /// <summary>
        /// The five points close a ring: Item1 steps latitude and Item2 steps longitude by size.
        /// Square(30, 114, 0.01) gives (30,114), (30,114.01), (30.01,114.01), (30.01,114) and back
        /// to (30,114).
        /// </summary>
        internal static List<POSInfo> Square(double lat, double lon, double size) =>
            new[] { (0, 0), (0, 1), (1, 1), (1, 0), (0, 0) }.Select(p => new POSInfo { Latitude = lat + p.Item1 * size, Longitude = lon + p.Item2 * size }).ToList();

        [Fact]
        public void CopyDatabaseKeepsTheCopySettingsTheRenameAndTheKML()
        {
            var device = Rig.Cards(out var root);
            // A camera of its own: copy tasks are told apart by camera and creation second.
            device.BasicInfo.SerialNumber = "DM-COPY";
            var flight = Rig.Flights(device)[0];
            flight.FlightCustomContent = "A";
            // The prefix and the custom content must be stored by the copy database and put back
            // when the task is found again.
            flight.FlightName = "A_" + flight.FlightName;
            var kml = Path.Combine(root, "area.kml");
            // The area spans latitudes 30.095 to 30.105 and longitudes 114.095 to 114.105, so only
            // the rig's first photo (30.1, 114.1) lies inside it; photos two and three at 30.2 and
            // 30.3 lie outside.
            BaseKML.CreateKMLFile(kml, null, new List<List<POSInfo>> { Square(30.095, 114.095, 0.01) }, null);
            var filter = new KMLFilter();
            Assert.True(filter.ReadKML(kml, out _));
            var config = new CopyConfig { WriteMetadata = true, WriteGimbalDegree = true, GenerateExcel = true, Coordinate = EnumHelper.Coordinate.CGCS2000, IgnoreLow = true, IgnoreLowHeight = 30, CreateMrkFile = true };
            ShareDB.Init();
            // Abandoning any unfinished task left by an earlier test makes GetUncompleteCopyTask
            // find this one.
            ShareDB.AbandonCopyTask();
            var db = ShareDB.NewCopyTaskDB(device, new List<IFlight> { flight }, Directory.CreateDirectory(Path.Combine(root, "copy")).FullName, config, device.Offset, filter);
            // Only a task in the Copying state counts as unfinished.
            db.UpdateTaskState(CopyState.Copying);
            db.Disconnect();

            // The program starts again and reads the flight from the card under its own name.
            flight.FlightName = flight.OrigFlightName;
            // Both values are cleared, so the assertion below proves they come from the database.
            flight.FlightCustomContent = null;
            var task = ShareDB.GetUncompleteCopyTask(device, out var msg);
            Assert.Equal("", msg);
            Assert.Equal(("A_0501_0001", "A"), (flight.FlightName, flight.FlightCustomContent));
            var c = task.CopyConfig;
            Assert.Equal((true, true, true, EnumHelper.Coordinate.CGCS2000, true, 30.0, true), (c.WriteMetadata, c.WriteGimbalDegree, c.GenerateExcel, c.Coordinate, c.IgnoreLow, c.IgnoreLowHeight, c.CreateMrkFile));
            // With the area above, the three down-lens photos give true, false, false.
            Assert.Equal(new[] { true, false, false }, flight.DownImage.Select(x => task.KMLFilter.CheckInKML(x.TransferedPOS)));
            ShareDB.AbandonCopyTask();
            // The task's own database handle and the shared one are both closed, so the next test
            // starts from a fresh connection.
            task.DB.Disconnect();
            ShareDB.Disconnect();
        }

        [Fact]
        public void POSWithColumnsMappedByHandIsWrittenSoFlightsReadIt()
        {
            var file = Path.Combine(TestData.NewFolder(), "raw.txt");
            File.WriteAllLines(file, new[] { "c0 c1 c2 c3 c4 c5 c6", "7 30.1 114.1 101 51 2024-05-01 10:00:01.000", "8 30.2 114.2 102 52 2024-05-01 10:00:02.000" });
            // As LocalManagementPage.btnCreateFlight_Click does for a single-camera device without an RTK column.
            var parser = new POSFileParser { IgnoreLineCount = 1, SplitChars = new[] { ' ', ',' } };
            // This first parse uses the default header handling; the columns are then mapped by
            // position below.
            parser.ParseFile(file);
            parser.ResetHeadDefine();
            var defines = new[] { "Id", "Lat", "Lon", "AbsAlt", "RltAlt", "Date", "Time" };
            for (int i = 0; i < defines.Length; i++) parser.SetIndex(defines[i], i);
            // With the seven names mapped to indexes 0 to 6, MaxIndex is 6.
            parser.MaxIndex = parser.DicColumn.Values.Max(x => x.Index);
            // Turning off header parsing makes the second parse keep the hand-made column map
            // instead of reading the header row again.
            parser.AutoParseHead = false;
            parser.ParseFile(file);
            parser.EditContent("Camera", "3");
            // Every row gets camera 3 and Q 50; the reader turns these into CameraDirection.Down
            // and an RtkFlag of 50, as the assertion below checks.
            parser.EditContent("Q", "50");
            var written = Path.Combine(Path.GetDirectoryName(file), "20240501_100000_000000_000raw.txt");
            parser.WriteToFile(written, true, true);

            var back = new POSFileParser();
            back.ParseFile(written);
            var pos = back.GetAllPOS();
            // The relative altitude comes from the RltAlt column (51 and 52); the AbsAlt values
            // are not checked.
            Assert.Equal(new[] { ("7", 30.1, 114.1, 51.0), ("8", 30.2, 114.2, 52.0) }, pos.Select(x => (x.Id, x.Latitude.Value, x.Longitude.Value, x.RelativeAltitude.Value)));
            Assert.All(pos, x => Assert.Equal((CameraDirection.Down, 50), (x.Direction, x.RtkFlag)));
            // CreateTime joins the Date and Time columns of the second row, whose milliseconds are
            // zero.
            Assert.Equal(new System.DateTime(2024, 5, 1, 10, 0, 2), pos[1].CreateTime);
        }

        [Fact]
        public void LensFilesInCameraInfoAreReadIntoEachCamera()
        {
            var device = Rig.Cards(out _);
            // As LocalManagementPage.btnSelectDewarpDir_Click leaves them before GetDeviceDetail.
            var dir = Directory.CreateDirectory(Path.Combine(device.GPS.Path, "cameraInfo")).FullName;
            foreach (var d in Camera.Directions)
                new DewarpInfo { FocalLength = 20 + (int)d, Distortion = { K1 = 0.01 * (1 + (int)d) } }.ToOpt().Save(Path.Combine(dir, Camera.DirectionNameAbbr[d] + ".opt"));
            device.GetDeviceDetail();

            Assert.All(device.Cameras, x => Assert.Equal((true, 20.0 + (int)x.Key, 0.01 * (1 + (int)x.Key)), (x.Value.DewarpInfo.HasRead, x.Value.DewarpInfo.FocalLength, x.Value.DewarpInfo.Distortion.K1)));
        }

        [Fact]
        public void LoosePhotoGivesItsPositionAndLensGroupFromXmp()
        {
            var device = Rig.Cards(out var root);
            var image = Rig.Flights(device)[0].DownImage[1];
            // The focal length is set before Modify so that it ends up in the ShareData text
            // written into the photo's XMP.
            device.DownCamera.DewarpInfo.FocalLength = 12.5;
            image.ReadFile();
            image.Modify(new CopyConfig());
            image.Save(Path.Combine(root, "4x00002.JPG"));

            // As DataImagePage.AddImage reads a photo: its POS and the lens text that keys its group.
            var xmp = JpgFile.LoadFile(image.FilePath).Images[0].Xmp;
            // The latitude must match to nine decimal places.
            Assert.Equal(image.TransferedPOS.Latitude.Value, double.Parse(xmp.Get(JpgXmp.nsShare, "Lat")), 9);
            var shareData = xmp.Get(JpgXmp.nsShare, "ShareData");
            var group = new DewarpInfo(CameraDirection.None);
            group.Read(shareData);
            // Reading the ShareData text and writing it out again must give the same text, along
            // with the 12.5 focal length.
            Assert.Equal((12.5, shareData), (group.FocalLength, group.ToString()));
        }

        [Fact]
        public void FlightDetailExportsThePOSOfEveryLens()
        {
            var device = Rig.Cards(out var root);
            var flight = Rig.Flights(device)[0];
            string single = Path.Combine(root, "single.txt"), origin = Path.Combine(root, "origin.txt");
            Assert.True(flight.ExportSinglePOS(single, out _));
            Assert.True(flight.ExportOriginPOS(origin, out _));

            IEnumerable<double> Lat(IEnumerable<POSInfo> pos) => pos.Select(x => System.Math.Round(x.Latitude.Value, 6)).OrderBy(x => x);
            // Each export's header line is skipped and the second comma field is taken as
            // latitude. Rounding to six places and sorting make the comparison ignore row order
            // and float noise.
            IEnumerable<double> Read(string file) => File.ReadAllLines(file).Skip(1).Select(l => System.Math.Round(double.Parse(l.Split(',')[1]), 6)).OrderBy(x => x);
            var images = flight.GetAllImage();
            // Five lenses with three photos each give 15.
            Assert.Equal(15, images.Count);
            Assert.Equal(Lat(images.Select(x => x.TransferedPOS)), Read(single));
            Assert.Equal(Lat(images.Select(x => x.POS)), Read(origin));
        }

        [Fact]
        public void EveryOfferedCameraModelGivesEachLensItsDefaults()
        {
            // The rig is called only to set the current directory and the static Config that the
            // lens defaults read.
            Rig.Cards(out _);
            foreach (var model in SupportDevice.GetSupportDeviceList())
                foreach (var d in Camera.Directions)
                {
                    // As LocalManagementPage.cboCameraModel_SelectionChanged resets every camera's lens.
                    var lens = new DewarpInfo();
                    lens.Reset(model, d);
                    // The model name is the failure message, so a failing model is named.
                    Assert.True(lens.ImageDimensions.Width > 0 && lens.FocalLength > 0, model.Name);
                }
        }
    }

    [Collection("GaussProjection")]
    public class DataImageKmlTests
    {
        [Fact]
        public void KmlMarginChangedAgainStartsFromTheDrawnBorder()
        {
            var kml = Path.Combine(TestData.NewFolder(), "area.kml");
            BaseKML.CreateKMLFile(kml, null, new List<List<POSInfo>> { DataManagementTests.Square(30.0, 114.0, 0.01) }, null);
            var filter = new KMLFilter();
            Assert.True(filter.ReadKML(kml, out _));
            // This point is 0.0002 degrees of latitude, about 22 m, north of the square's top edge
            // at 30.01, at mid-longitude.
            var near = new POSInfo { Latitude = 30.0102, Longitude = 114.005, AbsoluteAltitude = 150, RelativeAltitude = 100, Pitch = -90, Yaw = 0 };

            // As DataImagePage.txtKMLDelta_LostFocus re-clips every region with the margin typed.
            filter.KMLList.ForEach(x => x.Clip(50, out _));
            Assert.True(filter.CheckInKML(near));
            // A margin of zero must clip from the border as drawn, not from the 50-margin border,
            // so the point falls outside again.
            filter.KMLList.ForEach(x => x.Clip(0, out _));
            Assert.False(filter.CheckInKML(near));
        }
    }
}
