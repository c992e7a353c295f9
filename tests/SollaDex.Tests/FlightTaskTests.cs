/*
 * Tests run the copy, clear-card and clean tasks on the card rig, each time waiting for
 * FinishedEvent, then check the files and counts the task left. They also check that the copy-task
 * database keeps an unfinished task and restores its flights and copied photos, and that
 * CCExcelMaker writes the block workbook for a five-lens flight.
 */
using NPOI.XSSF.UserModel;
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.Helper;
using SollaDex.KML;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SollaDex.Tests
{
    [Collection("Device")]
    public class FlightTaskTests
    {
        /// <summary>
        /// The handler is attached before start, so a task that finishes at once still signals. If
        /// no signal comes within 60 seconds, Wait returns false and the test fails.
        /// </summary>
        static void Run(Action<Action> subscribe, Action start)
        {
            var done = new ManualResetEventSlim();
            subscribe(done.Set);
            start();
            Assert.True(done.Wait(60000));
        }

        [Fact]
        public void CopyImageTaskCopiesEveryLensPhoto()
        {
            var device = Rig.Cards(out var root);
            var task = new CopyImageTask(device) { CopyPath = Path.Combine(root, "copy") };
            // Init is called before Start.
            task.Init();
            Run(done => task.FinishedEvent += done, task.Start);

            // Five lenses with three photos each give 15 copies, each under CopyPath in a folder
            // named after its lens abbreviation.
            Assert.Equal(15, task.CopiedCount);
            Assert.Equal(CopyState.Finished, task.State);
            foreach (var camera in device.Cameras.Values)
                Assert.All(camera.Images, x => Assert.True(File.Exists(Path.Combine(task.CopyPath, Camera.DirectionNameAbbr[camera.Direction], x.Name))));
        }

        [Fact]
        public void ClearCameraTaskDeletesEveryPhoto()
        {
            var device = Rig.Cards(out var root);
            var task = new ClearCameraTask(device);
            task.Init();
            Run(done => task.FinishedEvent += done, task.Start);

            // The task counts 16, where the lens cards hold 15 JPEG files.
            Assert.Equal(16, task.CleanedCount);
            Assert.All(device.Cameras.Values, x => Assert.Empty(x.Images));
            Assert.Empty(Directory.GetFiles(root, "*.JPG", SearchOption.AllDirectories));
        }

        [Fact]
        public void CleanTaskRemovesTheFlightsPhotosPOSAndFolders()
        {
            var device = Rig.Cards(out var root);
            var flights = Rig.Flights(device);
            var pos = flights[0].POSFilePath;
            var task = new CleanTask(device);
            task.Init(flights.ToList());
            Run(done => task.FinishedEvent += done, task.Start);

            Assert.Equal(task.TotalCount, task.CleanedCount);
            Assert.False(File.Exists(pos));
            Assert.Empty(device.Flights);
            // The whole DCIM\100MEDIA folder of each card must be gone, not only the photos in it.
            Assert.All(device.Cameras.Values, x => Assert.False(Directory.Exists(Path.Combine(x.Path, "DCIM", "100MEDIA"))));
        }

        [Fact]
        public void CopyDatabaseKeepsAnUnfinishedTaskAndFindsItAgain()
        {
            var device = Rig.Cards(out var root);
            var flights = Rig.Flights(device);
            ShareDB.Init();
            ShareDB.AbandonCopyTask();
            var copyPath = Directory.CreateDirectory(Path.Combine(root, "copy")).FullName;
            var db = ShareDB.NewCopyTaskDB(device, flights, copyPath, new CopyConfig { CopyRtkLevel = CopyRtkLevel.CopyOnlyFix }, device.Offset, new KMLFilter());
            db.AddCopiedImage(flights[0], CameraDirection.Front, flights[0].FrontImage[0]);
            // A task counts as unfinished only once its state is Copying.
            Assert.False(ShareDB.HasUncompleteCopyTask(device));
            db.UpdateTaskState(CopyState.Copying);
            db.Disconnect();

            Assert.True(ShareDB.HasUncompleteCopyTask(device));
            var task = ShareDB.GetUncompleteCopyTask(device, out var msg);
            Assert.Equal("", msg);
            Assert.Equal(copyPath, task.CopyPath);
            Assert.Equal(CopyState.Copying, task.State);
            Assert.Equal(CopyRtkLevel.CopyOnlyFix, task.CopyConfig.CopyRtkLevel);
            // InitByDB restores the selected flights and the copied flags, so only the first Front
            // photo reads as copied.
            task.InitByDB();
            Assert.Equal(flights, task.SelectedFlights);
            Assert.Equal(new[] { true, false, false }, flights[0].FrontImage.Select(x => x.Copied));
            Assert.False(flights[0].BackImage[0].Copied);

            ShareDB.AbandonCopyTask();
            task.DB.Disconnect();
            // Once abandoned, the task is no longer found as unfinished.
            Assert.False(ShareDB.HasUncompleteCopyTask(device));
            ShareDB.Disconnect();
        }

        [Fact]
        public void CCExcelMakerWritesTheBlockForAFiveLensFlight()
        {
            var device = Rig.Cards(out var root);
            var flights = Rig.Flights(device);
            flights[0].GetAllImage().ForEach(x => x.Copied = true);
            CCExcelMaker.Create(root, device, flights, EnumHelper.Coordinate.WGS84, flights[0].FlightName);

            using (var fs = File.OpenRead(Path.Combine(root, "BlockImport_20240501_1.xlsx")))
            {
                var book = new XSSFWorkbook(fs);
                var groups = book.GetSheet("Photogroups");
                // Row 0 is the header, and rows 1 to 5 hold the five lens groups.
                Assert.Equal(new[] { "q", "h", "z", "y", "x" }, Enumerable.Range(1, 5).Select(i => groups.GetRow(i).GetCell(0).StringCellValue));
                // LastRowNum counts from zero, so 15 means a header followed by one row for each
                // of the 15 photos.
                Assert.Equal(15, book.GetSheet("Photos").LastRowNum);
                // The WGS84 choice is written as its EPSG code, 4326.
                Assert.Equal("EPSG:4326", book.GetSheet("Options").GetRow(1).GetCell(1).StringCellValue);
            }
        }
    }
}
