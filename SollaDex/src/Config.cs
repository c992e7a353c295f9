/*
 * Holds the application's settings as static properties, filled from an XML file and partly saved
 * back into it. ReadConfig reads every section in turn: server addresses and ports, startup flags
 * and device, flight options and copy options. When the file is absent it instead sets built-in
 * defaults for the server list, startup flags and device. WriteConfig edits only a subset of the
 * existing elements in place and does nothing if the file is missing. ReadConfig calls SetLanguage
 * while reading, so the WPF application and its language dictionaries must already be loaded
 * before ReadConfig runs.
 */
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace SollaDex
{
    public static class Config
    {
        /// <summary>
        /// A relative path, so both ReadConfig and WriteConfig resolve it against the process's
        /// current working directory.
        /// </summary>
        private static string filePath = "Config.xml";

        public static bool NetworkAvailabled { get; set; }
        /// <summary>
        /// Taken from the executing assembly at the start of ReadConfig, so it is set even when the
        /// config file is missing.
        /// </summary>
        public static Version Version { get; private set; }
        /// <summary>
        /// Stored with all spaces removed, then used as the name of the child of Server/Port that
        /// supplies the ports; for example a value "A B" selects the element Port/AB.
        /// </summary>
        public static string VersionLine { get; private set; }
        public static string InitTime { get; set; }

        /// <summary>
        /// One entry per IP element under Server, in document order; without a config file it is a
        /// one-entry default list.
        /// </summary>
        public static List<string> LstIP { get; private set; }
        /// <summary>
        /// portA and portB come from the a and b attributes of the element chosen by VersionLine;
        /// int.Parse throws if either attribute is missing or not numeric, and both stay 0 when
        /// there is no file.
        /// </summary>
        public static int portA { get; private set; }
        public static int portB { get; private set; }
        /// <summary>
        /// Null when the PublicIP element is absent, because of the null-conditional read; every
        /// other element read by ReadConfig is required.
        /// </summary>
        public static string PublicIPUrl { get; private set; }

        public static bool AutoUpdate { get; private set; }
        public static bool ConnectServer { get; private set; }
        public static bool ShowPolicy { get; set; }
        public static bool ShowWelcome { get; set; }
        /// True-用户登录时，False-匿名登录
        public static bool UserLogin { get; set; }

        /// <summary>
        /// Read by ReadConfig but not written back by WriteConfig, so changes at runtime last only
        /// for the session.
        /// </summary>
        public static bool LanguageWest { get; set; }

        /// <summary>
        /// 机型
        /// </summary>
        public static SupportDevice TargetDevice { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public static Language Language { get; set; }
        /// <summary>
        /// 按时间生成起飞点
        /// </summary>
        public static FlightGenerateMethod FlightGenerateMethod { get; set; }
        /// <summary>
        /// 拷贝参数
        /// </summary>
        public static CopyConfig CopyConfig { get; set; } = new CopyConfig();

        /// <summary>
        /// Elements are read without null checks (except PublicIP), so a missing element throws
        /// NullReferenceException; Convert.ToBoolean accepts "True" or "False" in any case and
        /// throws FormatException otherwise.
        /// </summary>
        public static void ReadConfig()
        {
            Version = Assembly.GetExecutingAssembly().GetName().Version;
            // On this path only Version, LstIP, AutoUpdate, ConnectServer and TargetDevice are
            // set; the other properties keep their type defaults and CopyConfig keeps its
            // initializers.
            if (!File.Exists(filePath))
            {
                LstIP = new List<string> { "203.0.113.10" };
                AutoUpdate = true;
                ConnectServer = true;
                TargetDevice = new SupportDevice() { Model = DeviceModel.DEFAULT, SelectedDrone = new SupportDrone() { Model = DroneModel.DEFAULT } };
                return;
            }
            XElement root = XDocument.Load(filePath).Root;
            VersionLine = root.Element("VersionLine").Value.Replace(" ", "");
            InitTime = root.Element("InitTime").Value;

            //server
            XElement server = root.Element("Server");
            LstIP = server.Elements("IP").Select(x => x.Value).ToList();
            PublicIPUrl = server.Element("PublicIP")?.Value;
            XElement portEle = server.Element("Port").Element(VersionLine);
            portA = int.Parse(portEle.Attribute("a").Value);
            portB = int.Parse(portEle.Attribute("b").Value);

            //startup
            XElement startup = root.Element("Startup");
            AutoUpdate = Convert.ToBoolean(startup.Element("AutoUpdate").Value);
            ConnectServer = Convert.ToBoolean(startup.Element("ConnectServer").Value);
            ShowWelcome = Convert.ToBoolean(startup.Element("ShowWelcome").Value);
            ShowPolicy = Convert.ToBoolean(startup.Element("ShowPolicy").Value);
            // The integer is cast without a range check and passed straight to SetLanguage, which
            // throws if no dictionary matches that language's name.
            Language = (Language)Convert.ToInt32(startup.Element("Language").Value);
            SetLanguage(Language);
            LanguageWest = Convert.ToBoolean(startup.Element("LanguageWest").Value);

            XElement deviceEle = startup.Element("Device");
            // Enum.Parse with ignoreCase true accepts names in any case or numeric strings;
            // WriteConfig stores the names produced by ToString, so the two round-trip.
            DeviceModel deviceModel = (DeviceModel)Enum.Parse(typeof(DeviceModel), deviceEle.Element("Camera").Value, true);
            DroneModel droneModel = (DroneModel)Enum.Parse(typeof(DroneModel), deviceEle.Element("Drone").Value, true);
            List<SupportDevice> lstDevice = SupportDevice.GetSupportDeviceList();
            // If either model is the default, the device falls back to the default pair; otherwise
            // the camera is looked up in the supported list.
            if (deviceModel == DeviceModel.DEFAULT || droneModel == 0)
            {
                TargetDevice = new SupportDevice() { Model = DeviceModel.DEFAULT, SelectedDrone = new SupportDrone() { Model = DroneModel.DEFAULT } };
            }
            else
            {
                if (lstDevice.Exists(o => o.Model == deviceModel))
                {
                    // Single throws if the supported list holds more than one entry with this
                    // model.
                    TargetDevice = lstDevice.Single(x => x.Model == deviceModel);
                }
                else
                {
                    TargetDevice = new SupportDevice() { Model = DeviceModel.DEFAULT, SelectedDrone = new SupportDrone() { Model = DroneModel.DEFAULT } };
                }
                // If the drone is not among this device's drones, SelectedDrone keeps whatever
                // value the device entry already had.
                if (TargetDevice.Drones.Exists(o => o.Model == droneModel))
                {
                    TargetDevice.SelectedDrone = TargetDevice.Drones.Single(x => x.Model == droneModel);
                }
            }

            //flight
            XElement flight = root.Element("Flight");
            FlightGenerateMethod = (FlightGenerateMethod)int.Parse(flight.Element("GenerateMethod").Value);

            //copy
            XElement copy = root.Element("Copy");
            CopyConfig.NotCopyIgnore = Convert.ToBoolean(copy.Element("NotCopyIgnore").Value);
            CopyConfig.ShowCopySpeed = Convert.ToBoolean(copy.Element("ShowCopySpeed").Value);

            XElement writemetadata = copy.Element("WriteMetadata");
            CopyConfig.WriteMetadata = Convert.ToBoolean(writemetadata.Element("Enable").Value);
            CopyConfig.WriteMetadataMethod = (WriteMetadataMethod)Convert.ToInt32(writemetadata.Element("Method").Value);
            XElement brirerel = writemetadata.Element("BRIREREL");
            CopyConfig.WriteFlightDegree = Convert.ToBoolean(brirerel.Element("WriteFlightDegree").Value);
            CopyConfig.WriteGimbalDegree = Convert.ToBoolean(brirerel.Element("WriteGimbalDegree").Value);
            CopyConfig.WriteRtkStd = Convert.ToBoolean(brirerel.Element("WriteRtkStd").Value);
            CopyConfig.WriteSpeed = Convert.ToBoolean(brirerel.Element("WriteSpeed").Value);

            XElement excel = copy.Element("GenerateExcelForCC");
            CopyConfig.GenerateExcel = Convert.ToBoolean(excel.Element("Enable").Value);
            int coordinate = Convert.ToInt32(excel.Element("Coordinate").Value);
            try
            {
                CopyConfig.Coordinate = (EnumHelper.Coordinate)coordinate;
            }
            catch (Exception e)
            {
                CopyConfig.Coordinate = EnumHelper.Coordinate.WGS84;
                Log.Warn("配置文件坐标系设置错误");
                Log.Warn(e.Message);
            }

            XElement rtkEle = copy.Element("CopyRtkLevel");
            // Unlike its neighbours, CopyRtkLevel is read from the element's own text rather than
            // from a child element.
            CopyConfig.CopyRtkLevel = (CopyRtkLevel)Convert.ToInt32(rtkEle.Value);
            XElement ignoreLowEle = copy.Element("IgnoreLowPicture");
            CopyConfig.IgnoreLow = Convert.ToBoolean(ignoreLowEle.Element("Enable").Value);
            CopyConfig.IgnoreLowHeight = Convert.ToDouble(ignoreLowEle.Element("Height").Value);
            CopyConfig.RotatePhoto = Convert.ToBoolean(copy.Element("RotatePhoto").Value);
            XElement maxCount = copy.Element("MaxCount");
            // Replaces CopyConfig's int.MaxValue default with the configured limit.
            CopyConfig.CopyMaxCount = Convert.ToInt32(maxCount.Value);

            // Reset on every successful read from the file; the no-file path returns before this
            // line and leaves it unchanged.
            UserLogin = false;

            Log.Info($"当前设置机型：{TargetDevice.Model} & {TargetDevice.SelectedDrone.Model}");
        }

        /// <summary>
        /// Edits the elements of the loaded document in place, so anything not assigned here, such
        /// as server data, LanguageWest, the BRIREREL flags and MaxCount, keeps its value in the
        /// file; each edited element must already exist.
        /// </summary>
        public static void WriteConfig()
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            XDocument xDoc = XDocument.Load(filePath);
            XElement root = xDoc.Root;
            // XElement.Value rejects null, so InitTime must hold a string before this is called.
            root.Element("InitTime").Value = InitTime;
            //startup
            XElement startup = root.Element("Startup");
            startup.Element("ShowWelcome").Value = ShowWelcome.ToString();
            startup.Element("ShowPolicy").Value = ShowPolicy.ToString();
            XElement deviceEle = startup.Element("Device");
            deviceEle.Element("Camera").Value = TargetDevice.Model.ToString();
            deviceEle.Element("Drone").Value = TargetDevice.SelectedDrone.Model.ToString();
            // Stored as an integer so that ReadConfig's Convert.ToInt32 and enum cast read it
            // back.
            startup.Element("Language").Value = ((int)Language).ToString();

            //copy
            XElement copy = root.Element("Copy");
            XElement writemetadata = copy.Element("WriteMetadata");
            writemetadata.Element("Enable").Value = CopyConfig.WriteMetadata.ToString();
            writemetadata.Element("Method").Value = ((int)CopyConfig.WriteMetadataMethod).ToString();
            copy.Element("CopyRtkLevel").Value = ((int)CopyConfig.CopyRtkLevel).ToString();
            XElement ignoreLowEle = copy.Element("IgnoreLowPicture");
            ignoreLowEle.Element("Enable").Value = CopyConfig.IgnoreLow.ToString();
            ignoreLowEle.Element("Height").Value = CopyConfig.IgnoreLowHeight.ToString();

            XElement excel = copy.Element("GenerateExcelForCC");
            excel.Element("Enable").Value = CopyConfig.GenerateExcel.ToString();
            excel.Element("Coordinate").Value = ((int)CopyConfig.Coordinate).ToString();
            copy.Element("RotatePhoto").Value = CopyConfig.RotatePhoto.ToString();

            xDoc.Save(filePath);
        }

        /// <summary>
        /// Finds the merged dictionary whose Source string equals the language's relative path; for
        /// example a value named X needs "Resource\\Language\\X.xaml". First throws
        /// InvalidOperationException when none matches. Removing the dictionary and adding it again
        /// moves it to the end of MergedDictionaries, and WPF resolves a key from the last merged
        /// dictionary that defines it, so this language's strings take precedence.
        /// </summary>
        public static void SetLanguage(Language lang)
        {
            // The search runs on a copy, so the live collection can then be modified without
            // affecting the enumeration.
            var lstMergged = new List<ResourceDictionary>();
            lstMergged.AddRange(System.Windows.Application.Current.Resources.MergedDictionaries);
            string path = $"Resource\\Language\\{lang.ToString()}.xaml";
            ResourceDictionary langRd = lstMergged.First(x => x.Source.OriginalString.Equals(path));
            System.Windows.Application.Current.Resources.MergedDictionaries.Remove(langRd);
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(langRd);

            // The direction names are copied into Camera's static dictionaries as plain strings,
            // so they do not follow later dictionary changes and must be refreshed here on every
            // switch; FindResource throws if a key is missing.
            Camera.DirectionName[CameraDirection.Front] = (string)System.Windows.Application.Current.FindResource("front");
            Camera.DirectionName[CameraDirection.Back] = (string)System.Windows.Application.Current.FindResource("back");
            Camera.DirectionName[CameraDirection.Left] = (string)System.Windows.Application.Current.FindResource("left");
            Camera.DirectionName[CameraDirection.Right] = (string)System.Windows.Application.Current.FindResource("right");
            Camera.DirectionName[CameraDirection.Down] = (string)System.Windows.Application.Current.FindResource("down");
            Camera.DirectionNameAbbr[CameraDirection.Front] = (string)System.Windows.Application.Current.FindResource("frontAbbr");
            Camera.DirectionNameAbbr[CameraDirection.Back] = (string)System.Windows.Application.Current.FindResource("backAbbr");
            Camera.DirectionNameAbbr[CameraDirection.Left] = (string)System.Windows.Application.Current.FindResource("leftAbbr");
            Camera.DirectionNameAbbr[CameraDirection.Right] = (string)System.Windows.Application.Current.FindResource("rightAbbr");
            Camera.DirectionNameAbbr[CameraDirection.Down] = (string)System.Windows.Application.Current.FindResource("downAbbr");
        }
    }
}
