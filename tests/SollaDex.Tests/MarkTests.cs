/*
 * Round-trips POS records through the mark formats. The list is saved as QX POS text, converted to
 * an MRK file, parsed by MarkFileParser, written on as CSV and parsed again by POSFileParser. Both
 * parsed lists are compared with the original. Identity, direction, group, attitude, RTK flag and
 * time must match exactly, while position uses decimal tolerances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SollaDex.Device;
using SollaDex.MivaLia;
using SollaDex.POS;
using Xunit;

namespace SollaDex.Tests
{
    [Collection("GaussProjection")]
    public class MarkTests
    {
        [Fact]
        public void PosToMrkAndBack()
        {
            var dir = TestData.NewFolder();
            // The 500 ms part checks that sub-second time survives every format.
            var time = new DateTime(2021, 5, 6, 10, 15, 30, 500);
            var list = new List<POSInfo>
            {
                new POSInfo { Id = "1", Direction = CameraDirection.Front, Group = 1, Latitude = 30.12345678, Longitude = 114.87654321, AbsoluteAltitude = 88.765,
                    Pitch = 1.5, Roll = -2.25, Yaw = 271.3, RtkFlag = 50, Date = time.Date, Time = time.TimeOfDay },
                new POSInfo { Id = "8", Direction = CameraDirection.Down, Group = 2, Latitude = -33.5, Longitude = -70.25, AbsoluteAltitude = 512.001,
                    Pitch = 0, Roll = 0, Yaw = -45, RtkFlag = 34, Date = time.Date, Time = time.TimeOfDay.Add(TimeSpan.FromSeconds(2)) },
            };
            string txt = Path.Combine(dir, "pos.txt"), mrk = Path.Combine(dir, "pos.mrk"), csv = Path.Combine(dir, "mrk.csv");
            Assert.True(POSManager.SaveQXPOSToFile(list, txt, out _));
            Assert.True(ConvertMarkHelper.CreateMrkFile(txt, mrk));
            // The MRK file takes a fixed 48 bytes per record: 2 records give 96 bytes.
            Assert.Equal(48 * list.Count, new FileInfo(mrk).Length);

            var mark = new MarkFileParser();
            mark.ParseFile(mrk);
            mark.WriteToFile(csv);
            var csvParser = new POSFileParser();
            csvParser.ParseFile(csv);
            foreach (var back in new[] { mark.GetAllPOS(), csvParser.GetAllPOS() })
            {
                // The original Date + Time is a DateTime?, so CreateTime is cast to match the
                // tuple's type.
                Assert.Equal(list.Select(p => (p.Id, p.Direction, p.Group, p.Pitch, p.Roll, p.Yaw, p.RtkFlag, p.Date + p.Time)),
                    back.Select(p => (p.Id, p.Direction, p.Group, p.Pitch, p.Roll, p.Yaw, p.RtkFlag, (DateTime?)p.CreateTime)));
                for (int i = 0; i < list.Count; i++)
                {
                    // Latitude and longitude must match to 7 decimals, and altitude to 3.
                    Assert.Equal(list[i].Latitude.Value, back[i].Latitude.Value, 7);
                    Assert.Equal(list[i].Longitude.Value, back[i].Longitude.Value, 7);
                    Assert.Equal(list[i].AbsoluteAltitude.Value, back[i].AbsoluteAltitude.Value, 3);
                }
            }
        }
    }
}
