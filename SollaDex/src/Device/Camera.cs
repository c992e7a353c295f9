/*
 * Represents one directional camera as a removable drive whose volume label contains the
 * direction's Chinese name, and reuses BaseDisk's connect and eject logic. On each connection
 * change its handler either rebuilds the Images list from the DCIM folder (connect) or resets the
 * distortion parameters (disconnect). Model builds an identifier from the parent's model, the
 * serial's last three characters and the direction abbreviation. Repair copies a resource folder
 * tree onto the drive and marks each copied directory hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SollaDex.Device.SubDevice;

namespace SollaDex.Device
{
    public class Camera : BaseDisk, ICamera
    {
        /// <summary>
        /// 所有的方向目录名称（DCIM下）
        /// </summary>
        public static readonly List<CameraDirection> Directions = new List<CameraDirection>()
        {
            CameraDirection.Front,
            CameraDirection.Back,
            CameraDirection.Left,
            CameraDirection.Right,
            CameraDirection.Down,
        };

        /// <summary>
        /// 所有的方向名称
        /// </summary>
        public static Dictionary<CameraDirection, string> DirectionName = new Dictionary<CameraDirection, string>()
        {
            {CameraDirection.Front,"前视"},
            {CameraDirection.Back,"后视"},
            {CameraDirection.Left,"左视"},
            {CameraDirection.Right,"右视"},
            {CameraDirection.Down,"下视"},
        };

        /// <summary>
        /// 所有的方向名称缩写
        /// </summary>
        public static Dictionary<CameraDirection, string> DirectionNameAbbr = new Dictionary<CameraDirection, string>()
        {
            {CameraDirection.Front,"q"},
            {CameraDirection.Back,"h"},
            {CameraDirection.Left,"z"},
            {CameraDirection.Right,"y"},
            {CameraDirection.Down,"x"},
        };

        /// <summary>
        /// Read-only mapping with the same abbreviations; Repair uses it to choose the resource
        /// subfolder.
        /// </summary>
        public static readonly Dictionary<CameraDirection, string> DirectionNameAbbr2 = new Dictionary<CameraDirection, string>()
        {
            {CameraDirection.Front,"q"},
            {CameraDirection.Back,"h"},
            {CameraDirection.Left,"z"},
            {CameraDirection.Right,"y"},
            {CameraDirection.Down,"x"},
        };

        /// <summary>
        /// 相机方向（前左右下后）
        /// </summary>
        public CameraDirection Direction { get; set; }

        /// <summary>
        /// 型号缩写（SHARE100F）
        /// </summary>
        public string Model
        {
            get
            {
                // Example: model PSDK102S单卡口, a serial ending in 123 and direction Front give
                // PSDK102S1123Q. Before the basic info is read, or with a serial shorter than
                // three characters, the number stays 000.
                string model = "";

                if (Parent.Offset.Model == DeviceModel.PSDK102S单卡口)
                {
                    model = "PSDK102S1";
                }
                else if (Parent.Offset.Model == DeviceModel.PSDK102S双卡口)
                {
                    model = "PSDK102S2";
                }
                else
                {
                    model = Parent.Offset.Model.ToString();
                }

                string number = "000";
                //相机编码
                if (Parent.BasicInfo.HasRead && Parent.BasicInfo.SerialNumber.Length >= 3)
                {
                    number = Parent.BasicInfo.SerialNumber;
                    number = number.Substring(number.Length - 3, 3);
                }

                return model + number + DirectionNameAbbr[Direction].ToUpper();
            }
        }

        /// <summary>
        /// 畸变参数
        /// </summary>
        public DewarpInfo DewarpInfo { get; set; }

        /// <summary>
        /// 镜头状态信息
        /// </summary>
        public CameraStatus Status { get; set; }

        /// <summary>
        /// 相机图片（仅RAW和JPG两种格式，不含缩略图）
        /// </summary>
        public List<FileInfo> Images { get; set; } = new List<FileInfo>();

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="device"></param>
        /// <param name="direction"></param>
        public Camera(IDevice device, CameraDirection direction) : base(device)
        {
            // Subscribed after BaseDisk's logging handler, so it runs second on each state change.
            this.StateChangedEvent += Camera_StateChanged;

            this.Direction = direction;
            this.DewarpInfo = new DewarpInfo(direction);
            Status = new CameraStatus();

            // Label is the direction's Chinese name, which TryConnect looks for as a substring of
            // each volume label.
            Label = DirectionName[direction];
        }

        /// <summary>
        /// 相机状态变化处理事件
        /// </summary>
        /// <param name="connect"></param>
        private void Camera_StateChanged(bool connect)
        {
            // Cleared on every change so entries from an earlier connection never remain.
            Images.Clear();

            //相机上线
            if (connect)
            {
                string dcim = System.IO.Path.Combine(this.Path, "DCIM");
                // A drive without DCIM gets a new empty folder, and the list stays empty because
                // there is nothing to scan.
                if (!Directory.Exists(dcim))
                {
                    Directory.CreateDirectory(dcim);
                    return;
                }
                DirectoryInfo dir = new DirectoryInfo(dcim);

                List<DirectoryInfo> all = dir.GetDirectories().OrderBy(x=>x.Name).ToList();
                foreach (var item in all)
                {
                    // Keeps only files whose full path ends in uppercase JPG or RAF (the check is
                    // case-sensitive). Files are sorted by name within each top-level folder, and
                    // the folders are taken in name order. Files placed directly in DCIM are not
                    // scanned.
                    var images = item.GetFiles("*.*", SearchOption.AllDirectories).Where(file => file.FullName.EndsWith("JPG") || file.FullName.EndsWith("RAF")).OrderBy(s => s.Name);
                    Images.AddRange(images);
                }
            }
            //相机掉线
            else
            {
                // Resets from the parent's flight manager offset, whereas the constructor uses
                // Config.TargetDevice.
                this.DewarpInfo.Reset(this.Parent.FlightManager.Offset, this.Direction);
            }
        }

        /// <summary>
        /// 修复相机
        /// </summary>
        public void Repair()
        {
            // The resource folder is the Down abbreviation's subfolder under the target device's
            // RepairSource. Only its subdirectories are copied, each to the drive root, so files
            // lying directly in that folder are not copied.
            string source = Directory.GetCurrentDirectory() + "\\RepairResource\\" + Config.TargetDevice.RepairSource + "\\" + DirectionNameAbbr2[CameraDirection.Down];

            if (!Directory.Exists(source))
            {
                Log.Error("找不到相机修复资源：" + source);
                return;
            }

            string path = DriveInfo.Name;
            DirectoryInfo di = new DirectoryInfo(source);
            foreach (DirectoryInfo dirInfo in di.GetDirectories())
            {
                this.CopyRepairSource(dirInfo, System.IO.Path.Combine(path, dirInfo.Name));
            }
        }

        /// <summary>
        /// copy文件夹（资源）
        /// </summary>
        /// <param name="dirSrcInfo"></param>
        /// <param name="dirDest"></param>
        private void CopyRepairSource(DirectoryInfo dirSrcInfo, string dirDest)
        {
            // Recursively mirrors a source tree, overwriting existing files, creating missing
            // destination directories and adding Hidden to each of them.
            if (!Directory.Exists(dirDest))
            {
                Directory.CreateDirectory(dirDest);
            }
            DirectoryInfo dirDestInfo = new DirectoryInfo(dirDest);

            File.SetAttributes(dirDest, dirDestInfo.Attributes | FileAttributes.Hidden);
            foreach (var item in dirSrcInfo.GetFiles())
            {
                item.CopyTo(System.IO.Path.Combine(dirDest, item.Name), true);
            }

            foreach (var item in dirSrcInfo.GetDirectories("*", SearchOption.TopDirectoryOnly))
            {
                this.CopyRepairSource(item, System.IO.Path.Combine(dirDest, item.Name));
            }
        }

        /// <summary>
        /// 递归设置目录属性隐藏值
        /// </summary>
        /// <param name="dirInfo"></param>
        private void SetRepairDirAttr(DirectoryInfo dirInfo)
        {
            // Adds Hidden to a directory and, recursively, to all its subdirectories; files keep
            // their attributes.
            File.SetAttributes(dirInfo.FullName, dirInfo.Attributes | FileAttributes.Hidden);

            foreach (var item in dirInfo.GetDirectories())
            {
                this.SetRepairDirAttr(item);
            }
        }
    }
}
