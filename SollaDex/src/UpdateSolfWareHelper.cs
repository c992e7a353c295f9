/*
 * Decides from files in the SYSTEM folder of a device's GPS drive whether its firmware counts as
 * new. For older firmware it writes an Input.txt there describing the device and its camera
 * shutter counts. IsNewVersion and CreateTxt both consult IsSNMainTain, which rereads a
 * serial-number list from the working directory on every call. CreateTxt writes only after
 * IsNewVersion has returned false, and it deletes any old Input.txt first.
 */
using System.Linq;

namespace SollaDex
{
    using SollaDex.Device;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    internal static class UpdateSolfWareHelper
    {
        /// <summary>
        /// Returns false only when SYSTEM/share.info exists and either it lacks a BM key, or the
        /// first comma field of BM is empty and the serial is listed. Otherwise the result is true.
        /// For "BM:A1,0" the field is "A1", giving true.
        /// </summary>
        public static bool IsNewVersion(IDevice device)
        {
            var systemPath = Path.Combine(device.GPS.Path, "SYSTEM");
            if (Directory.Exists(systemPath))
            {
                var input = Path.Combine(systemPath, "Input.txt");
                if (File.Exists(input))
                {
                    // This deletion is a side effect of the check: it happens whenever SYSTEM
                    // exists, whatever the result.
                    File.Delete(input);
                }

                var share = Path.Combine(systemPath, "share.info");
                if (File.Exists(share))
                {
                    using var reader = new StreamReader(share);
                    reader.ReadLine();  //跳过标题行
                    var properties = new List<string[]>();
                    while (!reader.EndOfStream)
                    {
                        var str = reader.ReadLine();
                        var strings = str.Split(':');
                        // Lines with no colon or with several colons are dropped. If BM appears
                        // twice, First uses the earlier line.
                        if (strings.Length == 2)
                        {
                            properties.Add(strings);
                        }
                    }

                    if (properties.Any(x => x[0] == "BM"))
                    {
                        //BM属性为空且序列号在维护列表中，则认为该设备不是新版固件。
                        if (string.IsNullOrEmpty(properties.First(x => x[0] == "BM")[1].Split(',')[0]) && IsSNMainTain(device))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static void CreateTxt(IDevice device)
        {
            if (device.GPS.DriveInfo is null)
            {
                return;
            }

            if (IsNewVersion(device))
            {
                return;
            }

            // Reached only when IsNewVersion was false. Listed serials get "BM:A1,0"; others get
            // an empty BM line.
            var BM = IsSNMainTain(device) ? "BM:A1,0\r\n" : "BM:\r\n";
            var systemFolder = Path.Combine(device.GPS.Path, "SYSTEM");
            var input = Path.Combine(systemFolder, "Input.txt");
            if (File.Exists(input))
            {
                File.Delete(input);
            }

            try
            {
                var frontCount = device.FrontCamera.Status.ShutterCount ?? 0;
                var rightCount = device.RightCamera.Status.ShutterCount ?? 0;
                var downCount = device.DownCamera.Status.ShutterCount ?? 0;
                var backCount = device.BackCamera.Status.ShutterCount ?? 0;
                var leftCount = device.LeftCamera.Status.ShutterCount ?? 0;
                // When every count is zero or null, nothing is written, and the Input.txt deleted
                // above stays gone.
                if (frontCount == 0 && rightCount == 0 && downCount == 0 && backCount == 0 && leftCount == 0)
                {
                    return;
                }

                // P carries the largest count. With Q=10, Y=20, X=0, H=5, Z=7 the line is
                // Shutter:P:20,Q:10,Y:20,X:0,H:5,Z:7.
                var maxCount = (new List<int>() { frontCount, rightCount, downCount, backCount, leftCount }).Max();
                var backup = device.IsBackupDevice ? "YES" : "NO";
                File.Create(input).Dispose();
                using var stream = new StreamWriter(input, false, Encoding.UTF8);
                var sn = "SN:" + device.BasicInfo.SerialNumber + "\r\n";
                var model = "Model:" + device.BasicInfo.Name + "\r\n";
                var backupstr = "AfterSale:" + backup + "\r\n";
                var focal = "Focal:\r\n";
                var BMS = BM;
                var shutter = $"Shutter:P:{maxCount},Q:{frontCount},Y:{rightCount},X:{downCount},H:{backCount},Z:{leftCount}";
                stream.Write(sn + model + backupstr + focal + BMS + shutter);
                stream.Close();
                Log.Debug("生成Input.txt成功");
            }
            catch (Exception)
            {
                // Any failure, including a null camera or status, is logged and swallowed, so
                // callers get no signal.
                Log.Error("生成Input.txt出错");
            }
        }

        public static bool IsSNMainTain(IDevice device)
        {
            // The path is resolved against the process's current directory. If the list is not
            // found there, the result is false.
            var source = Path.Combine(Directory.GetCurrentDirectory(), @"other\SNMainTain.txt");
            if (!File.Exists(source))
            {
                return false;
            }

            List<string> lists = new();
            using (StreamReader streamReader = new(source))
            {
                while (!streamReader.EndOfStream)
                {
                    string txt = streamReader.ReadLine();
                    lists.Add(txt);
                }
            }


            // The comparison is an exact, case-sensitive, whole-line match with no trimming, so a
            // line with trailing spaces never matches.
            if (lists.Contains(device.BasicInfo.SerialNumber))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
