/*
 * Reads the shipped support_device.xml and Config.xml from the test output folder. It first sets
 * the current directory there, because Config.xml is loaded by relative path. Both tests change
 * static Config state (language, VersionLine, the config file path and ports) and put it back in
 * finally. The "Device" collection keeps them from running at the same time as ImagingTests.
 */
using SollaDex.Device;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace SollaDex.Tests
{
    /// <summary>The camera choice on CameraPage (series, then camera, then drone) from the shipped support_device.xml.</summary>
    [Collection("Device")]
    public class StartTests
    {
        [Theory]
        [InlineData(Language.Chinese, new[] { "SHARE 102S", "SHARE 200S" })]
        [InlineData(Language.English, new[] { "SHARE 102S" })]
        public void CameraChoiceGoesBySeriesAndLanguage(Language language, string[] series4)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // VersionLine is set by reflection so that the device list is read for the Common
            // line.
            typeof(Config).GetProperty("VersionLine").SetValue(null, "Common");
            Language old = Config.Language;
            Config.Language = language;
            try
            {
                var devices = SupportDevice.GetSupportDeviceList();
                var series = SupportDevice.GetAllSupportCameraSeries().Select(s => s.NoteName).ToList();
                // Seven camera series are expected in the shipped file.
                Assert.Equal(7, series.Count);
                // As CameraPage's series and camera lists pick them.
                string pro = devices.Single(d => d.Model == DeviceModel.SHARE102SPRO).Series.NoteName;
                // Cameras are grouped by series note name, as CameraPage lists them.
                Assert.Equal(new[] { "SHARE 102S PRO", "SHARE 202S PRO" }, devices.Where(d => d.Series.NoteName == pro).Select(d => d.NoteName));
                string four = devices.Single(d => d.Model == DeviceModel.SHARE102S).Series.NoteName;
                // The SHARE 102S series depends on the language: two cameras in Chinese, one in
                // English.
                Assert.Equal(series4, devices.Where(d => d.Series.NoteName == four).Select(d => d.NoteName));
                Assert.All(devices, d => Assert.Contains(d.Series.NoteName, series));
                // The drones for SHARE 102S PRO must come in this order.
                Assert.Equal(new[] { "DJIM300RTK", "M350RTK", "OTHER" },
                    devices.Single(d => d.Model == DeviceModel.SHARE102SPRO).Drones.Select(d => d.Model.ToString()));
            }
            finally
            {
                Config.Language = old;
            }
        }

        /// <summary>The shipped Config.xml on the Mivalia and Inside lines: ReadConfig reads that line's ports (it goes as far as
        /// SetLanguage, which needs WPF), and the device list, as the QX POS page loads it, has that line's cameras and drones.</summary>
        [Theory]
        [InlineData("Mivalia")]
        [InlineData("Inside")]
        public void OtherVersionLinesReadTheirPortsAndDevices(string line)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var config = XDocument.Load("Config.xml");
            // Only the temp copy is changed; the shipped Config.xml stays as it is.
            config.Root.Element("VersionLine").Value = line;
            string path = Path.Combine(TestData.NewFolder(), "Config.xml");
            config.Save(path);
            // The private static filePath is redirected so that ReadConfig loads the temp copy.
            var filePath = typeof(Config).GetField("filePath", BindingFlags.NonPublic | BindingFlags.Static);
            filePath.SetValue(null, path);
            // Resetting portA to 0 makes the check below show that ReadConfig set it.
            typeof(Config).GetProperty("portA").SetValue(null, 0);
            try
            {
                // Any exception is captured and ignored; the assertions then check what was read
                // before it.
                Record.Exception(() => Config.ReadConfig());
                // Both version lines are expected to give ports 8881 and 8883.
                Assert.Equal((line, 8881, 8883), (Config.VersionLine, Config.portA, Config.portB));
                var devices = SupportDevice.GetSupportDeviceList();
                Assert.NotEmpty(devices);
                Assert.All(devices, d => Assert.NotEmpty(d.Drones));
            }
            finally
            {
                // Restores the relative path and the Common line for later tests.
                filePath.SetValue(null, "Config.xml");
                typeof(Config).GetProperty("VersionLine").SetValue(null, "Common");
            }
        }
    }
}
