using SollaDex.Device;
using SollaDex.Flight;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SollaDex.Tests
{
    /// <summary>The camera's cards laid out in a folder, read through the code's own VirtualDevice.</summary>
    static class Rig
    {
        /// <summary>A VirtualDevice over five lens cards (abbr\DCIM\100MEDIA\DSC0000n.JPG) and a GPS card with 1.txt.</summary>
        public static VirtualDevice Cards(out string root, int photos = 3)
        {
            // The data files (Config.xml, other\...) lie beside the test assembly, as beside the exe;
            // VersionLine is set by Config.ReadConfig, whose SetLanguage needs WPF.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            typeof(Config).GetProperty("VersionLine").SetValue(null, "Common");
            Config.TargetDevice = new SupportDevice();
            root = TestData.NewFolder();
            var device = new VirtualDevice();
            foreach (var camera in device.Cameras.Values)
            {
                camera.Path = Path.Combine(root, Camera.DirectionNameAbbr[camera.Direction]);
                var dcim = Directory.CreateDirectory(Path.Combine(camera.Path, "DCIM", "100MEDIA")).FullName;
                for (int i = 1; i <= photos; i++) TestData.JpegFile(dcim, $"DSC0000{i}.JPG");
                camera.Images.AddRange(Directory.GetFiles(camera.Path, "*.JPG", SearchOption.AllDirectories).Select(x => new FileInfo(x)).OrderBy(x => x.Name));
            }
            device.GPS.Path = Directory.CreateDirectory(Path.Combine(root, "GPS")).FullName;
            var pos = Path.Combine(device.GPS.Path, "1.txt");
            File.WriteAllLines(pos, new[] { "NUM,Lat,Lon,AbsAlt,RltAlt,Pitch,Roll,Yaw,Q,Date,Time" }
                .Concat(Enumerable.Range(1, photos).Select(i => $"{i},30.{i},114.{i},{100 + i},{50 + i},0,0,90,50,2024-05-01,10:00:0{i}.000")));
            device.GPS.POSFiles.Add(new FileInfo(pos));
            return device;
        }

        /// <summary>
        /// What GenerateFlight does for a device without GPS: ResetFlight's flights, then photos paired from the
        /// last back. GenerateFlight and ResetFlight name WPF types (message boxes) and cannot run under Mono.
        /// </summary>
        public static List<IFlight> Flights(IDevice device)
        {
            var manager = device.FlightManager;
            manager.ClearFlight();
            foreach (var file in manager.POSFiles)
            {
                var flight = manager.NewFlight();
                flight.FlightIndex = int.Parse(Path.GetFileNameWithoutExtension(file.Name));
                flight.POSFilePath = file.FullName;
                flight.FlightName = "100_" + flight.FlightIndex.ToString("D4");
                flight.ParserPOSFile();
                manager.Flights.Add(flight);
            }
            typeof(BaseFlightManager).GetMethod("AnalyzeFlightByOrderDesc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, null);
            return manager.Flights;
        }
    }

    [Collection("Device")]
    public class DeviceTests
    {
        [Fact]
        public void VirtualDeviceReadsItsPOSIntoFlightsWithEachLensPosition()
        {
            var device = Rig.Cards(out _);
            Assert.Equal(DeviceState.Connected, device.TryConnect());

            var flight = Assert.Single(Rig.Flights(device));
            Assert.Equal("0501_0001", flight.FlightName);
            Assert.True(flight.CheckImageMatch());
            foreach (var direction in Camera.Directions)
            {
                var images = flight.DicImage[direction];
                Assert.Equal(device.Cameras[direction].Images.Select(x => x.FullName), images.Select(x => x.OriginPath));
                Assert.Equal(new[] { 30.1, 30.2, 30.3 }, images.Select(x => x.POS.Latitude.Value));
                Assert.All(images, x => Assert.Equal(direction, x.TransferedPOS.Direction));
                Assert.Equal(images.Select(x => x.POS.Latitude.Value), images.Select(x => Math.Round(x.TransferedPOS.Latitude.Value, 6)));
            }
            Assert.Empty(device.RemainImageFlight.GetAllImage());
        }
    }
}
