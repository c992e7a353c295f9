using SollaDex.Device;
using System;
using System.IO;
using System.Linq;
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
            typeof(Config).GetProperty("VersionLine").SetValue(null, "Common");
            Language old = Config.Language;
            Config.Language = language;
            try
            {
                var devices = SupportDevice.GetSupportDeviceList();
                var series = SupportDevice.GetAllSupportCameraSeries().Select(s => s.NoteName).ToList();
                Assert.Equal(7, series.Count);
                // As CameraPage's series and camera lists pick them.
                string pro = devices.Single(d => d.Model == DeviceModel.SHARE102SPRO).Series.NoteName;
                Assert.Equal(new[] { "SHARE 102S PRO", "SHARE 202S PRO" }, devices.Where(d => d.Series.NoteName == pro).Select(d => d.NoteName));
                string four = devices.Single(d => d.Model == DeviceModel.SHARE102S).Series.NoteName;
                Assert.Equal(series4, devices.Where(d => d.Series.NoteName == four).Select(d => d.NoteName));
                Assert.All(devices, d => Assert.Contains(d.Series.NoteName, series));
                Assert.Equal(new[] { "DJIM300RTK", "M350RTK", "OTHER" },
                    devices.Single(d => d.Model == DeviceModel.SHARE102SPRO).Drones.Select(d => d.Model.ToString()));
            }
            finally
            {
                Config.Language = old;
            }
        }
    }
}
