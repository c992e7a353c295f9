/*
 * Models one survey device made of five direction cameras and a GPS sub-device, and handles
 * connection, disk preparation, detail reading, firmware checks and camera repair for it. The
 * constructor builds the cameras, the GPS, the Cameras and SubDevices collections and a
 * BaseFlightManager, which later calls rely on. TryConnect polls every sub-device and turns their
 * combined connection state into State, generating or clearing flights. GetDeviceDetail reads
 * files under GPS.Path to fill BasicInfo, the versions, SN, ID, ShutterDic and each camera's
 * status, and it may upload statuses. The upgrade checks depend on BasicInfo.HasRead and on the
 * versions that GetDeviceDetail stores. GetCameraByDevice maps a device model to camera parameters
 * read from an XML file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SollaDex.Common;
using SollaDex.Flight;
using SollaDex.Helper;
using SollaDex.UI.Control;

namespace SollaDex.Device
{
    /// <summary>
    /// Composite IDevice: its sub-devices are shared with BaseFlightManager through the this
    /// reference passed to each constructor.
    /// </summary>
    public class NormalDevice : IDevice
    {
        /// <summary>
        /// Backing field for State; assigning it directly skips the log line and
        /// CameraStateChangedEvent.
        /// </summary>
        protected DeviceState state;
        public string Version { get; set; }
        public DeviceModel Model { get; set; }
        public string SN { get; set; }
        public string ID { get; set; }

        public event Action<DeviceState> CameraStateChangedEvent;

        /// <summary>
        /// Every assignment logs and raises CameraStateChangedEvent, even when the value is
        /// unchanged, so callers assign only when the sub-devices have reported a change.
        /// </summary>
        public DeviceState State
        {
            get => state;
            set
            {
                state = value;
                Log.Info($"设备状态：{state}");
                CameraStateChangedEvent?.Invoke(state);
            }
        }

        public ICamera FrontCamera { get; set; }

        public ICamera BackCamera { get; set; }

        public ICamera LeftCamera { get; set; }

        public ICamera RightCamera { get; set; }

        public ICamera DownCamera { get; set; }

        public IGPS GPS { get; set; }

        /// <summary>
        /// Holds the same instances as the five direction properties, filled once in the
        /// constructor; setting a direction property later does not update this map.
        /// </summary>
        public Dictionary<CameraDirection, ICamera> Cameras { get; set; }

        /// <summary>
        /// Order is Front, Back, Left, Right, Down, then GPS; TryConnect, Disconnect and InitDisk
        /// walk the sub-devices in this order.
        /// </summary>
        public List<ISubDivice> SubDevices { get; set; }

        public BaseFlightManager FlightManager { get; set; }
        /// <summary>
        /// Forwards to FlightManager, which the constructor always sets.
        /// </summary>
        public SupportDevice Offset
        {
            get => FlightManager.Offset;
            set => FlightManager.Offset = value;
        }

        public BasicInfo BasicInfo { get; set; } = new BasicInfo();

        public System.Version FirmVersion { get; set; } = new System.Version();
        public System.Version CenterVersion { get; set; } = new System.Version();
        public System.Version PitchVersion { get; set; } = new System.Version();
        public System.Version YawVersion { get; set; } = new System.Version();

        /// <summary>
        /// Serializes TryConnect calls; Disconnect does not take this lock.
        /// </summary>
        protected object connectLock = new object();

        public bool IsBackupDevice { get; set; }
        public bool? IsMainTainDevice { get; set; }
        public bool AllowDecrept { get; set; }
        /// <summary>
        /// Read-through to FlightManager; assigning throws NotSupportedException.
        /// </summary>
        public IFlight RemainImageFlight
        {
            get => FlightManager.RemainImageFlight;
            set => throw new NotSupportedException();
        }
        public List<IFlight> Flights
        {
            get => FlightManager.Flights;
            set => throw new NotSupportedException();
        }
        /// <summary>
        /// Shutter counts by direction, filled by GetDeviceDetail and cleared by TryConnect when
        /// every sub-device has disconnected.
        /// </summary>
        public Dictionary<CameraDirection, int> ShutterDic { get; set; } = new Dictionary<CameraDirection, int>();

        /// <summary>
        /// Each camera receives this device and its direction. FlightManager is created last, after
        /// all sub-devices exist.
        /// </summary>
        public NormalDevice()
        {
            FrontCamera = new Camera(this, CameraDirection.Front);
            BackCamera = new Camera(this, CameraDirection.Back);
            LeftCamera = new Camera(this, CameraDirection.Left);
            RightCamera = new Camera(this, CameraDirection.Right);
            DownCamera = new Camera(this, CameraDirection.Down);
            GPS = new GPS(this);
            Cameras = new Dictionary<CameraDirection, ICamera>()
            {
                {CameraDirection.Front,FrontCamera },
                {CameraDirection.Back,BackCamera },
                {CameraDirection.Left,LeftCamera },
                {CameraDirection.Right,RightCamera },
                {CameraDirection.Down,DownCamera },
            };
            SubDevices = new List<ISubDivice>()
            {
                FrontCamera,BackCamera,LeftCamera,RightCamera,DownCamera,GPS
            };
            FlightManager = new BaseFlightManager(this);
        }

        /// <summary>
        /// Polls every sub-device and only recomputes State when at least one reports StateChanged.
        /// If none changed, it returns the current State and raises no event. For example, if the
        /// GPS and four cameras are connected but Down is not, flights are cleared and State
        /// becomes Connecting.
        /// </summary>
        public virtual DeviceState TryConnect()
        {
            // The delay runs before the lock, so concurrent callers each wait 200 ms and then take
            // turns.
            Thread.Sleep(200);
            lock (connectLock)
            {
                Log.Info("尝试连接设备");

                SubDevices.ForEach(x =>
                {
                    x.TryConnect();
                });

                if (SubDevices.Any(x => x.StateChanged))
                {
                    // All sub-devices are disconnected: flights, basic info and shutter counts are
                    // dropped, so the next connection reads them again.
                    if (SubDevices.All(x => !x.IsConnected))
                    {
                        FlightManager.ClearFlight();
                        BasicInfo.Reset();
                        ShutterDic.Clear();

                        State = DeviceState.Disconnected;
                    }
                    else if (SubDevices.All(x => x.IsConnected))
                    {
                        // Flights are generated before State is assigned, so handlers of
                        // CameraStateChangedEvent already see them.
                        FlightManager.GenerateFlight();

                        State = DeviceState.Connected;
                    }
                    else
                    {
                        // Partial connection: no flights are kept until every sub-device is
                        // connected.
                        FlightManager.ClearFlight();

                        State = DeviceState.Connecting;
                    }
                }

                return State;
            }
        }

        /// <summary>
        /// Stops at the first connected sub-device whose Disconnect fails and returns that
        /// sub-device's errMsg. Sub-devices already disconnected stay so, and State is left
        /// unchanged. With no connected sub-devices, it just sets Disconnected.
        /// </summary>
        public virtual bool Disconnect(out string errMsg)
        {
            foreach (var subDevice in SubDevices)
            {
                if (subDevice.IsConnected)
                {
                    if (!subDevice.Disconnect(out errMsg))
                    {
                        return false;
                    }
                }
            }

            State = DeviceState.Disconnected;
            errMsg = "";

            return true;
        }

        /// <summary>
        /// Copies the GPS cameraInfo and SYSTEM folders aside, then sends a quick FORMAT for every
        /// connected sub-device's drive through a hidden cmd process. errMsg collects "name;" for
        /// each drive where cmd could not be started or an exception occurred; an empty errMsg
        /// means each command was written.
        /// </summary>
        public virtual void InitDisk(out string errMsg)
        {
            errMsg = "";

            // Relative to the process's current working directory, not the executable's folder.
            string tempPath = System.IO.Directory.GetCurrentDirectory() + "\\other\\CopyGps";

            // The copy runs before the loop, which also formats the GPS sub-device's drive, so the
            // cameraInfo and SYSTEM contents are kept under tempPath.
            if (GPS.IsConnected)
            {
                var dirPath = System.IO.Path.Combine(tempPath, "cameraInfo");
                FolderIOHelper.CopyDirectory(GPS.cameraInfoPath, dirPath, true);

                var dirPath2 = System.IO.Path.Combine(tempPath, "SYSTEM");
                FolderIOHelper.CopyDirectory(GPS.systemPath, dirPath2, true);
            }

            foreach (var sub in SubDevices)
            {
                if (sub.IsConnected)
                {
                    //保存硬盘信息
                    var disk = sub.DriveInfo;
                    var vol = disk.VolumeLabel;
                    var format = disk.DriveFormat;
                    // Strips separators from the root name, for example "D:\" becomes "D:".
                    var name = disk.Name.Replace("/", "").Replace("\\", "");//D

                    try
                    {
                        var p = Process.Start(new ProcessStartInfo("cmd.exe")
                        {
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true,
                            UseShellExecute = false,
                            CreateNoWindow = true,
                        });
                        // No process was started: the drive is recorded as failed and skipped.
                        if (p == null)
                        {
                            errMsg += disk.Name + ";";
                            continue;
                        }
                        //执行FORMAT D: /y /FS:exFAT /V:Share /Q
                        var safeVol = new string((vol ?? "").Where(c => "&|<>^\"%".IndexOf(c) < 0).ToArray());
                        // Reformats with the drive's current file system and the filtered, quoted label,
                        // e.g. drive "D:\" with exFAT and label "Share" gives "FORMAT D: /y
                        // /FS:exFAT /V:"Share" /Q".
                        var cmd = "FORMAT " + name + " /y /FS:" + format + " /V:\"" + safeVol + "\" /Q";
                        // The /y switch answers FORMAT's confirmation, because no one is typing
                        // into the redirected input.
                        p.StandardInput.WriteLine(cmd);
                        // Closing stdin ends cmd's input, so it exits after running the single
                        // command. Its output is never read.
                        p.StandardInput.Close();
                        Thread.Sleep(100);
                    }
                    catch (Exception e)
                    {
                        // A failure on one drive is logged and recorded, and the loop goes on to
                        // the remaining sub-devices.
                        Log.Error("InitDisk error, " + e.Message + "\n" + e.StackTrace + "\n" + disk.Name);
                        errMsg += disk.Name + ";";
                    }
                }
            }
        }

        /// <summary>
        /// Reads device details from GPS.Path in an order that matters. Dewarp files, ShareInfo,
        /// BasicInfo, versions, shutter counts and ID come first, because the camera status loop at
        /// the end needs BasicInfo.Model, ShutterDic and ID.
        /// </summary>
        public virtual void GetDeviceDetail()
        {
            Log.Info("读取相机基本信息");

            //读取相机基本信息，CameraModel,SN,镜头参数
            var camera_optPath = Path.Combine(GPS.Path, "cameraInfo");
            var firmPath = Path.Combine(GPS.Path, "SYSTEM");
            var basicFile = "";
            // A missing cameraInfo folder is created empty; basicFile stays "", so the basic.xml
            // fallback below finds nothing.
            if (!Directory.Exists(camera_optPath))
            {
                Log.Warn("相机信息不存在");
                Directory.CreateDirectory(camera_optPath);
            }
            else
            {
                Camera.Directions.ForEach(x =>
                {
                    // The per-camera file name is the direction abbreviation plus ".opt" inside
                    // cameraInfo.
                    var optName = Path.Combine(camera_optPath, $"{Camera.DirectionNameAbbr[x]}.opt");
                    if (File.Exists(optName))
                    {
                        this.Cameras[x].DewarpInfo.ParseFile(optName);
                    }
                    else
                    {
                        Log.Warn(Camera.DirectionName[x] + "畸变参数文件不存在");
                    }
                });

                //这里仍旧需要记录下basic的位置，后面不在GPS里记录了
                basicFile = Path.Combine(camera_optPath, "basic.xml");
            }

            // Creating SYSTEM here lets the shareid file below be written even on a fresh drive.
            if (!Directory.Exists(firmPath))
            {
                Directory.CreateDirectory(firmPath);
                Log.Warn("相机固件版本信息不存在");

            }

            // ShareInfo is preferred: it supplies BasicInfo only when both CameraModel and SN are
            // non-empty; otherwise basic.xml is used if it exists.
            ShareInfo info = new ShareInfo(GPS.Path);

            if (!string.IsNullOrEmpty(info.CameraModel) && !string.IsNullOrEmpty(info.SN))
            {
                this.BasicInfo.ParseShareFile(GPS.Path);
            }
            else if (File.Exists(basicFile))
            {
                this.BasicInfo.ParseFile(basicFile);
            }
            else
            {
                Log.Warn("相机基本信息文件不存在");
            }

            // Versions are taken from ShareInfo whether or not it supplied a model and SN.
            FirmVersion = info.FirmwareVersion;
            CenterVersion = info.CenterVersion;
            PitchVersion = info.PitchVersion;
            YawVersion = info.YawVersion;

            if (!string.IsNullOrEmpty(info.SN))
            {
                SN = info.SN;
            }

            // Both flags are overwritten on every call.
            IsBackupDevice = info.IsBackupDevice;
            IsMainTainDevice = info.IsMaintainDevice;

            if (!string.IsNullOrEmpty(info.SN))
            {
                this.SN = info.SN;
            }
            // Entries are only added when absent, so calling this again never overwrites counts
            // read earlier while the device stays connected, and never throws on a duplicate key. The P count
            // is stored under None, which no camera direction reads below.
            if (info.PShutterCount != null && !ShutterDic.Keys.Contains(CameraDirection.None))
            {
                ShutterDic.Add(CameraDirection.None, info.PShutterCount ?? 0);
            }
            if (info.XShutterCount != null && !ShutterDic.Keys.Contains(CameraDirection.Down))
            {
                ShutterDic.Add(CameraDirection.Down, info.XShutterCount ?? 0);
            }
            if (info.HShutterCount != null && !ShutterDic.Keys.Contains(CameraDirection.Back))
            {
                ShutterDic.Add(CameraDirection.Back, info.HShutterCount ?? 0);
            }
            if (info.QShutterCount != null && !ShutterDic.Keys.Contains(CameraDirection.Front))
            {
                ShutterDic.Add(CameraDirection.Front, info.QShutterCount ?? 0);
            }
            if (info.YShutterCount != null && !ShutterDic.Keys.Contains(CameraDirection.Right))
            {
                ShutterDic.Add(CameraDirection.Right, info.YShutterCount ?? 0);
            }
            if (info.ZShutterCount != null && !ShutterDic.Keys.Contains(CameraDirection.Left))
            {
                ShutterDic.Add(CameraDirection.Left, info.ZShutterCount ?? 0);
            }

            //读取相机ID，如果没有文件就创建
            var camID = Path.Combine(firmPath, "shareid");
            // The ID is stored on the GPS drive under SYSTEM\shareid, so it follows the device.
            // The first call generates a 32-character hex GUID without dashes ("N" format) and
            // writes it; later calls read the first line back.
            if (File.Exists(camID))
            {
                using (StreamReader sr = new StreamReader(camID))
                {
                    this.ID = sr.ReadLine();
                }
            }
            else
            {
                this.ID = Guid.NewGuid().ToString("N");
                using (StreamWriter sw = new StreamWriter(camID))
                {
                    sw.WriteLine(this.ID);
                }
            }

            //之后读取相机曝参并上传
            var service = ShareClient.Available ? ShareClient.NewService() : null;
            // Flag passed to Status.Get to choose how the image is read. It is true for the listed
            // models and for the enum value 0.
            bool is5100 = this.BasicInfo.Model == DeviceModel.DEFAULT || this.BasicInfo.Model == DeviceModel.PSDK101S || this.BasicInfo.Model == DeviceModel.PSDK102S || this.BasicInfo.Model == DeviceModel.PSDK102S单卡口 || this.BasicInfo.Model == DeviceModel.PSDK102S_O2 || this.BasicInfo.Model == DeviceModel.PSDK102S双卡口 || this.BasicInfo.Model == DeviceModel.PSDK102S_V2 || this.BasicInfo.Model == DeviceModel.PSDK103S || this.BasicInfo.Model == DeviceModel.SHARE101S || this.BasicInfo.Model == DeviceModel.SHARE102S || this.BasicInfo.Model == DeviceModel.SHARE102SV3 || this.BasicInfo.Model == DeviceModel.SHARE102SPRO || this.BasicInfo.Model == DeviceModel.SHARE104S_A || this.BasicInfo.Model == DeviceModel.SHARE104S_B || this.BasicInfo.Model == DeviceModel.QX1PLUS || this.BasicInfo.Model == 0 || this.BasicInfo.Model == DeviceModel.PSDK102SV3 || this.BasicInfo.Model == DeviceModel.SHARE100MPRO || this.BasicInfo.Model == DeviceModel.SHARE102SSDK;
            // Each direction is handled on its own, and an exception is logged without stopping
            // the other cameras. With images, the status comes from the last image; without
            // images, the status is reset. In both cases a stored shutter count replaces
            // ShutterActCount.
            Camera.Directions.ForEach(x =>
            {
                ICamera camera = Cameras[x];
                try
                {
                    if (camera.Images.Count > 0)
                    {
                        // Uses the last entry of Images as the camera's current exposure settings.
                        camera.Status.Get(camera.Images.Last().FullName, is5100);
                        if (ShutterDic.Count > 0 && ShutterDic.Keys.Contains(x))
                        {
                            camera.Status.ShutterActCount = ShutterDic[x];
                        }

                        // Upload happens only with images, so a reset status is never sent.
                        if (ShareClient.Available)
                        {
                            service?.UploadCameraStatus(this.ID, this.BasicInfo.SerialNumber, this.BasicInfo.Model.ToName(), (int)x, camera.Status.ExposureTime, camera.Status.ISOSpeedRatings, camera.Status.Contrast, camera.Status.Saturation, camera.Status.Sharpness, camera.Status.WhiteBalanceMode, camera.Status.ShutterActCount);
                        }

                    }
                    else
                    {
                        camera.Status.Reset();
                        if (ShutterDic.Count > 0 && ShutterDic.Keys.Contains(x))
                        {
                            camera.Status.ShutterActCount = ShutterDic[x];
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            });

            // Asks the service whether SN is allowed, and stores the answer in AllowDecrept.
            if (ShareClient.Available)
            {
                AllowDecrept = service.CheckBackupDevice(this.SN);
            }
        }

        /// <summary>
        /// Builds the remote model key and compares the newest version with FirmVersion. Three
        /// PSDK102S variants collapse to "PSDK102S"; other models use the enum name with "_"
        /// changed to "-", followed by "-" and Offset.Type. PSDK102SV3 with a non-empty Version
        /// adds "-" plus Version. Only this check catches service exceptions and reports e.Message
        /// with an empty version.
        /// </summary>
        public virtual bool CheckUpfirm(out System.Version latestVersion, out string msg)
        {
            if (!BasicInfo.HasRead)
            {
                latestVersion = new System.Version();
                msg = (string)Application.Current.FindResource("checkUpgradeTip1");
                return false;
            }

            // Makes one reconnect attempt before giving up with tip 3.
            if (!ShareClient.Available)
            {
                ShareClient.TryConnect();
                if (!ShareClient.Available)
                {
                    latestVersion = new System.Version();
                    msg = (string)Application.Current.FindResource("checkUpgradeTip3");
                    return false;
                }
            }

            var model = "";
            if (BasicInfo.Model == DeviceModel.PSDK102S单卡口 || BasicInfo.Model == DeviceModel.PSDK102S_O2 || BasicInfo.Model == DeviceModel.PSDK102S双卡口)
            {
                model = "PSDK102S";
            }
            else
            {
                // For example SHARE104S_A becomes "SHARE104S-A".
                model = BasicInfo.Model.ToString().Replace("_","-");
            }
            model = model + "-" + Offset.Type.ToString();
            if (!string.IsNullOrEmpty(Version) && BasicInfo.Model == DeviceModel.PSDK102SV3)
            {
                model = model + "-" + Version;
            }
            var service = ShareClient.NewService();
            try
            {
                latestVersion = service.GetLatestVersionByModel(model);
                // An equal or older server version means no upgrade; latestVersion is still
                // returned to the caller.
                if (latestVersion <= FirmVersion)
                {
                    msg = (string)Application.Current.FindResource("checkUpgradeTip4");
                    return false;
                }

                // The final answer depends only on whether share.bin already exists on the GPS
                // drive.
                return GetVersionByModel(model, out msg);
            }
            catch (Exception e)
            {
                msg = e.Message;
                latestVersion = new System.Version();
                return false;
            }
        }

        /// <summary>
        /// Same flow as CheckUpfirm but without the Offset.Type suffix. It compares the latest
        /// firmware with CenterVersion, and service exceptions are not caught here.
        /// </summary>
        public virtual bool CheckUpgrade(out System.Version latestVersion, out string msg)
        {
            if (!BasicInfo.HasRead)
            {
                latestVersion = new System.Version();
                msg = (string)Application.Current.FindResource("checkUpgradeTip1");
                return false;
            }

            if (!ShareClient.Available)
            {
                ShareClient.TryConnect();
                if (!ShareClient.Available)
                {
                    latestVersion = new System.Version();
                    msg = (string)Application.Current.FindResource("checkUpgradeTip3");
                    return false;
                }
            }

            var model = "";
            if (BasicInfo.Model == DeviceModel.PSDK102S单卡口 || BasicInfo.Model == DeviceModel.PSDK102S_O2 || BasicInfo.Model == DeviceModel.PSDK102S双卡口)
            {
                model = "PSDK102S";
            }
            else
            {
                model = BasicInfo.Model.ToString().Replace("_", "-");
            }
            if (!string.IsNullOrEmpty(Version) && BasicInfo.Model == DeviceModel.PSDK102SV3)
            {
                model = model + "-" + Version;
            }
            var service = ShareClient.NewService();
            latestVersion = service.GetLatestFirmwareByModel(model);
            if (latestVersion <= CenterVersion)
            {
                msg = (string)Application.Current.FindResource("checkUpgradeTip4");
                return false;
            }

            return GetVersionByModel(model, out msg);
        }

        /// <summary>
        /// Model key gets "-PITCH" before any Version suffix: PSDK102SV3 with Version "2" gives
        /// "PSDK102SV3-PITCH-2". The result is compared with PitchVersion.
        /// </summary>
        public virtual bool CheckUpcloudPitch(out System.Version latestVersion, out string msg)
        {
            if (!BasicInfo.HasRead)
            {
                latestVersion = new System.Version();
                msg = (string)Application.Current.FindResource("checkUpgradeTip1");
                return false;
            }

            if (!ShareClient.Available)
            {
                ShareClient.TryConnect();
                if (!ShareClient.Available)
                {
                    latestVersion = new System.Version();
                    msg = (string)Application.Current.FindResource("checkUpgradeTip3");
                    return false;
                }
            }

            var model = "";
            if (BasicInfo.Model == DeviceModel.PSDK102S单卡口 || BasicInfo.Model == DeviceModel.PSDK102S_O2 || BasicInfo.Model == DeviceModel.PSDK102S双卡口)
            {
                model = "PSDK102S";
            }
            else
            {
                model = BasicInfo.Model.ToString().Replace("_", "-");
            }
            model += "-PITCH";
            if (!string.IsNullOrEmpty(Version) && BasicInfo.Model == DeviceModel.PSDK102SV3)
            {
                model = model + "-" + Version;
            }
            var service = ShareClient.NewService();
            latestVersion = service.GetLatestFirmwareByModel(model);
            if (latestVersion <= PitchVersion)
            {
                msg = (string)Application.Current.FindResource("checkUpgradeTip4");
                return false;
            }

            return GetVersionByModel(model, out msg);
        }

        /// <summary>
        /// Same as the pitch check with "-YAW", compared with YawVersion.
        /// </summary>
        public virtual bool CheckUpcloudYaw(out System.Version latestVersion, out string msg)
        {
            if (!BasicInfo.HasRead)
            {
                latestVersion = new System.Version();
                msg = (string)Application.Current.FindResource("checkUpgradeTip1");
                return false;
            }

            if (!ShareClient.Available)
            {
                ShareClient.TryConnect();
                if (!ShareClient.Available)
                {
                    latestVersion = new System.Version();
                    msg = (string)Application.Current.FindResource("checkUpgradeTip3");
                    return false;
                }
            }

            var model = "";
            if (BasicInfo.Model == DeviceModel.PSDK102S单卡口 || BasicInfo.Model == DeviceModel.PSDK102S_O2 || BasicInfo.Model == DeviceModel.PSDK102S双卡口)
            {
                model = "PSDK102S";
            }
            else
            {
                model = BasicInfo.Model.ToString().Replace("_", "-");
            }
            model += "-YAW";
            if (!string.IsNullOrEmpty(Version) && BasicInfo.Model == DeviceModel.PSDK102SV3)
            {
                model = model + "-" + Version;
            }
            var service = ShareClient.NewService();
            latestVersion = service.GetLatestFirmwareByModel(model);
            if (latestVersion <= YawVersion)
            {
                msg = (string)Application.Current.FindResource("checkUpgradeTip4");
                return false;
            }

            return GetVersionByModel(model, out msg);
        }

        /// <summary>
        /// Returns true with an empty msg when GPS.Path\SYSTEM\share.bin is absent. When the file
        /// exists, it returns false with tip 5.
        /// </summary>
        bool GetVersionByModel(string model, out string msg)
        {
            if (File.Exists(Path.Combine(GPS.Path, @"SYSTEM\share.bin")))
            {
                msg = (string)Application.Current.FindResource("checkUpgradeTip5");
            }
            else
            {
                msg = "";
                return true;
            }
            return false;
        }

        /// <summary>
        /// With the GPS disconnected, there is nothing to check and it passes. Otherwise it adds
        /// one CRLF-terminated line for unread basic info and one per camera whose dewarp file was
        /// not parsed. The result is true only if none were added.
        /// </summary>
        public virtual bool CheckCameraInfo(out string msg)
        {
            if (!this.GPS.IsConnected)
            {
                msg = "";
                return true;
            }

            msg = "";
            bool isOK = true;
            if (!BasicInfo.HasRead)
            {
                isOK = false;
                msg += $"{(string)Application.Current.FindResource("checkCameraInfoTip1")}\r\n";
            }

            var cameraMsg = "";
            this.Cameras.ToList().ForEach(x =>
            {
                if (!x.Value.DewarpInfo.HasRead)
                {
                    isOK = false;
                    cameraMsg += $"{string.Format((string)Application.Current.FindResource("checkCameraInfoTip2"), Camera.DirectionName[x.Key])}\r\n";
                }
            });
            msg += cameraMsg;

            return isOK;
        }

        /// <summary>
        /// Starts one task per camera at once and blocks the caller, polling every 500 ms until all
        /// finish. The call takes at least 500 ms. Each task logs its own exception, so a failing
        /// camera still counts as completed.
        /// </summary>
        public virtual void Repair()
        {
            Log.Info("修复相机");

            List<Task> tasks = new List<Task>();
            foreach (var camera in Cameras.Values)
            {
                var task = new Task(() =>
                 {
                     try
                     {
                         camera.Repair();
                     }
                     catch (Exception e)
                     {
                         Log.Exception(e);
                     }
                 });
                tasks.Add(task);
                task.Start();
            }

            do
            {
                System.Threading.Thread.Sleep(500);
            } while (!tasks.All(x => x.IsCompleted));

            Log.Info("修复相机完成");
        }

        /// <summary>
        /// Loads cameras.xml on every call, relative to the current directory. It parses width,
        /// height, unitsize and focuslength for each Camera element. Number parsing uses the
        /// current culture, and a missing element or attribute throws.
        /// </summary>
        public static CameraModel GetCameraByDevice(DeviceModel device)
        {
            List<CameraModel> cameraList = new List<CameraModel>();
            var doc = System.Xml.Linq.XDocument.Load(@"other\\tools\\cameras.xml");
            foreach (var camera in doc.Root.Elements("Camera"))
            {
                CameraModel cameraModel = new CameraModel();
                cameraModel.Name = camera.Attribute("name").Value;
                cameraModel.Width = int.Parse(camera.Element("width").Value);
                cameraModel.Height = int.Parse(camera.Element("height").Value);
                cameraModel.UnitSize = double.Parse(camera.Element("unitsize").Value);
                cameraModel.FocusLength = double.Parse(camera.Element("focuslength").Value);
                cameraList.Add(cameraModel);
            }
            CameraModel cameraDevice = new CameraModel();

            switch (device)
            {
                //previous camera parameters for previous devices
                case DeviceModel.SHARE101S:
                case DeviceModel.SHARE102S:
                case DeviceModel.SHARE102SPRO:
                case DeviceModel.SHARE102SPROV2:
                case DeviceModel.PSDK101S:
                case DeviceModel.PSDK102S:
                case DeviceModel.PSDK102S单卡口:
                case DeviceModel.PSDK102S_O2:
                case DeviceModel.PSDK102S双卡口:
                case DeviceModel.PSDK102S_V2:
                case DeviceModel.SHARE102SV3:
                case DeviceModel.PSDK103S:
                    // FirstOrDefault gives null when the XML lacks an entry with this name.
                    cameraDevice = cameraList.Where(o => o.Name == "Share100S").FirstOrDefault();
                    break;

                //new camera parameters for new devices
                case DeviceModel.SHARE201S:
                case DeviceModel.SHARE202S:
                case DeviceModel.SHARE202SPRO:
                case DeviceModel.SHARE200S:
                case DeviceModel.SHARE202SPROV2:
                    cameraDevice = cameraList.Where(o => o.Name == "Share202S").FirstOrDefault();
                    break;

                //new camera parameters for new devices
                case DeviceModel.SHARE303SPRO:
                case DeviceModel.SHARE4200:
                case DeviceModel.SHARE6100:
                case DeviceModel.SHARE6100X_PORT:
                case DeviceModel.SHARE6100PLUS:
                case DeviceModel.SHARE6100PRO:
                    // For example SHARE6100 maps to the "SONY A7R4" entry.
                    cameraDevice = cameraList.Where(o => o.Name == "SONY A7R4").FirstOrDefault();
                    break;
                case DeviceModel.PSDK102SV3:
                    cameraDevice = cameraList.Where(o => o.Name == "S2600").FirstOrDefault();
                    break;
                case DeviceModel.SHARE102SSDK:
                    cameraDevice = cameraList.Where(o => o.Name == "S2600").FirstOrDefault();
                    break;
                case DeviceModel.SHARE100MPRO:
                    cameraDevice = cameraList.Where(o => o.Name == "Share100M").FirstOrDefault();
                    break;
                // Any model not listed above, such as DEFAULT or QX1PLUS, yields null, and callers
                // must handle it.
                default: cameraDevice = null; break;

            }
            return cameraDevice;
        }
    }
}
