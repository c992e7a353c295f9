/*
 * Holds one camera's lens calibration (image size, sensor size, focal length, principal point and
 * distortion coefficients) and converts it between several formats. Reset chooses a per-product
 * XML file from the target device's RepairSource and parses it with ParseFile. It then overrides
 * the focal length from a per-device table that DeviceFocallength loads into a static list shared
 * by all instances. ToOpt writes XML, ToBRIRERELString and ReadBRIRERELString exchange a
 * pixel-based "date;values" string, and ToString and Read round-trip every field as
 * comma-separated text. The holder classes' defaults put the principal point at the centre of a
 * 6000 by 4000 image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SollaDex.Device
{
    /// <summary>
    /// 畸变参数
    /// </summary>
    public class DewarpInfo
    {
        /// <summary>
        /// Set true by a ParseFile that reads every field, set false at the end of every Reset that
        /// passes its early returns, and restored from text by Read.
        /// </summary>
        public bool HasRead { get; set; }
        public string CameraSerial { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { set; get; } = "dewarp_data";

        /// <summary>
        /// 图像尺寸
        /// </summary>
        public ImageDimensions ImageDimensions { get; set; } = new ImageDimensions();

        /// <summary>
        /// 相机类型
        /// </summary>
        public string CameraModelType { get; set; } = "Perspective";

        /// <summary>
        /// 相机频段
        /// </summary>
        public string CameraModelBand { get; set; } = "Visible";

        /// <summary>
        /// 传感器尺寸
        /// </summary>
        public double SensorSize { get; set; } = 23.5;

        /// <summary>
        /// 焦距
        /// </summary>
        public double FocalLength { get; set; } = 35;

        /// <summary>
        /// 畸变参数
        /// </summary>
        public Distortion Distortion { get; set; } = new Distortion();

        /// <summary>
        /// 光心
        /// </summary>
        public PrincipalPoint PrincipalPoint { get; set; } = new PrincipalPoint();

        /// <summary>
        /// 长宽比
        /// </summary>
        public int AspectRatio { get; set; } = 1;

        /// <summary>
        /// 纠正系数
        /// </summary>
        public int Skew { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// 单位长度
        /// </summary>
        public double UnitSize => SensorSize / ImageDimensions.Width;

        /// <summary>
        /// Converts the pixel principal point to sensor units with the same scale, SensorSize /
        /// Width, on both axes. With the defaults 23.5, 6000x4000 and (3000, 2000) this gives X =
        /// 23.5·3000/6000 = 11.75 and Y = 15.667·2000/4000 ≈ 7.833.
        /// </summary>
        public PrincipalPoint PrincipalPoint2 { get {
                PrincipalPoint entity = new PrincipalPoint();
                double widthSize = SensorSize;
                double heightSize = widthSize / ImageDimensions.Width * ImageDimensions.Height;
                entity.X = widthSize * PrincipalPoint.X / ImageDimensions.Width;
                entity.Y = heightSize * PrincipalPoint.Y / ImageDimensions.Height;
                return entity;
            } }
        /// <summary>
        /// Reset points this at DeviceFocallength's static list, the same instance rather than a
        /// copy.
        /// </summary>
        public List<FocallengthInfo> focallengthInfos { get; set; } = new List<FocallengthInfo>();
        public DewarpInfo()
        {

        }

        /// <summary>
        /// Uses Config.TargetDevice, so the file chosen depends on the global configuration at
        /// construction time.
        /// </summary>
        public DewarpInfo(CameraDirection direction)
        {
            Reset(Config.TargetDevice, direction);
        }

        /// <summary>
        /// 根据目标产品型号及方向来重新设置DewarpInfo对象
        /// </summary>
        /// <param name="device"></param>
        /// <param name="direction"></param>
        public void Reset(SupportDevice device, CameraDirection direction)
        {
            // A null device or direction None returns early and leaves every field, HasRead
            // included, untouched.
            if (device == null)
            {
                return;
            }
            
            if (direction == CameraDirection.None)
            {
                return;
            }

            string dewarpFileName = "";
            // An unknown RepairSource throws NotImplementedException, which propagates out of
            // Reset and so out of the constructor.
            switch (device.RepairSource)
            {
                case "share100":
                    dewarpFileName = "dewarp_100";
                    break;
                case "share200":
                case "share201":
                    dewarpFileName = "dewarp_200";
                    break;
                case "share202":
                    dewarpFileName = "dewarp_202";
                    break;
                case "a7r4":
                    dewarpFileName = "dewarp_a7r4";
                    break;
                case "S2600":
                    dewarpFileName = "dewarp_S2600";
                    break;
                case "share100M":
                    dewarpFileName = "dewarp_100M";
                    break;
                case "S4500":
                    dewarpFileName = "dewarp_S4500";
                    break;
                case "S6100":
                    dewarpFileName = "dewarp_S6100";
                    break;
                case "a6000":
                    dewarpFileName = "dewarp_a5100";
                    break;
                default:
                    throw new NotImplementedException("未设置默认畸变参数文件");
            }
            // The path is built from the current working directory, so changing the working
            // directory changes which file is read.
            string dewarpFilePath = Path.Combine(Directory.GetCurrentDirectory(), "other\\" + dewarpFileName + ".xml");
            // ParseFile catches its own errors. After a failure, fields assigned before the
            // failing element keep their new values and the rest keep their old ones.
            ParseFile(dewarpFilePath);

            // Loads the device table only on first use. GetDeviceFocallengths appends to the
            // static list, so calling it while the list is populated would add duplicate rows.
            if (DeviceFocallength.focallengthInfos == null || DeviceFocallength.focallengthInfos.Count == 0)
            {
                focallengthInfos = DeviceFocallength.GetDeviceFocallengths();
            }
            else
            {
                focallengthInfos = DeviceFocallength.focallengthInfos;
            }
            // Rows are matched by device Name, and Single throws if the table holds more than one
            // row for that name. Down cameras take xFocallength and every other direction takes
            // focallength, replacing the value read from the dewarp file.
            if (focallengthInfos.Exists(o => o.device.Name == device.Name))
            {
                FocallengthInfo target = focallengthInfos.Single(o => o.device.Name == device.Name);
                if (direction == CameraDirection.Down)
                {
                    FocalLength = target.xFocallength;
                }
                else
                {
                    FocalLength = target.focallength;
                }
            }
            // HasRead ends false here even when ParseFile above succeeded.
            HasRead = false;
        }

        /// <summary>
        /// ModifyDate comes from the file's last-write time, not from the XML. Every element is
        /// required: a missing one raises NullReferenceException and a malformed number raises
        /// FormatException, both caught below, so HasRead keeps its prior value. Numbers are parsed
        /// with the current culture.
        /// </summary>
        public void ParseFile(string path)
        {
            try
            {
                FileInfo fi = new FileInfo(path);
                ModifyDate = fi.LastWriteTime;

                var root = XDocument.Load(path).Root;

                Id = int.Parse(root.Element("Id").Value);
                Name = root.Element("Name").Value;
                ImageDimensions.Width = double.Parse(root.Element("ImageDimensions").Element("Width").Value);
                ImageDimensions.Height = double.Parse(root.Element("ImageDimensions").Element("Height").Value);
                CameraModelType = root.Element("CameraModelType").Value;
                CameraModelBand = root.Element("CameraModelBand").Value;
                SensorSize = double.Parse(root.Element("SensorSize").Value);
                FocalLength = double.Parse(root.Element("FocalLength").Value);
                Distortion.K1 = double.Parse(root.Element("Distortion").Element("K1").Value);
                Distortion.K2 = double.Parse(root.Element("Distortion").Element("K2").Value);
                Distortion.K3 = double.Parse(root.Element("Distortion").Element("K3").Value);
                Distortion.P1 = double.Parse(root.Element("Distortion").Element("P1").Value);
                Distortion.P2 = double.Parse(root.Element("Distortion").Element("P2").Value);
                Distortion.Direct = bool.Parse(root.Element("Distortion").Element("Direct").Value);
                PrincipalPoint.X = double.Parse(root.Element("PrincipalPoint").Element("X").Value);
                PrincipalPoint.Y = double.Parse(root.Element("PrincipalPoint").Element("Y").Value);
                AspectRatio = int.Parse(root.Element("AspectRatio").Value);
                Skew = int.Parse(root.Element("Skew").Value);

                HasRead = true;
            }
            catch (Exception ex)
            {
                Log.Warn("解析畸变参数文件（" + path + "）异常：" + ex.Message);
            }
        }

        /// <summary>
        /// CameraModelType and CameraModelBand are written as fixed literals, not from the
        /// properties, and Description, Directory and Exif are empty. ModifyDate and HasRead are
        /// not written. The remaining elements use the names ParseFile reads.
        /// </summary>
        public XDocument ToOpt()
        {
            var xml = new XDocument();
            xml.Add(new XElement("OpticalProperties",
                new XAttribute("version", "1.0"),
                new XElement("Id", Id),
                new XElement("Name", Name),
                new XElement("Description"),
                new XElement("Directory"),
                new XElement("ImageDimensions",
                    new XElement("Width", ImageDimensions.Width),
                    new XElement("Height", ImageDimensions.Height)
                    ),
                new XElement("CameraModelType", "Perspective"),
                new XElement("CameraModelBand", "Visible"),
                new XElement("SensorSize", SensorSize),
                new XElement("FocalLength", FocalLength),
                new XElement("Distortion",
                    new XElement("K1", Distortion.K1),
                    new XElement("K2", Distortion.K2),
                    new XElement("K3", Distortion.K3),
                    new XElement("P1", Distortion.P1),
                    new XElement("P2", Distortion.P2),
                    new XElement("Direct", Distortion.Direct)
                    ),
                new XElement("PrincipalPoint",
                    new XElement("X", PrincipalPoint.X),
                    new XElement("Y", PrincipalPoint.Y)
                    ),
                new XElement("AspectRatio", AspectRatio),
                new XElement("Skew", Skew),
                new XElement("Exif")
                ));
            return xml;
        }


        public string ToBRIRERELString()
        {
            // Focal length in pixels is FocalLength / UnitSize, where UnitSize = SensorSize /
            // Width; with 35, 23.5 and 6000 that is 35·6000/23.5 ≈ 8936.17, written twice. The
            // principal point is written as an offset from the image centre, so the default (3000,
            // 2000) on 6000x4000 gives 0,0. Distortion follows in the order K1, K2, P1, P2, K3
            // with ten decimals.
            double pixcelD = this.FocalLength / UnitSize;
            return string.Format("{0};{1},{2},{3},{4},{5:F10},{6:F10},{7:F10},{8:F10},{9:F10}",
                    this.ModifyDate.ToString("yyyy-MM-dd"), pixcelD, pixcelD, this.PrincipalPoint.X - this.ImageDimensions.Width / 2, this.PrincipalPoint.Y - this.ImageDimensions.Height / 2,
                    this.Distortion.K1, this.Distortion.K2, this.Distortion.P1, this.Distortion.P2, this.Distortion.K3);
        }
        /// <summary>
        /// Expects "date;f,f,cx,cy,K1,K2,P1,P2,K3", the layout ToBRIRERELString produces; the second
        /// focal value b[1] is ignored.
        /// </summary>
        public void ReadBRIRERELString(string s)
        {
            // ImageDimensions and SensorSize must already hold the camera's values, because pixels
            // are converted back with them: 8936.17 × 23.5/6000 gives about 35, and an offset of
            // 12.5 on width 6000 gives X = 3012.5. A string without ';' throws at a[1].
            string[] a = s.Split(';');
            try
            {
                this.ModifyDate = DateTime.Parse(a[0]);
            }
            catch (Exception)
            {
                // An unparsable date falls back to a fixed default instead of failing the read.
                this.ModifyDate = new DateTime(2000, 1, 1);
            }
            string[] b = a[1].Split(',');
            this.FocalLength = double.Parse(b[0]) * UnitSize;
            this.PrincipalPoint.X = this.ImageDimensions.Width / 2 + double.Parse(b[2]);
            this.PrincipalPoint.Y = this.ImageDimensions.Height / 2 + double.Parse(b[3]);
            this.Distortion.K1 = double.Parse(b[4]);
            this.Distortion.K2 = double.Parse(b[5]);
            this.Distortion.P1 = double.Parse(b[6]);
            this.Distortion.P2 = double.Parse(b[7]);
            this.Distortion.K3 = double.Parse(b[8]);
        }

        public override string ToString()
        {
            // Writes twenty comma-separated fields in the order Read expects. ModifyDate keeps
            // full tick precision, and numbers are formatted with the current culture.
            return $"{HasRead},{Id},{Name},{ImageDimensions.Width},{ImageDimensions.Height},{CameraModelType},{CameraModelBand}," +
                $"{SensorSize},{FocalLength},{Distortion.K1},{Distortion.K2},{Distortion.K3},{Distortion.P1},{Distortion.P2},{Distortion.Direct}," +
                $"{PrincipalPoint.X},{PrincipalPoint.Y},{AspectRatio},{Skew},{ModifyDate:yyyy-MM-dd HH:mm:ss.fffffff}";
        }

        public void Read(string s)
        {
            // Fields are taken by position, so Name must contain no comma and the text must come
            // from ToString under the same culture. Fewer than nineteen fields throw
            // IndexOutOfRangeException; a missing or unparsable date alone falls back to a fixed
            // default.
            string[] t = s.Split(',');
            HasRead = Convert.ToBoolean(t[0]);
            Id = Convert.ToInt32(t[1]);
            Name = t[2];
            ImageDimensions.Width = Convert.ToDouble(t[3]);
            ImageDimensions.Height = Convert.ToDouble(t[4]);
            CameraModelType = t[5];
            CameraModelBand = t[6];
            SensorSize = Convert.ToDouble(t[7]);
            FocalLength = Convert.ToDouble(t[8]);
            Distortion.K1 = Convert.ToDouble(t[9]);
            Distortion.K2 = Convert.ToDouble(t[10]);
            Distortion.K3 = Convert.ToDouble(t[11]);
            Distortion.P1 = Convert.ToDouble(t[12]);
            Distortion.P2 = Convert.ToDouble(t[13]);
            Distortion.Direct = Convert.ToBoolean(t[14]);
            PrincipalPoint.X = Convert.ToDouble(t[15]);
            PrincipalPoint.Y = Convert.ToDouble(t[16]);
            AspectRatio = Convert.ToInt32(t[17]);
            Skew = Convert.ToInt32(t[18]);
            try
            {
                ModifyDate = Convert.ToDateTime(t[19]);
            }
            catch (Exception)
            {
                ModifyDate = new DateTime(2000, 1, 1);
            }
        }
    }

    /// <summary>
    /// 图像尺寸
    /// </summary>
    public class ImageDimensions
    {
        /// <summary>
        /// 宽
        /// </summary>
        public double Width { get; set; } = 6000;

        /// <summary>
        /// 高
        /// </summary>
        public double Height { get; set; } = 4000;

        public override string ToString()
        {
            return $"(Width:{Width}, Height:{Height})";
        }
    }

    /// <summary>
    /// 光心位置
    /// </summary>
    public class PrincipalPoint
    {
        /// <summary>
        /// X轴位置
        /// </summary>
        public double X { get; set; } = 3000;

        /// <summary>
        /// Y轴位置
        /// </summary>
        public double Y { get; set; } = 2000;

        public override string ToString()
        {
            return $"(X={X}, Y={Y})";
        }
    }

    /// <summary>
    /// 畸变
    /// </summary>
    public class Distortion
    {
        /// <summary>
        /// K1
        /// </summary>
        public double K1 { get; set; }

        /// <summary>
        /// K2
        /// </summary>
        public double K2 { get; set; }

        /// <summary>
        /// K3
        /// </summary>
        public double K3 { get; set; }

        /// <summary>
        /// P1
        /// </summary>
        public double P1 { get; set; }

        /// <summary>
        /// P2
        /// </summary>
        public double P2 { get; set; }

        public bool Direct { get; set; } = true;

        public override string ToString()
        {
            return $"(K1={K1}, K2={K2}, K3={K3}, P1={P1}, P2={P2}, Direct={Direct})";
        }
    }
    /// <summary>
    /// Owns the per-device focal length table in a static list that every DewarpInfo shares.
    /// </summary>
    public class DeviceFocallength
    {
        /// <summary>
        /// Resolved once from the working directory when the type is initialized.
        /// </summary>
        public static readonly string xmlPath = Path.Combine(Directory.GetCurrentDirectory(), "other\\FocalLength_device.xml");
        public static List<FocallengthInfo> focallengthInfos = new List<FocallengthInfo>();
        public static List<FocallengthInfo> GetDeviceFocallengths()
        {
            XDocument xml = XDocument.Load(xmlPath);
            XElement root = xml.Root;
            var Nodes = root.Elements("Device");
            foreach (var node in Nodes)
            {
                // Normalizes the model attribute to an enum name by uppercasing, removing spaces
                // and turning '-' and '.' into '_', so "ab-1.2 x" becomes "AB_1_2X". A name with
                // no matching DeviceModel makes Enum.Parse throw, ending the load with the earlier
                // rows already added.
                string modelString = node.Attribute("model").Value.ToUpper().Replace(" ", "").Replace("-", "_").Replace(".", "_");
                DeviceModel model = (DeviceModel)Enum.Parse(typeof(DeviceModel), modelString);
                SupportDevice device = SupportDevice.GetSupportDeviceList().Where(o => o.Model == model).FirstOrDefault();

                // Models missing from the supported device list are skipped; every other row must
                // contain both FocalLength and XFocalLength elements.
                if (device != null)
                {
                    double focallength = double.Parse(node.Element("FocalLength").Value);
                    double xfocallength = double.Parse(node.Element("XFocalLength").Value);
                    FocallengthInfo info = new FocallengthInfo
                    {
                        focallength = focallength,
                        xFocallength = xfocallength,
                        device = device,
                    };
                    focallengthInfos.Add(info);
                }
            }
            return focallengthInfos;
        }
    }

    /// <summary>
    /// One table row: Reset uses focallength for non-Down cameras and xFocallength for the Down
    /// camera.
    /// </summary>
    public class FocallengthInfo
    {
        public double focallength { get; set; }
        public double xFocallength { get; set; }
        public SupportDevice device { get; set; }
    }
}
