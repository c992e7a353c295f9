/*
 * These tests drive the classes behind the tool pages with files written into fresh folders and
 * read back. The QX test parses a plane POS file, then round-trips the QX settings from one helper
 * to a new one. The camera test scans the flight calculator sources for the names they compare and
 * checks each against the camera table copied next to the test binaries. The dewarp test carries
 * lens data from a JPEG's XMP into an .opt file and back. The report test reads lenses out of an
 * HTML report and checks the Word templates for their placeholder text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using JpgTool;
using NPOI.XWPF.UserModel;
using SollaDex.Device;
using SollaDex.UI.RightFrame.Tools;
using Xunit;

namespace SollaDex.Tests
{
    /// <summary>The tool pages' jobs through the classes below the pages.</summary>
    public class ToolsTests
    {
        [Fact]
        public void QXPlanePOSIsReadAndTheSettingsKeepTheHeight()
        {
            // Pins the working directory to the test binaries' folder, so relative paths resolve
            // there whichever runner starts the test.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var plane = Path.Combine(TestData.NewFolder(), "plane.txt");
            // The rows are a full record, a blank line, a record cut off after three fields, and
            // another full record. A count of 3 shows that the blank line is dropped while the
            // short line still yields an entry, whose Id is null.
            File.WriteAllLines(plane, new[] { "1,2024-05-01,10:00:01.500,30.5,114.25,88.8,1.5,-2.5,90.25", "", "2,2024-05-01,10:00:03", "3,2024-05-01,10:00:04.000,30.6,114.35,89.9,0,0,180" });
            var list = QXPOSFileParser.ParseFile(plane);
            Assert.Equal(3, list.Count);
            // The time "10:00:01.500" is compared as 10:00:01.5, so the milliseconds survive
            // parsing.
            Assert.Equal(("1", new DateTime(2024, 5, 1), TimeSpan.Parse("10:00:01.5"), 30.5, 114.25, 88.8, 1.5, -2.5, 90.25),
                (list[0].Id, list[0].Date.Value, list[0].Time.Value, list[0].Latitude.Value, list[0].Longitude.Value, list[0].AbsoluteAltitude.Value, list[0].Pitch.Value, list[0].Roll.Value, list[0].Yaw.Value));
            Assert.Null(list[1].Id);

            // The height is set as a field, not passed to SaveFile. The fresh helper must still
            // read back 120.5 next to the six saved arguments.
            new QXPOSHelper { qxHeight = 120.5 }.SaveFile(3, 2, 0.1, -0.2, 0.3, 1);
            var back = new QXPOSHelper();
            Assert.Equal((3, 2, 120.5, 0.1, -0.2, 0.3, 1), (back.qxBefore, back.qxAfter, back.qxHeight, back.qxX, back.qxY, back.qxZ, back.qxAngle));
        }

        /// <summary>Every camera the flight calculators (SollaDex's, and SollaDex.Tool's started from SollaDex.exe's folder) look up by
        /// name stands in the table they read; a missing one leaves the previous camera's figures on screen.</summary>
        [Theory]
        [InlineData("SollaDex/src/UI/RightFrame/Tools/FlightCalculatePage.xaml.cs", "other/tools/cameras.xml")]
        [InlineData("SollaDex.Tool/src/FlightCalculatePage.xaml.cs", "other/cameras.xml")]
        public void FlightCalculatorFindsEveryCameraItOffers(string page, string table)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Walks five levels up from the binaries' folder to the root that the page paths in
            // InlineData are written against.
            var source = File.ReadAllText(Path.Combine(bin, "..", "..", "..", "..", "..", page));
            // Captures each quoted literal compared with ".Name ==", so adding a camera to a
            // page's name checks brings it under this test.
            var asked = Regex.Matches(source, "\\.Name == \"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
            var held = XDocument.Load(Path.Combine(bin, table)).Root.Elements("Camera").Select(c => c.Attribute("name").Value);
            // Without this, a pattern that matched nothing would leave Except empty, and the test
            // would pass for no reason.
            Assert.NotEmpty(asked);
            Assert.Empty(asked.Except(held));
        }

        [Fact]
        public void DewarpRewrittenIntoAPhotoReadsBackAndGoesToOpt()
        {
            var dir = TestData.NewFolder();
            var photo = TestData.JpegFile(dir, "DSC0001_x.JPG");
            var lens = new DewarpInfo { ModifyDate = new DateTime(2024, 5, 1), SensorSize = 35.9, FocalLength = 35.2 };
            lens.ImageDimensions.Width = 7952;
            lens.ImageDimensions.Height = 5304;
            lens.PrincipalPoint.X = 3990.5;
            lens.PrincipalPoint.Y = 2640.25;
            lens.Distortion.K1 = -0.0123;
            lens.Distortion.K2 = 0.0045;
            lens.Distortion.K3 = -0.0006;
            lens.Distortion.P1 = 0.0001;
            lens.Distortion.P2 = -0.0002;
            using (var jpg = JpgFile.LoadFile(photo))
            {
                // Gives the image a fresh XMP packet before the two BRIREREL properties are set,
                // and then saves the file over itself.
                jpg.Images[0].NewXmp();
                jpg.Images[0].Xmp.Set(JpgXmp.nsBrirerel, "DewarpFlag", "0");
                jpg.Images[0].Xmp.Set(JpgXmp.nsBrirerel, "DewarpData", lens.ToBRIRERELString());
                jpg.Save(photo);
            }
            // The reader gets the sensor size and pixel dimensions up front, while the focal
            // length and distortion come only from the parsed string.
            var read = new DewarpInfo { SensorSize = 35.9 };
            read.ImageDimensions.Width = 7952;
            read.ImageDimensions.Height = 5304;
            using (var jpg = JpgFile.LoadFile(photo))
            {
                Assert.Equal("0", jpg.Images[0].Xmp.Get(JpgXmp.nsBrirerel, "DewarpFlag"));
                read.ReadBRIRERELString(jpg.Images[0].Xmp.Get(JpgXmp.nsBrirerel, "DewarpData"));
            }
            var opt = Path.Combine(dir, "x.opt");
            read.ToOpt().Save(opt);
            var fromOpt = new DewarpInfo();
            fromOpt.ParseFile(opt);
            Assert.True(fromOpt.HasRead);
            foreach (var d in new[] { read, fromOpt })
            {
                // Values are rounded to six places because they pass through text twice, first in
                // XMP and then in the .opt file.
                Assert.Equal(new[] { 35.2, 3990.5, 2640.25, -0.0123, 0.0045, -0.0006, 0.0001, -0.0002 },
                    new[] { d.FocalLength, d.PrincipalPoint.X, d.PrincipalPoint.Y, d.Distortion.K1, d.Distortion.K2, d.Distortion.K3, d.Distortion.P1, d.Distortion.P2 }.Select(v => Math.Round(v, 6)));
            }
        }

        [Fact]
        public void TerraReportGivesTheLensesAndTheTemplatesHoldThePlaceholders()
        {
            var report = Path.Combine(TestData.NewFolder(), "report.html");
            // The second lens name is wrapped in bold and its serial is empty, and a second table
            // follows. The expected list of exactly two names shows that the markup is stripped
            // and the trailing table adds no lens.
            File.WriteAllText(report, "<html><body><h2>Camera calibration</h2><table>" +
                "<tr><th>Camera</th><th>Serial</th><th>Width</th><th>Height</th><th>Sensor</th><th>F</th><th>Cx</th><th>Cy</th><th>K1</th><th>K2</th><th>K3</th><th>P1</th><th>P2</th></tr>" +
                "<tr><td>S6100_Down</td><td>SN123</td><td>6000</td><td>4000</td><td>23.5</td><td>8936.17</td><td>3001.5</td><td>1998.25</td><td>-0.05</td><td>0.12</td><td>-0.01</td><td>0.0003</td><td>-0.0004</td></tr>" +
                "<tr><td><b>S6100_Front</b></td><td></td><td>6000</td><td>4000</td><td>23.5</td><td>8900</td><td>3000</td><td>2000</td><td>0</td><td>0</td><td>0</td><td>0</td><td>0</td></tr>" +
                "</table><table><tr><td>other</td><td>1</td></tr></table></body></html>");
            var lenses = DewarpViewModel.ReadReport(report);
            Assert.Equal(new[] { "S6100_Down", "S6100_Front" }, lenses.Select(x => x.ToString()));
            var down = lenses[0].Info;
            // The focal length is converted from pixels to millimetres with the sensor width:
            // 8936.17 × 23.5 / 6000 ≈ 34.9999992, which rounds to 35.000.
            Assert.Equal(("SN123", 6000.0, 4000.0, 35.0, 3001.5, 1998.25, -0.05, 0.12, -0.01, 0.0003, -0.0004),
                (down.CameraSerial, down.ImageDimensions.Width, down.ImageDimensions.Height, Math.Round(down.FocalLength, 3), down.PrincipalPoint.X, down.PrincipalPoint.Y,
                 down.Distortion.K1, down.Distortion.K2, down.Distortion.K3, down.Distortion.P1, down.Distortion.P2));

            // The report templates the page fills: placeholders in paragraphs 1-5, one table per lens with "0" in rows 1-8, column 2.
            foreach (var (name, tables) in new[] { ("cdr", 5), ("cdrs", 1) })
            {
                using (var fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "Other", name)))
                {
                    var doc = new XWPFDocument(fs);
                    // marks[i] is looked for in paragraph i+1, so "6000" is in paragraph 4, and
                    // the next line checks that "4000" sits there too.
                    var marks = new[] { "2020-01-01", "NULL", "000000", "6000", "3.9" };
                    Assert.All(Enumerable.Range(0, 5), i => Assert.Contains(marks[i], doc.Paragraphs[i + 1].Text));
                    Assert.Contains("4000", doc.Paragraphs[4].Text);
                    Assert.Equal(tables, doc.Tables.Count);
                    // GetCell(2) is zero-based, so this reads the third cell of rows 1 through 8
                    // in every table.
                    Assert.All(doc.Tables, t => Assert.All(Enumerable.Range(1, 8), r => Assert.Equal("0", t.GetRow(r).GetCell(2).Paragraphs[0].Text)));
                }
            }
        }
    }
}
