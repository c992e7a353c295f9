/*
 * Round-trips JpgTool edits through files. Exif GPS, XMP values and the focal length are written
 * and read back, and RotateImage and Rotate are checked by the Exif Orientation tag they leave.
 * Orientation finds tag 0x0112 in IFD0 and decodes its value with the Exif block's TiffConvert, so
 * it follows the file's byte order. Every test starts from a fresh TestData JPEG in its own temp
 * folder.
 */
using System.IO;
using JpgTool;
using Xunit;

namespace SollaDex.Tests
{
    public class JpgToolTests
    {
        static ushort Orientation(JpgFile f)
        {
            // Find returns null if the tag is missing, which then throws. TestData's JPEGs always
            // carry Orientation 1.
            var entry = f.Images[0].Exif.IFDs[0].Entrys.Find(x => x.EntryTag == 0x0112);
            return f.Images[0].Exif.TiffConvert.ToUInt16(entry.Value);
        }

        [Fact]
        public void WritesGpsAndXmpThatReadBack()
        {
            var dir = TestData.NewFolder();
            var src = TestData.JpegFile(dir, "a.jpg");
            var dest = Path.Combine(dir, "b.jpg");
            using (var jpg = JpgFile.LoadFile(src))
            {
                // 16 is TestData's default width, read from the Exif pixel-size tag.
                Assert.Equal(16, jpg.Images[0].Exif.GetExifWidth());
                // The source has no XMP block, which is why NewXmp must be called before Set.
                Assert.Null(jpg.Images[0].Xmp);
                // The negative longitude is what the W reference check below tests.
                jpg.Images[0].Exif.SetGPS(30.5, -114.25, 21.5);
                jpg.Images[0].NewXmp();
                jpg.Images[0].Xmp.Set(JpgXmp.nsShare, "RelativeAltitude", "+88.8");
                jpg.Images[0].Xmp.Set(JpgXmp.nsShare, "Name", "测区");
                jpg.Images[0].Exif.SetFocalLength(24.5);
                jpg.Save(dest);
            }
            using (var back = JpgFile.LoadFile(dest))
            {
                Assert.Equal("+88.8", back.Images[0].Xmp.Get(JpgXmp.nsShare, "RelativeAltitude"));
                Assert.Equal("测区", back.Images[0].Xmp.Get(JpgXmp.nsShare, "Name"));
                Assert.Equal(24.5, back.Images[0].Exif.GetFocalLength());
                // Tag 0x8825 is the Exif GPS IFD pointer; its first child is the GPS IFD.
                var gps = back.Images[0].Exif.IFDs[0].Entrys.Find(x => x.EntryTag == 0x8825).Children[0] as JpgIFD;
                // Tag 0x0003 is GPSLongitudeRef. A longitude of −114.25 is stored as "W", padded
                // with NUL, which is trimmed here.
                Assert.Equal("W", System.Text.Encoding.ASCII.GetString(gps.Entrys.Find(x => x.EntryTag == 0x0003).Value).TrimEnd('\0'));
                // The untouched height of 8 must survive the rewrite.
                Assert.Equal(8, back.Images[0].Exif.GetExifHeight());
            }
        }

        /// <summary>
        /// The expected numbers are the Exif Orientation codes for each turn; None leaves the tag
        /// at 1.
        /// </summary>
        [Theory]
        [InlineData(RotateType.Rotate90, 6)]
        [InlineData(RotateType.Rotate180, 3)]
        [InlineData(RotateType.Rotate270, 8)]
        [InlineData(RotateType.None, 1)]
        public void RotateImageSetsTheOrientationTag(RotateType type, int expected)
        {
            var dir = TestData.NewFolder();
            var dest = Path.Combine(dir, "r.jpg");
            using (var jpg = JpgFile.LoadFile(TestData.JpegFile(dir, "a.jpg")))
                jpg.RotateImage(type).Save(dest);
            using (var back = JpgFile.LoadFile(dest))
                Assert.Equal(expected, Orientation(back));
        }

        [Fact]
        public void RotateTurnsHalfWayRelativeToTheTag()
        {
            var dir = TestData.NewFolder();
            var once = Path.Combine(dir, "1.jpg");
            var twice = Path.Combine(dir, "2.jpg");
            using (var jpg = JpgFile.LoadFile(TestData.JpegFile(dir, "a.jpg")))
                jpg.Rotate().Save(once);
            using (var jpg = JpgFile.LoadFile(once))
            {
                // From Orientation 1, a plain Rotate gives 3, a half turn.
                Assert.Equal(3, Orientation(jpg));
                // Rotating again from 3 returns to 1, so Rotate turns relative to the current tag,
                // not from a fixed start.
                jpg.Rotate().Save(twice);
            }
            using (var back = JpgFile.LoadFile(twice))
                Assert.Equal(1, Orientation(back));
        }
    }
}
