/*
 * Builds the catalog of supported cameras and camera series from other\support_device.xml, reading
 * only the section named by Config.VersionLine. GetSupportDeviceList turns each Device element
 * into a SupportDevice with its orientation, front-to-down camera offset and the drones it mounts
 * on. Devices are filtered by language and series in the "Common" line. Both loaders clear and
 * refill static lists, and CameraModels reads whatever the last GetSupportDeviceList call left
 * there, so it is empty until that call has run. Parsing has no error handling: a missing element
 * or attribute or an unknown model name throws to the caller, after earlier devices have already
 * been added.
 */
using SollaDex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SollaDex.Device
{

    /// <summary>
    /// A 3-D offset. The loader fills X, Y and Z from XML and derives HAngle (in degrees) and
    /// HDistance (horizontal length) from X and Y.
    /// </summary>
    public class Position3D
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double HAngle { get; set; }

        public double HDistance { get; set; }


    }

    /// <summary>
    /// One supported camera model. The defaults below apply until GetSupportDeviceList overwrites
    /// them from the device's XML element.
    /// </summary>
    [Serializable]
    public class SupportDevice
    {
        /// <summary>
        /// 型号
        /// </summary>
        public DeviceModel Model { get; set; } = DeviceModel.DEFAULT;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get { return Model.ToName(); } }

        public string NoteName { get { return Model.ToNoteName(); } }
        /// <summary>
        /// 允许自选像控点
        /// </summary>
        public Boolean AllowCustomPOS { get; set; }

        /// <summary>
        /// 名称类型
        /// </summary>
        public DeviceType Type { get; set; } = DeviceType.Normal;

        /// <summary>
        /// 所属下视方向
        /// </summary>
        public Boolean AppFolderInDirection { get; set; }

        /// <summary>
        /// 相机系列
        /// </summary>
        public SeriesModel Series { get; set; } = new SeriesModel();

        /// <summary>
        /// 方向
        /// </summary>
        public SerializableDictionary<CameraDirection, ushort> Orientation { get; set; } = new SerializableDictionary<CameraDirection, ushort> {
            { CameraDirection.Front, 1},
            { CameraDirection.Back, 1},
            { CameraDirection.Left, 1},
            { CameraDirection.Right, 1},
            { CameraDirection.Down, 1}
        };

        public string Version { get; set; }

        /// <summary>
        /// Replaced by the RepairSource element's text when loaded from XML.
        /// </summary>
        public string RepairSource { get; set; } = "S4500";

        /// <summary>
        /// Loaded from the pitch attribute of FrontCameraToDown, not from a pitch element of its
        /// own.
        /// </summary>
        public double AroundPitch { get; set; } = 45;

        public Position3D FrontToDown { get; set; } = new Position3D();

        /// <summary>
        /// Filled from the device's Drone elements in file order.
        /// </summary>
        public List<SupportDrone> Drones { get; set; } = new List<SupportDrone>();

        /// <summary>
        /// GetSupportDeviceList does not set this, so it stays a default SupportDrone unless the
        /// caller assigns one.
        /// </summary>
        public SupportDrone SelectedDrone { get; set; } = new SupportDrone();

        public static readonly string xmlPath = @"other\support_device.xml";

        /// <summary>
        /// Distinct display names from the last loaded device list. The same name listed for
        /// several devices appears once.
        /// </summary>
        public static List<string> CameraModels
        {
            get
            {
                return _allDevices.Select(s => s.Name).Distinct().ToList();
            }
        }

        /// <summary>
        /// Shared by all callers and rebuilt in place by GetSupportDeviceList, so list references
        /// handed out earlier change with each reload.
        /// </summary>
        private static List<SupportDevice> _allDevices = new List<SupportDevice>();

        private static List<SeriesModel> _allSeries = new List<SeriesModel>();

        /// <summary>
        /// A fixed membership test against a hard-coded set of models. Any model not named here
        /// returns false.
        /// </summary>
        public static bool IsNewerModel(DeviceModel model)
        {
            return model == DeviceModel.SHARE203SPRO || model == DeviceModel.SHARE304SPRO || model == DeviceModel.SHARELYF2PRO || model == DeviceModel.SHARELYF3PRO || model == DeviceModel.SHARE4500X
                || model == DeviceModel.SHARE4500SDK || model == DeviceModel.SHARE6100X || model == DeviceModel.SHARE6100SDK || model == DeviceModel.SHARE2600SDK || model == DeviceModel.QX_20PRO || model == DeviceModel.QX_30PRO
                || model == DeviceModel.SHARE202SPROV2_1 || model == DeviceModel.SHARE303SPROV2 || model == DeviceModel.SHARE102SPROV2_1 || model == DeviceModel.SHARE2600SDK || model == DeviceModel.QX_6100PRO;
        }

        /// <summary>
        /// Clears the shared series list first, so for any version line other than "Common" the
        /// result is an empty list.
        /// </summary>
        public static List<SeriesModel> GetAllSupportCameraSeries()
        {
            _allSeries.Clear();
            XDocument root = XDocument.Load(xmlPath);
            var ver = Config.VersionLine;
            if (ver == "Common")
            {
                foreach (XElement device in root.Root.Element(ver).Element("SeriesCollection").Elements("Series"))
                {
                    // The element text is the numeric CameraSeries value. OrderInZh or OrderInEn
                    // is picked according to the current language.
                    int series = int.Parse(device.Value);
                    int orderInZh = int.Parse(device.Attribute("OrderInZh").Value);
                    int orderInEn = int.Parse(device.Attribute("OrderInEn").Value);
                    SeriesModel model = new SeriesModel()
                    {
                        CameraSeries = (CameraSeries)series,
                        Order = Config.Language == Language.Chinese ? orderInZh : orderInEn
                    };

                    _allSeries.Add(model);
                }
            }


            // An order of 0 or below hides a series. For example, orders 2, 0 and 1 return the
            // series ordered 1 and then 2.
            return _allSeries.Where(s => s.Order > 0).OrderBy(s => s.Order).ToList();
        }

        /// <summary>
        /// 获取相机列表
        /// </summary>
        public static List<SupportDevice> GetSupportDeviceList()
        {
            // The list is cleared before parsing, so a throw part-way leaves only the devices
            // parsed before it.
            _allDevices.Clear();
            XDocument root = XDocument.Load(xmlPath);



            var ver = Config.VersionLine;
            foreach (XElement device in root.Root.Element(ver).Element("Devices").Elements("Device"))
            {

                SupportDevice supportDevice = new SupportDevice();
                if (ver == "Common")
                {

                    XElement useInLang = device.Elements().FirstOrDefault(s => s.Name == "UseInLang");
                    if (useInLang != null)
                    {
                        // A substring test on the language's integer value. For example, a
                        // UseInLang of "0,1" keeps the device when the value is 1. A device
                        // without UseInLang is kept for every language.
                        if (!(useInLang.Value ?? "").Contains(((int)Config.Language).ToString()))
                        {
                            continue;
                        }
                    }

                    XElement series = device.Elements().FirstOrDefault(s => s.Name == "Series");
                    if (series != null)
                    {
                        string seriesValue = series.Value;

                        // A series of "0" drops the device from the Common list. A device with no
                        // Series element keeps the default SeriesModel.
                        if (seriesValue == "0") { continue; }

                        SeriesModel seriesModel = new SeriesModel()
                        {
                            CameraSeries = (CameraSeries)int.Parse(seriesValue)
                        };
                        supportDevice.Series = seriesModel;
                    }
                }
                var element = device.Elements().FirstOrDefault(s => s.Name == "AppFolderInDirection");
                if (element != null) supportDevice.AppFolderInDirection = element.Value == "1" ? true : false;

                // The model attribute is uppercased, and spaces are removed, hyphens and dots
                // become underscores, before Enum.Parse. A name with no matching member throws.
                supportDevice.Model = (DeviceModel)Enum.Parse(typeof(DeviceModel), device.Attribute("model").Value.ToUpper().Replace(" ", "").Replace("-", "_").Replace(".", "_"));

                // In English these display names are left out of the list, matched against the
                // exact ToName text.
                if (Config.Language == Language.English && (((supportDevice.Model.ToName()).Equals("PSDK 101S")) || ((supportDevice.Model.ToName()).Equals("PSDK 102S Single Port"))
                    || ((supportDevice.Model.ToName()).Equals("PSDK 102S - O2")) || ((supportDevice.Model.ToName()).Equals("PSDK 102S Double Port"))
                    || ((supportDevice.Model.ToName()).Equals("SHARE 101S")) || ((supportDevice.Model.ToName()).Equals("SHARE 200S"))
                    || ((supportDevice.Model.ToName()).Equals("SHARE 201S")) || ((supportDevice.Model.ToName()).Equals("SHARE 202S"))))
                    continue;


                supportDevice.Type = (DeviceType)int.Parse(device.Attribute("type").Value);

                supportDevice.AllowCustomPOS = bool.Parse(device.Attribute("allowCustomPOS").Value);
                supportDevice.RepairSource = device.Element("RepairSource").Value;
                XElement orientation = device.Element("Orientation");
                supportDevice.Orientation = new SerializableDictionary<CameraDirection, ushort>()
                {
                    {CameraDirection.Front, Convert.ToUInt16(orientation.Attribute("front").Value) },
                    {CameraDirection.Back, Convert.ToUInt16(orientation.Attribute("back").Value) },
                    {CameraDirection.Left, Convert.ToUInt16(orientation.Attribute("left").Value) },
                    {CameraDirection.Right, Convert.ToUInt16(orientation.Attribute("right").Value) },
                    {CameraDirection.Down, Convert.ToUInt16(orientation.Attribute("down").Value) }
                };

                XElement camToDown = device.Element("FrontCameraToDown");
                supportDevice.FrontToDown.X = double.Parse(camToDown.Attribute("x").Value);
                supportDevice.FrontToDown.Y = double.Parse(camToDown.Attribute("y").Value);
                supportDevice.FrontToDown.Z = double.Parse(camToDown.Attribute("z").Value);
                supportDevice.AroundPitch = double.Parse(camToDown.Attribute("pitch").Value);
                // atan2(X, -Y) in degrees. For example, X = 1 and Y = -1 gives atan2(1, 1) = 45°,
                // and HDistance = √2 ≈ 1.414.
                supportDevice.FrontToDown.HAngle = Math.Atan2(supportDevice.FrontToDown.X, -supportDevice.FrontToDown.Y) / Math.PI * 180;
                supportDevice.FrontToDown.HDistance = Math.Sqrt(Math.Pow(supportDevice.FrontToDown.X, 2) + Math.Pow(supportDevice.FrontToDown.Y, 2));

                foreach (XElement drone in device.Element("Drones").Elements("Drone"))
                {
                    SupportDrone supportDrone = new SupportDrone();
                    // Unlike the device model, dots are not replaced here, and only spaces and
                    // hyphens are normalised.
                    supportDrone.Model = (DroneModel)Enum.Parse(typeof(DroneModel), drone.Attribute("model").Value.ToUpper().Replace(" ", "").Replace("-", "_"));

                    XElement camToPos = drone.Element("DownCameraToPOS");
                    supportDrone.CameraToPOS.X = double.Parse(camToPos.Attribute("x").Value);
                    supportDrone.CameraToPOS.Y = double.Parse(camToPos.Attribute("y").Value);
                    supportDrone.CameraToPOS.Z = double.Parse(camToPos.Attribute("z").Value);

                    XElement downcamera = drone.Element("DownCamera");
                    // DownCamera is optional. Without it, DownCameraPitch stays 0.
                    if (downcamera != null)
                    {
                        supportDrone.DownCameraPitch = double.Parse(downcamera.Attribute("pitch").Value);
                    }
                    // This offset uses atan2(Y, X), a different angle convention from FrontToDown
                    // above. For example, X = 1 and Y = 1 gives 45°.
                    supportDrone.CameraToPOS.HAngle = Math.Atan2(supportDrone.CameraToPOS.Y, supportDrone.CameraToPOS.X) / Math.PI * 180;
                    supportDrone.CameraToPOS.HDistance = Math.Sqrt(Math.Pow(supportDrone.CameraToPOS.X, 2) + Math.Pow(supportDrone.CameraToPOS.Y, 2));
                    supportDevice.Drones.Add(supportDrone);
                }

                _allDevices.Add(supportDevice);
            }

            return _allDevices;
        }

        public override string ToString()
        {
            return Name;
        }

    }

    /// <summary>
    /// A camera series entry. Order comes from the language-specific attribute, and values of 0 or
    /// below are filtered out by GetAllSupportCameraSeries.
    /// </summary>
    public class SeriesModel
    {
        public CameraSeries CameraSeries { get; set; }
        public string NoteName
        {
            get
            {
                return CameraSeries.ToNodeName();
            }
        }
        public int Order { get; set; }

    }

    /// <summary>
    /// A drone a camera can be mounted on, with the down camera's offset to the POS unit.
    /// </summary>
    public class SupportDrone
    {
        /// <summary>
        /// 型号
        /// </summary>
        public DroneModel Model { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get { return Model.ToName(); } }

        /// <summary>
        /// Stays 0 unless the drone's XML has a DownCamera element with a pitch attribute.
        /// </summary>
        public double DownCameraPitch { get; set; }

        /// <summary>
        /// 相机中心到POS位置
        /// </summary>
        public Position3D CameraToPOS { get; set; } = new Position3D();

        public override string ToString()
        {
            return Name;
        }
    }
}
