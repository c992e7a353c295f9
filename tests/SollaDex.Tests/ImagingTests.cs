/*
 * Checks that ImageInfo writes a POS record into a JPEG. The source file is read, changed by a
 * CopyConfig and saved under a new name, and the result is then read back in two ways: the XMP
 * through JpgTool and the Exif GPS through MetadataExtractor. The "Device" collection keeps this
 * test from running at the same time as StartTests, which changes the current directory and static
 * Config state.
 */
using JpgTool;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using SollaDex.Imaging;
using SollaDex.POS;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SollaDex.Tests
{
    [Collection("Device")]
    public class ImagingTests
    {
        [Fact]
        public void WritingPOSLeavesThePositionAndAttitudeReadBack()
        {
            var dir = TestData.NewFolder();
            var image = new ImageInfo(TestData.JpegFile(dir, "DSC00001.JPG"))
            {
                TransferedPOS = new POSInfo { Latitude = 30.5, Longitude = 114.25, AbsoluteAltitude = 88.8, RelativeAltitude = 40.2, Pitch = -45, Roll = 1.5, Yaw = 90.25, RtkFlag = 50, Date = new DateTime(2024, 5, 1), Time = new TimeSpan(0, 10, 0, 1, 500) }
            };
            var target = Path.Combine(dir, "1x00001.JPG");
            // ReadFile, Modify and Save must run in this order: the file is loaded before the POS
            // is applied, and applied before it is written.
            image.ReadFile();
            image.Modify(new CopyConfig { WriteGimbalDegree = true });
            image.Save(target);

            // Saving to a new path moves the image's FilePath to that path.
            Assert.Equal(target, image.FilePath);
            var xmp = JpgFile.LoadFile(target).Images[0].Xmp;
            double Share(string name) => double.Parse(xmp.Get(JpgXmp.nsShare, name));
            Assert.Equal(new[] { 30.5, 114.25, 88.8, 40.2, -45, 1.5, 90.25 }, new[] { "Lat", "Lon", "AbsAlt", "RltAlt", "Pitch", "Roll", "Yaw" }.Select(Share));
            // With WriteGimbalDegree set, the pitch is also written as GimbalPitchDegree.
            Assert.Equal("-45", xmp.Get(JpgXmp.nsBrirerel, "GimbalPitchDegree"));
            Assert.Equal("50", xmp.Get(JpgXmp.nsBrirerel, "RtkFlag"));
            // Date and Time are combined into one millisecond timestamp: 2024-05-01 plus
            // 10:00:01.500.
            Assert.Equal("2024-05-01T10:00:01.500", xmp.Get(JpgXmp.nsBrirerel, "UTCAtExposure"));
            var gps = ImageMetadataReader.ReadMetadata(target).OfType<GpsDirectory>().Single();
            // Compared to five decimal places.
            Assert.Equal(30.5, gps.GetGeoLocation().Latitude, 5);
            Assert.Equal(114.25, gps.GetGeoLocation().Longitude, 5);
        }
    }
}
