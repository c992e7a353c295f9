/*
 * Chooses and builds the program's active device from the configured device type, and defines a
 * device variant with five real cameras and a virtual positioning source. DeviceManager.Init must
 * run before Device is read, because the field stays null until then, and it raises DeviceInit
 * only after a device has been assigned. The NoGPSDevice constructor wires up the cameras, the
 * virtual GPS and a virtual flight manager, and fills basic info from configuration. It then loads
 * lens distortion files and per-camera shutter status from disk. TryConnect later polls every
 * sub-device under a lock and folds their states into one device state.
 */
using SollaDex.Device;
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SollaDex.Device
{
    public static class DeviceManager
    {
        /// <summary>
        /// Null until Init succeeds, and exposed read-only through Device so that only Init can
        /// replace it.
        /// </summary>
        private static IDevice device;

        public static IDevice Device => device;

        public static VirtualDevice VirtualDevice { get; set; }

        public static event Action DeviceInit;

        static DeviceManager()
        {
            // Created once, when the class is first touched, whichever device Init later chooses.
            VirtualDevice = new VirtualDevice();
        }

        public static void Init()
        {
            // Each supported type maps to one concrete device; any other type throws, so the
            // previous device stays in place and DeviceInit is not raised.
            switch (Config.TargetDevice.Type)
            {
                case DeviceType.Normal:
                    device = new NormalDevice(); break;
                case DeviceType.NoGPS:
                    device = new NoGPSDevice();
                    break;
                case DeviceType.SingleCamera:
                    device = new SingleCameraDevice();
                    break;
                default:
                    throw new NotImplementedException("不支持的设备型号");
            }
            // Raised only after device is assigned, so handlers can read Device; the
            // null-conditional call skips it when nobody has subscribed.
            DeviceInit?.Invoke();
        }
    }

    public class NoGPSDevice : NormalDevice
    {
        /// <summary>
        /// The base constructor runs before these assignments, so anything it set for these members
        /// is overwritten here.
        /// </summary>
        public NoGPSDevice() : base()
        {
            //初始化子设备
            FrontCamera = new Camera(this, CameraDirection.Front);
            BackCamera = new Camera(this, CameraDirection.Back);
            LeftCamera = new Camera(this, CameraDirection.Left);
            RightCamera = new Camera(this, CameraDirection.Right);
            DownCamera = new Camera(this, CameraDirection.Down);
            // Positions come from a virtual source. Its Path is also where GetDeviceDetail looks
            // for the cameraInfo folder, so GPS must be set before that call.
            GPS = new VirtualGPS(this);

            Cameras = new Dictionary<CameraDirection, ICamera>()
            {
                { CameraDirection.Front,FrontCamera},
                { CameraDirection.Back,BackCamera},
                { CameraDirection.Left, LeftCamera},
                { CameraDirection.Right,RightCamera},
                { CameraDirection.Down,DownCamera}
            };

            // TryConnect polls exactly these six entries, so the virtual GPS counts toward the
            // all-connected check alongside the five cameras.
            SubDevices = new List<ISubDivice>()
            {
                FrontCamera,
                BackCamera,
                LeftCamera,
                RightCamera,
                DownCamera,
                GPS
            };

            FlightManager = new SollaDex.Flight.VirtualFlightManager(this);
            BasicInfo.HasRead = true;
            BasicInfo.Model = SollaDex.Config.TargetDevice.Model;
            BasicInfo.Name = SollaDex.Config.TargetDevice.Name;
            BasicInfo.SerialNumber = "000000";
            // Runs last because it reads GPS.Path, the Cameras map and BasicInfo.Model, all set
            // above.
            GetDeviceDetail();
        }

        public override DeviceState TryConnect()
        {
            System.Threading.Thread.Sleep(200);//防止读取不完数据
            // Serializes concurrent connection attempts, so sub-device polling and the state
            // update happen as one step.
            lock (connectLock)
            {
                Log.Info("尝试连接设备");
                SubDevices.ForEach(x => x.TryConnect());
                //如果所有设备连接完成，断开或者连接中
                if (SubDevices.Any(x => x.StateChanged))
                {
                    // State is recomputed only when at least one sub-device reported a change;
                    // otherwise the previous State is returned unchanged. Both the Disconnected
                    // outcome and the partial Connecting outcome clear the flight list, while
                    // Connected keeps it.
                    if (SubDevices.All(x => !x.IsConnected))
                    {
                        State = DeviceState.Disconnected;
                        FlightManager.ClearFlight();
                    }
                    else if (SubDevices.All(x => x.IsConnected))
                    {
                        State = DeviceState.Connected;
                    }
                    else
                    {
                        State = DeviceState.Connecting;
                        FlightManager.ClearFlight();
                    }
                }
                return State;
            }
        }

        public override void GetDeviceDetail()
        {
            Log.Info("读取相机基本信息");
            // 读取相机参数文件
            var infoDir = Path.Combine(GPS.Path, "cameraInfo");
            // A missing folder is created and no distortion files are read, so every camera keeps
            // whatever DewarpInfo it already had.
            if (!Directory.Exists(infoDir))
            {
                Log.Warn("相机信息不存在");
                Directory.CreateDirectory(infoDir);
            }
            else
            {
                Camera.Directions.ForEach(x =>
                {
                    // Each direction expects one file named by its abbreviation with the .opt
                    // extension; a missing file is only logged, and the other directions still
                    // load.
                    var file = Path.Combine(infoDir, Camera.DirectionNameAbbr[x] + ".opt");
                    if (File.Exists(file))
                    {
                        Cameras[x].DewarpInfo.ParseFile(file);
                    }
                    else
                    {
                        Log.Warn(Camera.DirectionName[x]
                            + "畸变参数文件不存在");
                    }
                });
            }
            //读取快门
            var is5100 = BasicInfo.Model == DeviceModel.DEFAULT || BasicInfo.Model == DeviceModel.PSDK101S || BasicInfo.Model == DeviceModel.PSDK102S || BasicInfo.Model == DeviceModel.PSDK102S单卡口 || BasicInfo.Model == DeviceModel.PSDK102S_O2 || BasicInfo.Model == DeviceModel.PSDK102S双卡口 || BasicInfo.Model == DeviceModel.PSDK102S_V2 || BasicInfo.Model == DeviceModel.PSDK103S || BasicInfo.Model == DeviceModel.SHARE101S || BasicInfo.Model == DeviceModel.SHARE102S || BasicInfo.Model == DeviceModel.SHARE104S_A || BasicInfo.Model == DeviceModel.SHARE104S_B || BasicInfo.Model == DeviceModel.SHARE102SV3 || BasicInfo.Model == DeviceModel.SHARE102SPRO || BasicInfo.Model == DeviceModel.QX1PLUS || BasicInfo.Model == DeviceModel.矩阵3 || BasicInfo.Model == DeviceModel.PSDK102SV3 || BasicInfo.Model == DeviceModel.SHARE100MPRO || BasicInfo.Model == DeviceModel.SHARE102SSDK;
            // The model check result is passed to Status.Get along with the full path of the last
            // image in the list; a camera with no images has its status reset instead.
            Camera.Directions.ForEach(x =>
            {
                ICamera camera = Cameras[x];
                try
                {
                    if (camera.Images.Count > 0)
                    {
                        camera.Status.Get(camera.Images.Last().FullName, is5100);
                        //把GetShutter的结果代替文件名解析出来的快门数
                        if (ShutterDic.Count > 0 && ShutterDic.Keys.Contains(x))
                        {
                            camera.Status.ShutterActCount = ShutterDic[x];
                        }
                    }
                    else
                    {
                        camera.Status.Reset();
                    }
                }
                catch (Exception ee)
                {
                    // Errors are logged per camera, so one failing camera does not stop the
                    // remaining directions.
                    Log.Exception(ee);
                }
            });
        }

        /// <summary>
        /// 检查升级
        /// </summary>
        public override bool CheckUpgrade(out Version latestVersion, out string msg)
        {
            // Always reports no upgrade, with an empty Version and a fixed message.
            latestVersion = new Version();
            msg = "此型号相机不能在线升级。";
            return false;
        }

        public override bool CheckCameraInfo(out string msg)
        {
            msg = "在数据管理中设置相机基本信息";
            // Always succeeds; the message points the user to data management for entering camera
            // info.
            return true;
        }
    }
}
