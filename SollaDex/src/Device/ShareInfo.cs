/*
 * Reads the camera's self-description from the SYSTEM folder under a given root path, all during
 * construction. share.info gives a version line followed by key:value lines, from which the serial
 * number, model, version text, flags and per-camera shutter counts are taken. share.xml then gives
 * the gimbal pitch/yaw versions and the camera firmware version. A single try/catch wraps the
 * whole read, so the first exception stops it: properties set before the throw keep their values
 * and the rest stay at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.IO;

namespace SollaDex.Device
{
    class ShareInfo
    {
        public String SN { get; set; }

        public String CameraModel { get; set; }

        /// <summary>
        /// Version defaults are 0.0 when a version is absent or cannot be read.
        /// </summary>
        public Version FirmwareVersion { get; set; } = new Version();

        public String Version { get; set; }

        public Version CenterVersion { get; set; } = new Version();

        public Version PitchVersion { get; set; } = new Version();

        public Version YawVersion { get; set; } = new Version();

        public Boolean IsBackupDevice { get; set; }

        /// <summary>
        /// Stays null when share.info has no BM entry.
        /// </summary>
        public Boolean? IsMaintainDevice { get; set; }

        /// <summary>
        /// Each shutter count stays null unless share.info has the matching single-letter key.
        /// </summary>
        public Int32? PShutterCount { get; set; }

        public Int32? QShutterCount { get; set; }

        public Int32? HShutterCount { get; set; }

        public Int32? ZShutterCount { get; set; }

        public Int32? YShutterCount { get; set; }

        public Int32? XShutterCount { get; set; }

        /// <summary>
        /// Parses immediately. The caller gets a fully populated object, or a partly populated one
        /// if reading failed.
        /// </summary>
        public ShareInfo(String GpsPath)
        {
            CenterVersion = new Version();
            SN = null;
            CameraModel = null;
            IsBackupDevice = false;
            IsMaintainDevice = null;

            GetInfoIDevice(GpsPath);
        }
        private void GetInfoIDevice(String GpsPath)
        {
            String sysDir = Path.Combine(GpsPath, "SYSTEM");
            try
            {
                // When SYSTEM is missing it is created and nothing else is read, so every property
                // keeps its default.
                if (!Directory.Exists(sysDir))
                {
                    Directory.CreateDirectory(sysDir);
                    Log.Warn("相机固件版本信息不存在");
                }
                else
                {
                    String infoFile = Path.Combine(sysDir, "share.info");
                    if (File.Exists(infoFile))
                    {
                        using (StreamReader reader = new StreamReader(infoFile))
                        {
                            // The first line must be a version string. A bad one is logged and
                            // CenterVersion reset to 0.0, and parsing of the other lines
                            // continues.
                            String line = reader.ReadLine();
                            try
                            {
                                CenterVersion = new Version(line);
                            }
                            catch (Exception ex)
                            {
                                CenterVersion = new Version();
                                Log.Error("share.info中固件版本信息错误");
                                Log.Error(line);
                                Log.Exception(ex);
                            }

                            List<String[]> infoList = new List<String[]>();

                            while (!reader.EndOfStream)
                            {
                                line = reader.ReadLine();
                                // Lines containing "Shutter" hold several pairs after the first
                                // colon. For example, "Shutter:Q:120,H:98" yields [Q, 120] and [H,
                                // 98].
                                if (!line.Contains("Shutter"))
                                {
                                    // 普通格式
                                    String[] parts = line.Split(':');
                                    // Only pieces with exactly one colon are kept. "a:b:c" or text
                                    // without a colon is ignored, and no trimming is done.
                                    if (parts.Length == 2)
                                    {
                                        infoList.Add(parts);
                                    }
                                }
                                else
                                {
                                    Int32 start = line.IndexOf(':') + 1;
                                    foreach (String item in line.Substring(start, line.Length - start).Split(','))
                                    {
                                        String[] parts = item.Split(':');
                                        if (parts.Length == 2)
                                        {
                                            infoList.Add(parts);
                                        }
                                    }
                                }
                            }

                            // Keys match exactly and case-sensitively. With duplicate keys, the
                            // first occurrence wins.
                            if (infoList.Any(x => x[0] == "SN"))
                            {
                                SN = infoList.First(x => x[0] == "SN")[1];
                            }

                            if (infoList.Any(x => x[0] == "Model"))
                            {
                                // Spaces are removed and the text is uppercased before BasicInfo
                                // maps it to a DeviceModel.
                                CameraModel = infoList.First(x => x[0] == "Model")[1].Replace(" ", "").ToUpper();
                            }

                            if (infoList.Any(x => x[0] == "Version"))
                            {
                                Version = infoList.First(x => x[0] == "Version")[1];
                            }

                            if (infoList.Any(x => x[0] == "AfterSale"))
                            {
                                // Only the exact text "YES" counts as true.
                                IsBackupDevice = infoList.First(x => x[0] == "AfterSale")[1] == "YES";
                            }

                            if (infoList.Any(x => x[0] == "BM"))
                            {
                                // Only the first comma-separated part of BM is checked against
                                // "A1".
                                String[] bmInfo = infoList.First(x => x[0] == "BM")[1].Split(',');
                                IsMaintainDevice = bmInfo[0] == "A1";
                            }

                            if (infoList.Any(x => x[0] == "P"))
                            {
                                // A non-numeric count throws. The outer catch then stops parsing,
                                // so later counts and share.xml are skipped.
                                PShutterCount = Int32.Parse(infoList.First(x => x[0] == "P")[1]);
                            }

                            if (infoList.Any(x => x[0] == "Q"))
                            {
                                QShutterCount = Int32.Parse(infoList.First(x => x[0] == "Q")[1]);
                            }

                            if (infoList.Any(x => x[0] == "H"))
                            {
                                HShutterCount = Int32.Parse(infoList.First(x => x[0] == "H")[1]);
                            }

                            if (infoList.Any(x => x[0] == "Z"))
                            {
                                ZShutterCount = Int32.Parse(infoList.First(x => x[0] == "Z")[1]);
                            }

                            if (infoList.Any(x => x[0] == "Y"))
                            {
                                YShutterCount = Int32.Parse(infoList.First(x => x[0] == "Y")[1]);
                            }

                            if (infoList.Any(x => x[0] == "X"))
                            {
                                XShutterCount = Int32.Parse(infoList.First(x => x[0] == "X")[1]);
                            }
                        }
                    }
                    else
                    {
                        Log.Warn("相机固件版本信息不存在");
                    }

                    // Read even when share.info is missing, as long as SYSTEM exists.
                    String versionFile = Path.Combine(sysDir, "share.xml");
                    if (File.Exists(versionFile))
                    {
                        XmlDocument x = new XmlDocument();
                        x.Load(versionFile);
                        XmlNode node = x.SelectSingleNode("EquipmentInfo");
                        
                        // 获取gimbal固件版本
                        XmlNode verNode = node.SelectSingleNode("GimbalVersion");      
                        XmlNode pitch = verNode.SelectSingleNode("Pitch");
                        XmlNode yaw = verNode.SelectSingleNode("Yaw");
                        // Absent Pitch or Yaw nodes keep those versions at 0.0. Missing
                        // EquipmentInfo or GimbalVersion nodes throw into the outer catch.
                        if (pitch != null && pitch.InnerText != null)
                        {
                            PitchVersion = new Version(pitch.InnerText);
                        }
                        if (yaw != null && yaw.InnerText != null)
                        {
                            YawVersion = new Version(yaw.InnerText);
                        }

                        // 获取相机固件版本
                        XmlNode camNode = node.SelectSingleNode("CameraVersion");
                        // Single-letter camera tags in either case. The first child in document
                        // order whose name is in this list supplies the firmware version.
                        List<String> camIDs = new List<String> { "Q", "H", "Z", "Y", "X", "q", "h", "z", "y", "x" };
                        foreach (XmlNode cam in camNode.ChildNodes)
                        {
                            if (camIDs.Contains(cam.Name))
                            {
                                // Strips the "SollaDex V" prefix, e.g. "SollaDex V2.1.0" parses as
                                // 2.1.0.
                                FirmwareVersion = new Version(cam.InnerText.Replace("SollaDex V", ""));
                                // Later camera nodes are ignored once one version is taken.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only. The constructor still returns normally.
                Log.Exception(ex);
            }


        }
    }
}
