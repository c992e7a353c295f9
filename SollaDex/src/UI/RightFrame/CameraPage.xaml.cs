/*
 * Runs the camera page of a WPF window. It reads the attached camera's model and serial number
 * from a drive whose volume label contains GPS, keeps the series, camera and drone combo boxes in
 * step with Config.TargetDevice, and connects through DeviceManager. Connects and disconnects can
 * come from buttons, page load or Windows device-change messages routed to DeviceChanged, and all
 * of them end in Reset on the UI thread. Reset either fills the firmware, lens and shutter panels
 * from the connected IDevice or hides them. Slow work runs on background tasks, which send UI
 * updates back through the Dispatcher. The firmware, gimbal and lens handlers share one pattern:
 * prepare a download by model string, stream its blocks to disk, check the MD5 against the
 * server's hash, then copy the result onto the device's drives.
 */
using Newtonsoft.Json;
using SollaDex.Common;
using SollaDex.Device;
using SollaDex.Helper;
using SollaDex.UI.Control;
using SollaDex.UI.RightFrame.Control;
using SollaDex.UserManagement;
using SollaDex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SollaDex.UI.RightFrame
{
    /// <summary>
    /// CameraPage.xaml 的交互逻辑
    /// </summary>
    public partial class CameraPage : Page
    {
        /// <summary>
        /// 是否成功连接到相机
        /// </summary>
        public bool IsCameraConnect
        {
            set { _isCameraConnect = value; }
            get { return _isCameraConnect; }

        }

        /// <summary>
        /// 相机连接状态变量
        /// </summary>
        private bool _isCameraConnect = false;

        /// <summary>
        /// The current device. Only btnConnect_MouseDown and DeviceChanged replace it, taking
        /// DeviceManager.Device, and it is null until one of them runs. Reset, the upgrade
        /// handlers, CameraInit and ShutterInit all dereference it without a null check.
        /// </summary>
        private IDevice Device;

        /// <summary>
        /// Read-only view of Device; btnRepairCamera_MouseDown calls Repair through it.
        /// </summary>
        public IDevice device { get => Device; }

        /// <summary>
        /// Supported-model list loaded once per page. ResetDevice, the selection handlers and
        /// btnConnect_MouseDown match names and models against this copy.
        /// </summary>
        public List<SupportDevice> lstDevice { get; set; } = SupportDevice.GetSupportDeviceList();

        /// <summary>
        /// Set by the constructor, so it always refers to the most recently created page.
        /// </summary>
        public static CameraPage Instance;

        /// <summary>
        /// Invoked from Reset with the current Device after the disk tiles refresh, on both the
        /// connected and the disconnected path.
        /// </summary>
        public Action<IDevice> FlightResetAcion;
        public Action FlightRefreshAcion;

        private static bool hasHook = false;
        /// <summary>
        /// WM_DEVICECHANGE message id and the two wParam events that DeviceChanged handles: a
        /// device arrived, and a device was fully removed.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219, //设备变化
                         DBT_DEVICEARRIVAL = 0x8000, //新设备接入
                         DBT_DEVICEREMOVECOMPLETE = 0x8004; //设备移除

        /// <summary>
        /// The disk status tiles for the current device layout. Only DiskInit assigns this list, so
        /// RefreshDiskState, and Reset which calls it, need DiskInit to have run first.
        /// </summary>
        private List<DiskStateControl> stateControls;

        /// <summary>
        /// Runs in a fixed order. Every panel starts hidden until a connection fills it.
        /// AutoGetCamera has to run before ResetDevice, because ResetDevice reads the
        /// Config.TargetDevice that AutoGetCamera may have just replaced from the GPS drive.
        /// </summary>
        public CameraPage()
        {
            InitializeComponent();
            Instance = this;

            grdNormalState.Visibility = Visibility.Hidden;
            gdFirmware.Visibility = Visibility.Hidden;
            gdShutter.Visibility = Visibility.Hidden;
            gdLens.Visibility = Visibility.Hidden;
            // On the Common version line the user picks a series first, and
            // cboCameraSeries_SelectionChanged then fills cmbCamera. Otherwise cmbCamera lists
            // every supported model directly and the series row is hidden.
            if (Config.VersionLine == "Common")
            {
                cboCameraSeries.ItemsSource = SupportDevice.GetAllSupportCameraSeries().Select(s => s.NoteName).ToList();
            }
            else
            {
                cmbCamera.ItemsSource = lstDevice.Select(x => x.NoteName);
                grdSeries.Visibility = Visibility.Hidden;
            }
            this.AutoGetCamera();
            ResetDevice();
        }
        /// <summary>
        /// Connects by itself when the page loads if no device is known or the current one is
        /// disconnected. It reuses the Connect handler with null arguments, and that handler
        /// returns early unless a camera and a drone are selected.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Device == null || Device.State == DeviceState.Disconnected)
            {
                this.btnConnect_MouseDown(null, null);
            }
        }
        /// <summary>
        /// Brings the whole page in line with Device.State after any connect, disconnect or
        /// removal; Device must be non-null. When connected it offers activation, refreshes the
        /// tiles and reads SN and Version from the GPS drive; the download handlers later use that
        /// Version. It then fills the firmware, lens and shutter panels. When not connected it
        /// hides every panel, clears the camera and drone lists and the SN, and rebuilds the
        /// selection through ResetDevice.
        /// </summary>
        public void Reset()
        {
            // SetUserExInfo runs before the tiles refresh, and it may block here on a modal
            // dialog.
            if (Device.State == DeviceState.Connected)
            {
                SetUserExInfo();
            }
            // Runs on both paths and needs stateControls from an earlier DiskInit.
            this.RefreshDiskState();
            this.FlightResetAcion?.Invoke(Device);
            if (Device.State == DeviceState.Connected)
            {
                this.btnConnect.IsClick = true;
                this.AutoGetSN();
                // A backup device without decrypt permission gets a warning, worded by whether the
                // share server is reachable. The panels below are still filled either way.
                if (Device.IsBackupDevice && !Device.AllowDecrept)
                {
                    if (ShareClient.Available)
                        MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? "此售后备用机未注册或已超过使用期限" : "The after-sale backup camera is not registered or has expired", "提示");
                    else MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? "连接不到服务器，无法正常使用售后备用机" : "Unable to connect to the server, unable to use the after-sale backup camera normally", "提示");
                }
                this.FirmwareInit();
                this.CameraInit();
                this.ShutterInit();
                //需要修复播键问题的机型才显示修复按钮
                var resultModels = new List<string> { "a7r4", "share100", "share200", "share201", "share202", "a6000" };
                // The repair button appears only when Device.Offset.RepairSource is in this fixed
                // list. btnRepairCamera_MouseDown checks its own copy of the same list, so both
                // lists must change together.
                if (resultModels.Contains(Device.Offset.RepairSource))
                {
                    btnRepairCamera.Visibility = Visibility.Visible;
                }
                else
                {
                    btnRepairCamera.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this.btnConnect.IsClick = false;
                grdSingleCameraState.Visibility = Visibility.Hidden;
                grdNormalState.Visibility = Visibility.Hidden;
                grdNoGPSState.Visibility = Visibility.Hidden;
                gdFirmware.Visibility = Visibility.Hidden;
                gdLens.Visibility = Visibility.Hidden;
                gdShutter.Visibility = Visibility.Hidden;
                // Clearing ItemsSource drops the current selections, so ResetDevice falls back to
                // Config.TargetDevice when it rebuilds the lists.
                cmbCamera.ItemsSource = null;
                cmbDrone.ItemsSource = null;
                txtSN.Text = "";
                ResetDevice();
            }
        }
        /// <summary>
        /// 执行命令行命令，同时输出到控制台窗口，并获取命令行窗口的完整加密过程
        /// </summary>
        /// <param name="command">执行的命令行命令</param>
        public static string ExecuteWithOutput2(string command)
        {
            // Runs the command in a hidden cmd.exe by writing it to the shell's standard input.
            // Closing that input lets cmd finish, so ReadToEnd can return.
            System.Diagnostics.Process pro = new System.Diagnostics.Process();//定义一个程序对象
            pro.StartInfo.FileName = "cmd.exe";//程序名
            pro.StartInfo.UseShellExecute = false;//是否使用操作系统shell启动
            pro.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息，默认为true
            pro.StartInfo.RedirectStandardOutput = true;//是否从调用程序获取输出信息
            pro.StartInfo.RedirectStandardError = true;//重定向标准错误输出
            pro.StartInfo.CreateNoWindow = true;
            pro.Start();//启动程序 
            pro.StandardInput.WriteLine(command);//这是模拟了输入
            pro.StandardInput.Close();
            string _str_all = pro.StandardOutput.ReadToEnd();//输出的所有内容都在这个字符串里,里面包含了很多 \r\n
            // Takes the text from the first "MD5" up to the first "end", then strips the label,
            // equals signs, spaces and line breaks. For output "MD5 = AB12\r\nend" the slice is
            // "MD5 = AB12\r\n" and the result is "AB12". If either marker is missing, or "end"
            // comes before "MD5", the length is negative and Substring throws.
            var lengtherror1 = _str_all.IndexOf("MD5");//文件MD5出现的位置
            var lengtherror2 = _str_all.IndexOf("end") - lengtherror1;
            string MD5 = _str_all.Substring(lengtherror1, lengtherror2).Replace("MD5", "").Replace("=", "").Replace(" ", "").Replace("\r", "").Replace("\n", "");
            pro.Close();
            return MD5;
        }
        /// <summary>
        /// 直接启动指定程序并传入参数，获取输出中的MD5值
        /// </summary>
        private static string ExecuteProgramWithOutput(string fileName, string workingDirectory, string arguments)
        {
            // Starts the given executable directly, with its arguments and working directory and
            // no window. It reads all of standard output and then waits for the process to exit.
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            pro.StartInfo.FileName = fileName;
            pro.StartInfo.Arguments = arguments;
            pro.StartInfo.WorkingDirectory = workingDirectory;
            pro.StartInfo.UseShellExecute = false;
            pro.StartInfo.RedirectStandardOutput = true;
            pro.StartInfo.CreateNoWindow = true;
            pro.Start();
            string _str_all = pro.StandardOutput.ReadToEnd();
            pro.WaitForExit();
            // Same parse as ExecuteWithOutput2: the text from the first "MD5" to the first "end",
            // with the label, "=", spaces and line breaks removed. A missing marker makes
            // Substring throw; SetUserExInfo catches and logs that.
            var lengtherror1 = _str_all.IndexOf("MD5");
            var lengtherror2 = _str_all.IndexOf("end") - lengtherror1;
            string MD5 = _str_all.Substring(lengtherror1, lengtherror2).Replace("MD5", "").Replace("=", "").Replace(" ", "").Replace("\r", "").Replace("\n", "");
            pro.Close();
            return MD5;
        }
        /// <summary>
        /// Activation step. It runs only while the GPS drive's System folder has no user.info. It
        /// looks up the server record for the camera's serial number and, if the record is not
        /// activated, asks for company, user and phone in a modal window. On confirmation it
        /// activates on the server and writes user_input.info to the drive: a key line, then the
        /// user fields. Every exception, server or file, is logged and swallowed, so Reset carries
        /// on.
        /// </summary>
        private void SetUserExInfo()
        {
            try
            {
                // Device.GPS.Path is joined with no separator added, so these paths are only well
                // formed if it ends with a backslash.
                if (Device != null && !File.Exists(Device.GPS.Path + "System\\user.info") &&
                    Directory.Exists(Device.GPS.Path))
                {
                    //获取用户信息
                    var write = ShareDBHelper.GetUserDevice(Device.BasicInfo.SerialNumber);
                    // A null record, or one whose Activated equals 1, skips the dialog.
                    if (write != null && write.Activated != 1)
                    {
                        var dialog = new GIS.UI.CommonWindows.UserExWindow { UserDevice = write };
                        var userInfo = dialog.UserDevice;
                        dialog.Owner = Application.Current.MainWindow;
                        var result = dialog.ShowDialog();
                        // Closing the dialog without a result, or leaving Company empty, ends here
                        // without writing anything.
                        if (result == null || String.IsNullOrEmpty(userInfo.Company))
                        {
                            return;
                        }
                        else

                            if (result == true && !string.IsNullOrEmpty(write.Company) && !string.IsNullOrEmpty(write.User) && !string.IsNullOrEmpty(write.Phone))
                        {
                            // This branch needs a confirmed dialog and non-empty Company, User and
                            // Phone on the record. CameraActive then replaces write with the
                            // server's updated record. That record's SN, Model, Phone,
                            // ActivationTime and Insurance feed both the key and the file below.
                            ShareDBHelper.CameraActive(write.SN, userInfo.Company, userInfo.User, userInfo.Phone, userInfo.Supplier, out write);
                            //将用户信息写入文件，第一行为加密后的MD5值，后面的为用户的信息

                            var path = Device.GPS.Path + "System\\user_input.info";
                            // Any earlier file is removed first. OpenOrCreate alone would write
                            // from the start of an existing file and keep any longer tail.
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                            FileStream fs = new FileStream(path, FileMode.OpenOrCreate);
                            StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);

                            // The key input joins SN, Model, Phone, the activation time and
                            // Insurance with no separators, so the same record always gives the
                            // same string.
                            string key = write.SN + write.Model + write.Phone + write.ActivationTime.ToString("yyyy/MM/dd HH:mm:ss") + write.Insurance;
                            // The helper executable is found from the current directory. Its
                            // folder, the full path with the file name removed, becomes the
                            // working directory.
                            var toolPath = Path.GetFullPath("ConsoleApplication1.exe");
                            var hdicurr = toolPath.Replace("\\ConsoleApplication1.exe", "");
                            string MD5 = ExecuteProgramWithOutput(toolPath, hdicurr, key);


                            // The first line holds the hash the helper printed. Then comes one
                            // tagged element per line, with ActivationTime in the same format used
                            // for the key.
                            sw.Write("<Key>" + MD5 + "</Key>" + "\r\n");

                            //开始写入
                            sw.Write("<UserInformation>" + "\r\n");
                            sw.Write("<SN>" + write.SN + "</SN>" + "\r\n");
                            sw.Write("<Model>" + write.Model + "</Model>" + "\r\n");
                            sw.Write("<Company>" + write.Company + "</Company>" + "\r\n");
                            sw.Write("<User>" + write.User + "</User>" + "\r\n");
                            sw.Write("<Phone>" + write.Phone + "</Phone>" + "\r\n");
                            sw.Write("<ActivationTime>" + write.ActivationTime.ToString("yyyy/MM/dd HH:mm:ss") + "</ActivationTime>" + "\r\n");
                            sw.Write(string.Format("<Insurance>{0}</Insurance>", write.Insurance) + "\r\n");
                            sw.Write("</UserInformation>" + "\r\n");
                            sw.Flush();
                            sw.Close();
                            fs.Close();
                            // Tells the user to finish activation on the aircraft. The text is
                            // English only when Config.Language is English and Chinese otherwise.
                            MyMessageBox.Show(Config.Language == SollaDex.Language.English ? "Please disconnect the data cable, install the camera on the UAV and start the machine to activate your camera!" : "请断开数据线，将相机安装在无人机上开机，激活您的相机！", "提示");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        /// <summary>
        /// Percent-encodes every character whose UTF-8 form is longer than one byte and keeps
        /// one-byte characters as they are, so ASCII symbols and spaces pass through. For "aé", "a"
        /// stays and "é" becomes its two UTF-8 bytes C3 A9, giving "a%C3%A9".
        /// </summary>
        private string ConvertUTF8(string str)
        {
            char[] digit = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            var encode = System.Text.Encoding.UTF8;
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            for (int i = 0; i < str.Length; i++)
            {
                string word = str.Substring(i, 1);
                byte[] code = encode.GetBytes(word);
                if (code.Length == 1)
                {
                    result.Append(word);
                }
                else
                {
                    for (int j = 0; j < code.Length; j++)
                    {
                        // The high nibble and then the low nibble index the uppercase hex table,
                        // giving two digits per byte.
                        result.Append("%" + digit[(code[j] >> 4)] + digit[(code[j] & 15)]);
                    }
                }
            }
            return result.ToString();
        }
        /// <summary>
        /// Set by btnConnect_MouseDown: true when the chosen camera model or drone differs from
        /// Config.TargetDevice before it is replaced.
        /// </summary>
        public bool Changed { get; set; }
        /// <summary>
        /// 根据设备初始化所有控件
        /// </summary>
        public void ResetDevice()
        {
            // The camera note name comes from the current selection, or from Config.TargetDevice
            // when nothing is selected. It is then matched against lstDevice through
            // Model.ToNoteName().
            SupportDevice CurrentSupportDevice = null;
            string camera = "";
            //1.首先识别相机设备号，直接获取相机列表
            if (cmbCamera.SelectedItem != null)
            {
                string camerText = cmbCamera.SelectedItem as string;
                camera = camerText;
            }
            else
            {
                camera = Config.TargetDevice.Model.ToNoteName();
            }
            //2.根据相机设备型号设置相机型号显示到UI
            if (!string.IsNullOrEmpty(camera))
            {
                CurrentSupportDevice = lstDevice.Where(o => o.Model.ToNoteName() == camera).FirstOrDefault();
            }
            //3.显示相机支持的所有型号
            if (CurrentSupportDevice != null)
            {
                // Setting the series can raise cboCameraSeries_SelectionChanged, which reloads
                // cmbCamera by series note name. The next lines set the list again by series enum
                // and select the camera. That raises cmbCamera_SelectionChanged, which fills
                // cmbDrone before a drone is picked.
                this.cboCameraSeries.SelectedItem = CurrentSupportDevice.Series.NoteName;
                var cameraList = lstDevice.Where(s => s.Series.CameraSeries == CurrentSupportDevice.Series.CameraSeries).Select(s => s.NoteName).ToList();
                cmbCamera.ItemsSource = cameraList;
                cmbCamera.SelectedItem = CurrentSupportDevice.NoteName;
                // Falls back to the first drone when no drone was saved (model 0) or the saved one
                // is not supported by this camera. Otherwise Single picks it, and that requires
                // exactly one matching drone in the list.
                if (Config.TargetDevice.SelectedDrone.Model == 0 || CurrentSupportDevice.Drones.FirstOrDefault(s => s.Model == Config.TargetDevice.SelectedDrone.Model) == null)
                {
                    cmbDrone.SelectedIndex = 0;
                }
                else
                {
                    var drone = CurrentSupportDevice.Drones.Single(x => x.Model == Config.TargetDevice.SelectedDrone.Model);
                    cmbDrone.SelectedItem = drone;
                }
            }
            else
                cmbCamera.SelectedIndex = -1;

        }
        /// <summary>
        /// 在小结显示基本信息
        /// </summary>
        private void AutoGetCamera()
        {
            // Reads the model and serial number from the GPS drive without connecting. basic.xml
            // is read first and share.info second, so when both exist share.info wins.
            Log.Info("自动识别相机基本信息");
            // When no GPS drive is found the path is empty, so the paths built below are relative
            // and resolve under the current directory.
            string path = GetGpsDisk();
            //先采用这个
            string cameraName = string.Empty;
            string cameraSN = string.Empty;

            string cameraXml = Path.Combine(path, "SYSTEM", "share.info");
            string basicXml = Path.Combine(path, "cameraInfo", "basic.xml");
            if (File.Exists(basicXml))
            {
                BasicInfo bInfo = new BasicInfo();
                bInfo.ParseFile(basicXml);
                cameraName = bInfo.Name;
                cameraSN = bInfo.SerialNumber;
            }
#pragma warning disable
            if (File.Exists(cameraXml))
            {
                var shareInfo = new ShareInfo(path);
                cameraName = shareInfo.CameraModel;
                cameraSN = shareInfo.SN;
            }
#pragma warning restore
            if (!string.IsNullOrEmpty(cameraName))
            {
                DeviceModel deviceModel;
                // The name is turned into an enum member name: spaces removed, "-" and "." changed
                // to "_", compared without case. For example "Ab-1.2 x" becomes "Ab_1_2x".
                if (Enum.TryParse(cameraName.Replace(" ", "").Replace("-", "_").Replace(".", "_"), true, out deviceModel))
                {
                    //先判断是否是有效相机，因为会通过SN去加载漏洞机型
                    var seriesModel = SupportDevice.GetSupportDeviceList().FirstOrDefault(s => s.Model == deviceModel);
                    // Only a model in the supported list replaces Config.TargetDevice, and it
                    // keeps the drone chosen before. A model that parses but is not supported only
                    // overwrites Model on the existing target.
                    if(seriesModel != null)
                    {
                        var drone= Config.TargetDevice.SelectedDrone;
                        Config.TargetDevice = seriesModel;
                        Config.TargetDevice.SelectedDrone = drone;
                    }
                    Config.TargetDevice.Model = deviceModel;
                }
            }
            // Set even when empty, which clears any earlier serial number.
            txtSN.Text = cameraSN;
        }
        /// <summary>
        /// 在小结上显示SN
        /// </summary>
        private void AutoGetSN()
        {
            //解析XML获取SN和CameraModel
            var path = GetGpsDisk();
            // Reads share.info from the GPS drive again. The Device.Version set here is appended
            // to the firmware, master and gimbal model strings for the one model the download
            // handlers test.
            var shareInfo = new ShareInfo(path);
            txtSN.Text = shareInfo.SN;
            if (Device != null)
                Device.Version = shareInfo.Version;
        }
        /// <summary>
        /// 从当前电脑系统中获取GPS盘符
        /// </summary>
        /// <returns></returns>
        private string GetGpsDisk()
        {
            // Returns the root of the first ready drive whose volume label contains "GPS"
            // (case-sensitive), such as "F:\", or an empty string if none matches. Drives that are
            // not ready are skipped before their label is read. Any exception is logged and also
            // gives an empty string.
            string name = "";
            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();

                for (int i = 0; i < drives.Length; i++)
                {
                    if (drives[i] != null)
                    {
                        if (drives[i].IsReady)
                        {
                            if (drives[i].VolumeLabel.Contains("GPS"))
                            {
                                name = drives[i].Name;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.Warn("GPS盘不存在");
            }
            return name;
        }

        private void cboCameraSeries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Filters by series note name, the same strings the constructor put into the series
            // box.
            string cameraSeries = cboCameraSeries.SelectedItem as string;
            var cameraList = lstDevice.Where(s => s.Series.NoteName == cameraSeries).Select(s => s.NoteName).ToList();
            cmbCamera.ItemsSource = cameraList;
        }
        private void cmbCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The drone list follows the selected camera. When no camera matches, the list is
            // cleared, and so is the drone selection.
            string camera = cmbCamera.SelectedItem as string;
            var device = lstDevice.Where(o => o.NoteName == camera).FirstOrDefault();
            if (device == null)
            {
                cmbDrone.ItemsSource = null;
                return;
            }
            cmbDrone.ItemsSource = device.Drones;
        }

        private void cmbCamera_DropDownOpened(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// 切换后将下位机的飞行器切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbDrone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only while connected. If the selected camera is already Config.TargetDevice's
            // model, it reconnects through the Connect handler, which stores the new drone. With a
            // different camera selected it reconnects only when no drone is selected, after
            // picking the first one.
            if (cmbDrone.SelectedIndex == -1)
            {
                return;
            }
            if (Device != null && Device.State == DeviceState.Connected)
            {
                string camera = cmbCamera.SelectedItem as string;
                var drone = cmbDrone.SelectedItem as SupportDrone;
                if (camera == Config.TargetDevice.Model.ToNoteName())
                {
                    btnConnect_MouseDown(null, null);
                }
                else
                {
                    if (drone == null)
                    {
                        cmbDrone.SelectedIndex = 0;
                        btnConnect_MouseDown(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Window message hook with the HwndSource hook signature. It only reacts to
        /// WM_DEVICECHANGE, and it returns zero without setting handled, so other hooks still get
        /// the message. Both branches run on a worker thread and call Dispatcher.Invoke, which
        /// blocks the worker until the UI work finishes.
        /// </summary>
        public IntPtr DeviceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                switch (wParam.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:
                        {
                            Task.Run(() =>
                            {
                                // On arrival, a missing or disconnected device is rebuilt. The
                                // config is read again, the camera is detected and the combos
                                // reset on the UI thread, and only after that is the device taken
                                // from DeviceManager.
                                if (Device == null || Device.State == DeviceState.Disconnected)
                                {
                                    Config.ReadConfig();
                                    //对设备重新进行识别
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        AutoGetCamera();
                                        ResetDevice();
                                    });
                                    DeviceManager.Init();
                                    Device = DeviceManager.Device;
                                }
                                // TryConnect runs for a new device and an existing one alike. Only
                                // a resulting Connected state refreshes the page and brings it to
                                // the front.
                                Device.TryConnect();
                                if (Device.State == DeviceState.Connected)
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        DiskInit();
                                        this.RefreshDeviceState();
                                        // Opens this page in the main window's right frame and
                                        // marks the camera button as selected, with its clicked
                                        // image.
                                        Main.Instance.IsShowRightFrame = true;
                                        Main.Instance.frameRight.Navigate(Main.Instance.cameraPage);
                                        Main.Instance.btnCamera.Tag = "1";
                                        Main.Instance.imgCamera.Source = new BitmapImage(new Uri("Resource/Image/Main/Click/camera.png", UriKind.Relative));
                                    });
                                }
                            });
                            break;
                        }
                    case DBT_DEVICEREMOVECOMPLETE:
                        {
                            Task.Run(() =>
                            {
                                // Removal is acted on only for a connected device. TryConnect
                                // checks it again, and Reset runs only if that leaves it
                                // Disconnected, so removing some other device keeps the
                                // connection.
                                if (Device != null && Device.State == DeviceState.Connected)
                                {
                                    Device.TryConnect();
                                    if (Device.State == DeviceState.Disconnected)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            Reset();
                                        });
                                    }
                                }
                            });
                            break;
                        }
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Connects on a worker thread, then runs Reset on the UI thread, so Reset always sees the
        /// state TryConnect produced.
        /// </summary>
        private void RefreshDeviceState()
        {
            Task.Run(() =>
            {
                Device.TryConnect();
                this.Dispatcher.Invoke(() =>
                {
                    Reset();
                });
            });
        }
        /// <summary>
        /// Connect handler, also called with null arguments from page load, drone selection, camera
        /// initialisation and the hook. It needs a camera that matches lstDevice and a SupportDrone
        /// selection. If the choice changed, it records it in Config.TargetDevice. It then
        /// recreates the device, binds the tiles and connects in the background.
        /// </summary>
        private void btnConnect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string camera = cmbCamera.SelectedItem as string;
            //根据 cmbCamera.selectedItem 中的值找到相应的机型，注意漏洞机型的处理,没有必要先去掉漏洞
            var result = lstDevice.Where(o => o.NoteName == camera).FirstOrDefault();
            if (result == null)
            {
                return;
            }
            var drone = cmbDrone.SelectedItem as SupportDrone;
            if (drone == null)
            {
                MyMessageBox.Show(this.FindResource("notSelectDroneModel") as string, "提示");
                return;
            }
            // Example: same model but a different drone gives Changed true, so the drone is stored
            // on the lstDevice entry and that entry becomes Config.TargetDevice. When both are
            // equal, Config is left as it is.
            Changed = Config.TargetDevice.Model != result.Model || Config.TargetDevice.SelectedDrone.Model != drone.Model;
            if (Changed)
            {
                result.SelectedDrone = drone;
                Config.TargetDevice = result;
            }
            Log.Info(string.Format("设置:{0},{1}", result.Model, drone.Model));
            // DiskInit has to follow the new Device so the tiles point at its drives; it throws
            // for a device type it does not know.
            DeviceManager.Init();
            Device = DeviceManager.Device;
            DiskInit();
            Task.Run(() =>
            {
                RefreshDeviceState();
            });


        }

        /// <summary>
        /// A connected or connecting device is disconnected and the page reset. A failed disconnect
        /// shows the returned message and leaves the page unchanged. Any other state except
        /// Disconnected, such as an upgrade in progress, is refused with a message. An already
        /// disconnected device does nothing.
        /// </summary>
        private void btnDisConnect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Device == null)
            {
                return;
            }
            if (Device.State == DeviceState.Connected || Device.State == DeviceState.Connecting)
            {
                Log.Info("断开连接");
                string msg;
                if (!Device.Disconnect(out msg))
                {
                    MyMessageBox.Show(string.Format("{0}\r\n{1}", this.FindResource("disconnectFailed"), msg), "提示");
                    return;
                }
                Reset();
            }
            else if (Device.State != DeviceState.Disconnected)
            {
                MyMessageBox.Show(this.FindResource("cannotDisconnect") as string, "提示");
            }
        }

        /// <summary>
        /// Reinitialises the camera's disks after two confirmations. It then rebuilds files with
        /// Repair, copies the backed-up GPS folders back, reconnects and records the time. Nothing
        /// runs while the main window reports work in progress. The 2.5 s and 1 s delays are
        /// awaited, so the UI stays responsive while the steps still run in order.
        /// </summary>
        private async void btnInitCamera_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Device == null)
            {
                return;
            }
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("程序运行中..", "提示");
                return;
            }
            if (Device.State == DeviceState.Connected || Device.State == DeviceState.Connecting)
            {
                Log.Info("相机初始化");
                string errormsg = "";
                if (MyMessageBox.ShowYesNo(this.FindResource("InitCameraTip") as string, this.FindResource("warn") as string) &&
                    MyMessageBox.ShowYesNo(this.FindResource("InitCameraTip2") as string, this.FindResource("warn") as string))
                {
                    // InitDisk reports trouble only through errormsg. A non-empty message gets the
                    // error text appended; otherwise the finish text is used. Either one is shown
                    // at the end.
                    Device.InitDisk(out errormsg);
                    if (!String.IsNullOrEmpty(errormsg))
                    {
                        errormsg = errormsg + this.FindResource("InitCameraError") as string;
                    }
                    else
                    {
                        errormsg = errormsg + this.FindResource("InitCameraFinish") as string;
                    }
                }
                else
                {
                    return;
                }
                //结束进度，休眠2.5s
                await Task.Delay(2500);
                //重新生成文件
                await Task.Run(() =>
                {
                    Device.Repair();
                });
                await Task.Delay(1000);
                //复制GPS备份的文件到GPS盘
                if (Device.GPS.IsConnected)
                {
                    await Task.Run(() =>
                    {
                        // The backup lives under other\CopyGps in the current directory. Its
                        // cameraInfo and SYSTEM folders are copied onto the GPS drive's matching
                        // folders.
                        var bakPath = Directory.GetCurrentDirectory() + "\\other\\CopyGps";
                        var cameraInfo = Path.Combine(bakPath, "cameraInfo");
                        var system = Path.Combine(bakPath, "SYSTEM");
                        if (!FolderIOHelper.CopyDirectory(cameraInfo, Device.GPS.cameraInfoPath, true,"") ||
                        !FolderIOHelper.CopyDirectory(system, Device.GPS.systemPath, true, ""))
                        {
                            // A failed copy shows a message on the UI thread and returns from the
                            // task before the delete at the end, so the backup folder is kept.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                return MyMessageBox.Show("从备份目录复制数据到GPS时出现异常", "提示");
                            });
                            return;
                        }
                        else
                        {
                            //增加app外挂压栈，目前泰坦机型需要
                            if (Device.Offset.AppFolderInDirection)
                            {
                                // For devices whose Offset sets AppFolderInDirection, each
                                // per-direction file found in the backup cameraInfo is copied into
                                // an app folder on the matching camera drive. The names depend on
                                // Config.Language. A direction with no file, or no drive, is
                                // skipped.
                                string FrontName = "q.opt";
                                string BackName = "h.opt";
                                string LeftName = "z.opt";
                                string RightName = "y.opt";
                                string DownName = "x.opt";
                                if (Config.Language == SollaDex.Language.English)
                                {
                                    FrontName = "Front.opt";
                                    BackName = "Back.opt";
                                    LeftName = "Left.opt";
                                    RightName = "Right.opt";
                                    DownName = "Down.opt";
                                }
                                if (File.Exists(cameraInfo + "\\" + FrontName))
                                {
                                    if (Device.FrontCamera.DriveInfo != null)
                                    {
                                        if (!Directory.Exists(Device.FrontCamera.DriveInfo.Name + "app"))
                                        {
                                            Directory.CreateDirectory(Device.FrontCamera.DriveInfo.Name + "app");
                                        }
                                        File.Copy(cameraInfo + "\\" + FrontName, Device.FrontCamera.DriveInfo.Name + "app\\" + FrontName, true);
                                    }
                                }
                                if (File.Exists(cameraInfo + "\\" + RightName))
                                {
                                    if (Device.RightCamera.DriveInfo != null)
                                    {
                                        if (!Directory.Exists(Device.RightCamera.DriveInfo.Name + "app"))
                                        {
                                            Directory.CreateDirectory(Device.RightCamera.DriveInfo.Name + "app");
                                        }
                                        File.Copy(cameraInfo + "\\" + RightName, Device.RightCamera.DriveInfo.Name + "app\\" + RightName, true);
                                    }
                                }
                                if (File.Exists(cameraInfo + "\\" + DownName))
                                {
                                    if (Device.DownCamera.DriveInfo != null)
                                    {
                                        if (!Directory.Exists(Device.DownCamera.DriveInfo.Name + "app"))
                                        {
                                            Directory.CreateDirectory(Device.DownCamera.DriveInfo.Name + "app");
                                        }
                                        File.Copy(cameraInfo + "\\" + DownName, Device.DownCamera.DriveInfo.Name + "app\\" + DownName, true);
                                    }
                                }
                                if (File.Exists(cameraInfo + "\\" + BackName))
                                {
                                    if (Device.BackCamera.DriveInfo != null)
                                    {
                                        if (!Directory.Exists(Device.BackCamera.DriveInfo.Name + "app"))
                                        {
                                            Directory.CreateDirectory(Device.BackCamera.DriveInfo.Name + "app");
                                        }
                                        File.Copy(cameraInfo + "\\" + BackName, Device.BackCamera.DriveInfo.Name + "app\\" + BackName, true);
                                    }
                                }
                                if (File.Exists(cameraInfo + "\\" + LeftName))
                                {
                                    if (Device.LeftCamera.DriveInfo != null)
                                    {
                                        if (!Directory.Exists(Device.LeftCamera.DriveInfo.Name + "app"))
                                        {
                                            Directory.CreateDirectory(Device.LeftCamera.DriveInfo.Name + "app");
                                        }
                                        File.Copy(cameraInfo + "\\" + LeftName, Device.LeftCamera.DriveInfo.Name + "app\\" + LeftName, true);
                                    }
                                }
                            }
                        }
                        // Reached only when both folder copies succeeded.
                        FolderIOHelper.DeleteDirectory(bakPath);
                    });
                }
                Log.Info(errormsg);
                MyMessageBox.Show(errormsg, "提示");
                // Reconnecting rebuilds the page. InitTime records this initialisation for the
                // 48-hour check in ShutterInit.
                this.btnConnect_MouseDown(null, null);
                Config.InitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        /// <summary>
        /// Shows the state grid that matches Config.TargetDevice.Type and binds its tiles to the
        /// device's drives. Normal gets six tiles (five cameras and GPS), SingleCamera gets down
        /// camera and GPS, NoGPS gets five cameras. stateControls is replaced with exactly those
        /// tiles. The layout comes from Config, while CameraInit and ShutterInit use
        /// Device.Offset.Type.
        /// </summary>
        private void DiskInit()
        {
            switch (Config.TargetDevice.Type)
            {
                case DeviceType.Normal:
                    {
                        grdNormalState.Visibility = Visibility.Visible;
                        grdNoGPSState.Visibility = Visibility.Hidden;
                        grdSingleCameraState.Visibility = Visibility.Hidden;
                        stateFront.Device = Device.FrontCamera;
                        stateBack.Device = Device.BackCamera;
                        stateLeft.Device = Device.LeftCamera;
                        stateRight.Device = Device.RightCamera;
                        stateDown.Device = Device.DownCamera;
                        stateGps.Device = Device.GPS;
                        stateControls = new List<DiskStateControl> { stateFront, stateBack, stateLeft, stateRight, stateDown, stateGps };
                        break;
                    }
                case DeviceType.SingleCamera:
                    {
                        grdSingleCameraState.Visibility = Visibility.Visible;
                        grdNormalState.Visibility = Visibility.Hidden;
                        grdNoGPSState.Visibility = Visibility.Hidden;
                        stateDown2.Device = Device.DownCamera;
                        stateGps2.Device = Device.GPS;
                        stateControls = new List<DiskStateControl> { stateDown2, stateGps2 };
                        break;
                    }
                case DeviceType.NoGPS:
                    {
                        grdNoGPSState.Visibility = Visibility.Visible;
                        grdNormalState.Visibility = Visibility.Hidden;
                        grdSingleCameraState.Visibility = Visibility.Hidden;
                        stateFront3.Device = Device.FrontCamera;
                        stateBack3.Device = Device.BackCamera;
                        stateLeft3.Device = Device.LeftCamera;
                        stateRight3.Device = Device.RightCamera;
                        stateDown3.Device = Device.DownCamera;
                        stateControls = new List<DiskStateControl> { stateFront3, stateBack3, stateLeft3, stateRight3, stateDown3 };
                        break;
                    }
                default:
                    // Any other type throws here, and btnConnect_MouseDown and the arrival branch
                    // of DeviceChanged call this without catching.
                    throw new NotImplementedException("不支持的设备型号");
            }
            this.RefreshDiskState();
        }

        public void RefreshDiskState()
        {
            stateControls.ForEach(x => x.Refresh());
        }
        /// <summary>
        /// 每次连接不论重新连接还是刷新状态，都让机型状态强制为迅拓机型
        /// </summary>
        /// <param name="connect"></param>
        public void CheckDeviceModel(bool connect)
        {
            //第一次连接清空配置文件，以后的连接不清空配置文件
            if (connect)
            {
                // Only on a first connection: a camera reporting the one model tested here gets a
                // SelectModelWindow, and a confirmed choice is written into cameraInfo\basic.xml
                // on the GPS drive. Invoke runs the dialog on the UI thread, so this can be called
                // from a worker.
                if (Device.BasicInfo.Model == DeviceModel.PSDK102S)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        var dialog = new SelectModelWindow();
                        var result = dialog.ShowDialog();
                        if (result == true)
                        {
                            Device.BasicInfo.EditModel(Path.Combine(Device.GPS.Path, "cameraInfo\\basic.xml"), dialog.Result);
                        }
                    });
                }
                // If the selected target and the detected model differ, a warning names both. The
                // exception is a detected DEFAULT model, where the method returns without a
                // message.
                if (Config.TargetDevice.Model != Device.BasicInfo.Model)
                {
                    if (Device.BasicInfo.Model == DeviceModel.DEFAULT)
                    {
                        return;
                    }
                    this.Dispatcher.Invoke(() =>
                        {
                            MyMessageBox.Show(string.Format(this.FindResource("cameraModelWrong") as string, Config.TargetDevice.Model.ToName(), Device.BasicInfo.Model.ToName()), this.FindResource("warning") as string);
                        });
                }
            }
        }
        #region 升级固件
        /// <summary>
        /// Camera firmware upgrade. The UI switches to progress mode and Device.State becomes
        /// Upgrade before the worker starts; the finally block sets it back to Connected on every
        /// exit. The target version is parsed from txtLastFirm, which FirmwareInit always fills
        /// with a parsable version ("0.0.0" when none was found).
        /// </summary>
        private void btnUpdateFirm_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("开始升级固件");
            Device.State = DeviceState.Upgrade;
            btnDownloadFirm.Visibility = Visibility.Hidden;
            btnUpdateFirm.Visibility = Visibility.Hidden;
            btnUpdateCloud.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgFail.Visibility = Visibility.Hidden;
            imgDone.Visibility = Visibility.Hidden;
            txtStatus.Content = this.FindResource("prepareStart") as string;
            prgUpgrade.Maximum = 1;
            prgUpgrade.Value = 0;
            grdProgress.Visibility = Visibility.Visible;
            var lastVersion = new Version(txtLastFirm.Content.ToString());
            var filePath = Path.Combine(Directory.GetCurrentDirectory(), "other\\SHAREFIRMWARE.zip");
            string filePath2 = filePath.Replace(Path.GetFileName(filePath), Path.GetFileNameWithoutExtension(filePath));
            // Root folders of the five camera drives, taken on the UI thread. A drive with no
            // DriveInfo becomes an empty string and is skipped when copying.
            var firmDirPath = new List<string>(){Device.LeftCamera.DriveInfo?.Name ?? "",
                Device.RightCamera.DriveInfo?.Name ?? "", Device.FrontCamera.DriveInfo?.Name ?? "",
                Device.BackCamera.DriveInfo?.Name ?? "",
                Device.DownCamera.DriveInfo?.Name ?? ""};
            Task.Run(() =>
            {
                try
                {
                    var service = ShareClient.NewDownloadService();
                    //获取下载固件的型号
                    string model = "";
                    // Model string sent to the server. The two port variants map to one base name.
                    // Any other model uses its enum name with "_" changed to "-" and uppercased.
                    // Then "-" and the device type are appended, so an enum member X_1 on a Normal
                    // device gives "X-1-Normal". The model tested next also gets "-" plus
                    // Device.Version.
                    if (Device.BasicInfo.Model == DeviceModel.PSDK102S单卡口 || Device.BasicInfo.Model == DeviceModel.PSDK102S双卡口)
                    {
                        model = "PSDK102S";
                    }
                    else
                    {
                        model = Device.BasicInfo.Model.ToString().Replace('_', '-').ToUpper();
                    }
                    model = model + "-" + Device.Offset.Type.ToString();
                    //3.3新增需求，PSDK102SV3的版本号要加进去，增加到后面
                    if (!string.IsNullOrEmpty(Device.Version) && Device.BasicInfo.Model == DeviceModel.PSDK102SV3)
                    {
                        model = model + "-" + Device.Version;
                    }
                    // PrepareDownload3 returns the file length and the expected hash. The service
                    // then yields blocks from Download until one reports IsEnd.
                    var param = new PrepareDownloadParam3 { Type = DownloadType.Firmware, Model = model,Version= lastVersion };
                    var pdResult = service.PrepareDownload3(param);
                    if (!pdResult.Result)
                    {
                        Log.Error($"下载固件失败");
                        Log.Error(pdResult.Message);
                        UpgradeFail($"{this.FindResource("downloadFirmwareFailed")}, {pdResult.Message}");
                        Device.State = DeviceState.Connected;
                        return;
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        // The bar's maximum becomes the byte length, and after each block its
                        // value is set to the bytes written so far.
                        prgUpgrade.Maximum = pdResult.Length;
                        txtStatus.Content = this.FindResource("downloading") as string;
                    });
                    //下载压缩固件包后自动解压
                    if (File.Exists(filePath))
                    {
                        // Any earlier package is removed before the new one is written.
                        File.Delete(filePath);
                    }
                    byte[] hash;
                    using (var file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        while (true)
                        {
                            var block = service.Download();
                            if (block.IsEnd)
                            {
                                break;
                            }
                            file.Write(block.Content, 0, block.Length);
                            this.Dispatcher.Invoke(() => prgUpgrade.Value = file.Length);
                        }
                        file.Flush();
                        // After flushing, the file is rewound so the MD5 covers it from the first
                        // byte. The hash is then compared byte by byte with the server's; a
                        // mismatch deletes the file and fails the upgrade.
                        file.Seek(0, SeekOrigin.Begin);
                        hash = System.Security.Cryptography.MD5.Create().ComputeHash(file);
                    }
                    if (!Enumerable.SequenceEqual(hash, pdResult.Hash))
                    {
                        File.Delete(filePath);
                        Log.Error($"下载固件失败");
                        Log.Error($"哈希校验错误");
                        UpgradeFail(this.FindResource("downloadFirmwareFailed") as string);
                        Device.State = DeviceState.Connected;
                        return;
                    }
                    string errorMsg = "";
                    // Unpacks to a folder named like the zip without its extension,
                    // other\SHAREFIRMWARE. Every top-level file there is then copied to the root
                    // of each camera drive, replacing files of the same name.
                    var unpress = ZipHelper.UnZipFile(filePath, filePath2, out errorMsg);
                    DirectoryInfo dir = new DirectoryInfo(filePath2);
                    var files = dir.GetFiles();
                    foreach (string path in firmDirPath)
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            foreach (var item in files)
                            {
                                var dist = path + item.Name;
                                if (File.Exists(dist))
                                {
                                    File.Delete(dist);
                                }
                                File.Copy(item.FullName, dist);
                            }
                        }
                    }
                    // Short pause, then UpfirmSuccess, whose message tells the user the camera
                    // applies the firmware when powered on with its storage installed.
                    System.Threading.Thread.Sleep(500);
                    UpfirmSuccess();
                }
                catch (Exception ex)
                {
                    // Any exception deletes the partial download and shows the generic upgrade
                    // error. Copies already made to camera drives stay where they are.
                    Log.Exception(ex);
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception ee)
                        {
                            Log.Exception(ee);
                        }
                    }
                    this.Dispatcher.Invoke(() => imgDone.Visibility = Visibility.Hidden);
                    UpgradeFail(this.FindResource("upgradeException") as string);
                }
                finally
                {
                    Device.State = DeviceState.Connected;
                }
            });
        }
        /// <summary>
        /// Master firmware upgrade. Download, progress and MD5 check work as for camera firmware,
        /// but the model string has no device-type suffix, the request type is Software with the
        /// version from txtLastCenter, and the single file other\SHARE.bin replaces
        /// SYSTEM\SHARE.bin on the GPS drive.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("开始升级固件");
            Device.State = DeviceState.Upgrade;
            btnDownloadFirm.Visibility = Visibility.Hidden;
            btnUpdateFirm.Visibility = Visibility.Hidden;
            btnUpdateCloud.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgFail.Visibility = Visibility.Hidden;
            imgDone.Visibility = Visibility.Hidden;
            txtStatus.Content = this.FindResource("prepareStart") as string;
            prgUpgrade.Maximum = 1;
            prgUpgrade.Value = 0;
            grdProgress.Visibility = Visibility.Visible;
            var lastVersion = new Version(txtLastCenter.Content.ToString());
            var filePath = Path.Combine(Directory.GetCurrentDirectory(), "other\\SHARE.bin");
            // The GPS drive's DriveInfo is read here on the UI thread, before the worker starts.
            var filePath2 = Device.GPS.DriveInfo.Name + "SYSTEM\\SHARE.bin";
            Task.Run(() =>
            {
                try
                {
                    var service = ShareClient.NewDownloadService();
                    //获取下载固件的型号
                    string model = "";
                    if (Device.BasicInfo.Model == DeviceModel.PSDK102S单卡口 || Device.BasicInfo.Model == DeviceModel.PSDK102S双卡口)
                    {
                        model = "PSDK102S";
                    }
                    else
                    {
                        model = Device.BasicInfo.Model.ToString().Replace('_', '-').ToUpper();
                    }
                    if (!string.IsNullOrEmpty(Device.Version) && Device.BasicInfo.Model == DeviceModel.PSDK102SV3)
                    {
                        model = model + "-" + Device.Version;
                    }
                    var param = new PrepareDownloadParam3 { Type = DownloadType.Software, Model = model,Version=lastVersion };
                    var pdResult = service.PrepareDownload3(param);
                    if (!pdResult.Result)
                    {
                        Log.Error($"下载固件失败");
                        Log.Error(pdResult.Message);
                        UpgradeFail($"{this.FindResource("downloadFirmwareFailed")}, {pdResult.Message}");
                        Device.State = DeviceState.Connected;
                        return;
                    }
                    this.Dispatcher.Invoke(() => prgUpgrade.Maximum = pdResult.Length);
                    //下载到缓存目录下
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    byte[] hash;
                    using (var file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        while (true)
                        {
                            var block = service.Download();
                            if (block.IsEnd)
                            {
                                break;
                            }
                            file.Write(block.Content, 0, block.Length);
                            this.Dispatcher.Invoke(() => prgUpgrade.Value = file.Length);
                        }
                        file.Flush();
                        file.Seek(0, SeekOrigin.Begin);
                        hash = System.Security.Cryptography.MD5.Create().ComputeHash(file);
                    }
                    if (!Enumerable.SequenceEqual(hash, pdResult.Hash))
                    {
                        File.Delete(filePath);
                        Log.Error($"下载固件失败");
                        Log.Error($"哈希校验错误");
                        UpgradeFail(this.FindResource("downloadFirmwareFailed") as string);
                        Device.State = DeviceState.Connected;
                        return;
                    }
                    File.Copy(filePath, filePath2, true);
                    System.Threading.Thread.Sleep(500);
                    // UpgradeSuccess closes with a different message from the camera and gimbal
                    // paths.
                    UpgradeSuccess();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception ee)
                        {
                            Log.Exception(ee);
                        }
                    }
                    // On failure the copy on the GPS drive is removed along with the local file,
                    // so a partly written SHARE.bin is not left there.
                    if (File.Exists(filePath2))
                    {
                        try
                        {
                            File.Delete(filePath2);
                        }
                        catch (Exception ee)
                        {
                            Log.Exception(ee);
                        }
                    }
                    this.Dispatcher.Invoke(() => imgDone.Visibility = Visibility.Hidden);
                    UpgradeFail(this.FindResource("upgradeException") as string);
                }
                finally
                {
                    Device.State = DeviceState.Connected;
                }
            });
        }
        /// <summary>
        /// Gimbal upgrade for two axes. Each axis downloads only when its current version label is
        /// lower than its latest one, using the model name plus "-PITCH" or "-YAW", and the file is
        /// copied to SYSTEM on the GPS drive. Example: pitch 1.0.0 current and 1.1.0 latest, with
        /// yaw 2.0.0 for both, downloads only PITCH.bin. If neither axis is older, nothing is
        /// downloaded and the success message still appears.
        /// </summary>
        private void btnUpdateCloud_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("开始升级云台");
            Device.State = DeviceState.Upgrade;
            btnDownloadFirm.Visibility = Visibility.Hidden;
            btnUpdateFirm.Visibility = Visibility.Hidden;
            btnUpdateCloud.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgFail.Visibility = Visibility.Hidden;
            imgDone.Visibility = Visibility.Hidden;
            txtStatus.Content = this.FindResource("prepareStart") as string;
            prgUpgrade.Maximum = 1;
            prgUpgrade.Value = 0;
            grdProgress.Visibility = Visibility.Visible;
            var lastVersionPitch = new Version(txtLastPitch.Content.ToString());
            var lastVersionYaw = new Version(txtLastYaw.Content.ToString());
            var currentVersionPitch = new Version(txtCurrentPitch.Content.ToString());
            var currentVersionYaw = new Version(txtCurrentYaw.Content.ToString());
            var pitchPath = Path.Combine(Directory.GetCurrentDirectory(), "other\\PITCH.bin");
            var yawPath = Path.Combine(Directory.GetCurrentDirectory(), "other\\YAW.bin");
            #region 获取固件信息
            var pitchPath1 = Device.GPS.DriveInfo.Name + "SYSTEM\\PITCH.bin";
            var yawPath1 = Device.GPS.DriveInfo.Name + "SYSTEM\\YAW.bin";
            Task.Run(() =>
            {
                try
                {
                    var service = ShareClient.NewDownloadService();
                    //获取下载固件的型号
                    string model = "";
                    // Version compares part by part, so 1.10.0 counts as newer than 1.9.0.
                    if (currentVersionPitch < lastVersionPitch)
                    {
                        //下载到缓存目录
                        //Pitch固件
                        if (Device.BasicInfo.Model == DeviceModel.PSDK102S单卡口 || Device.BasicInfo.Model == DeviceModel.PSDK102S双卡口)
                        {
                            model = "PSDK102S";
                        }
                        else
                        {
                            model = Device.BasicInfo.Model.ToString().Replace('_', '-').ToUpper();
                        }
                        model += "-PITCH";
                        //3.3新增需求，PSDK102SV3的版本号要加进去，增加到后面
                        if (!string.IsNullOrEmpty(Device.Version) && Device.BasicInfo.Model == DeviceModel.PSDK102SV3)
                        {
                            model = model + "-" + Device.Version;
                        }
                        var param = new PrepareDownloadParam3 { Type = DownloadType.Software, Model = model, Version = lastVersionPitch };
                        var pdResult = service.PrepareDownload3(param);
                        if (!pdResult.Result)
                        {
                            Log.Error($"下载固件失败");
                            Log.Error(pdResult.Message);
                            UpgradeFail($"{this.FindResource("downloadFirmwareFailed")}, {pdResult.Message}");
                            Device.State = DeviceState.Connected;
                            return;
                        }
                        this.Dispatcher.Invoke(() =>
                        {
                            prgUpgrade.Maximum = pdResult.Length;
                            txtStatus.Content = this.FindResource("downloading") as string;
                        });
                        if (File.Exists(pitchPath))
                        {
                            File.Delete(pitchPath);
                        }
                        byte[] hash;
                        using (var file = new FileStream(pitchPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            while (true)
                            {
                                var block = service.Download();
                                if (block.IsEnd)
                                {
                                    break;
                                }
                                file.Write(block.Content, 0, block.Length);
                                this.Dispatcher.Invoke(() => prgUpgrade.Value = file.Length);
                            }
                            file.Flush();
                            file.Seek(0, SeekOrigin.Begin);
                            hash = System.Security.Cryptography.MD5.Create().ComputeHash(file);
                        }
                        if (!Enumerable.SequenceEqual(hash, pdResult.Hash))
                        {
                            File.Delete(pitchPath);
                            Log.Error($"下载固件失败");
                            Log.Error($"哈希校验错误");
                            UpgradeFail(this.FindResource("downloadFirmwareFailed") as string);
                            Device.State = DeviceState.Connected;
                            return;
                        }
                        // The old file on the drive is deleted first, because File.Copy without
                        // overwrite throws when the target exists.
                        if (File.Exists(pitchPath1))
                        {
                            File.Delete(pitchPath1);
                        }
                        File.Copy(pitchPath, pitchPath1);
                    }
                    // Yaw runs after pitch, so a pitch failure returns before yaw is tried.
                    if (currentVersionYaw < lastVersionYaw)
                    {
                        if (Device.BasicInfo.Model == DeviceModel.PSDK102S单卡口 || Device.BasicInfo.Model == DeviceModel.PSDK102S双卡口)
                        {
                            model = "PSDK102S";
                        }
                        else
                        {
                            model = Device.BasicInfo.Model.ToString().Replace('_', '-').ToUpper();
                        }
                        //Yaw固件
                        model += "-YAW";
                        if (!string.IsNullOrEmpty(Device.Version) && Device.BasicInfo.Model == DeviceModel.PSDK102SV3)
                        {
                            model = model + "-" + Device.Version;
                        }
                        var param = new PrepareDownloadParam3 { Type = DownloadType.Software, Model = model, Version = lastVersionYaw };
                        var pdResult = service.PrepareDownload3(param);
                        if (!pdResult.Result)
                        {
                            Log.Error($"下载固件失败");
                            Log.Error(pdResult.Message);
                            UpgradeFail($"{this.FindResource("downloadFirmwareFailed")}, {pdResult.Message}");
                            Device.State = DeviceState.Connected;
                            return;
                        }
                        this.Dispatcher.Invoke(() =>
                        {
                            prgUpgrade.Maximum = pdResult.Length;
                            txtStatus.Content = this.FindResource("downloading") as string;
                        });
                        if (File.Exists(yawPath))
                        {
                            File.Delete(yawPath);
                        }
                        byte[] hash;
                        using (var file = new FileStream(yawPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            while (true)
                            {
                                var block = service.Download();
                                if (block.IsEnd)
                                {
                                    break;
                                }
                                file.Write(block.Content, 0, block.Length);
                                this.Dispatcher.Invoke(() => prgUpgrade.Value = file.Length);
                            }
                            file.Flush();
                            file.Seek(0, SeekOrigin.Begin);
                            hash = System.Security.Cryptography.MD5.Create().ComputeHash(file);
                        }
                        if (!Enumerable.SequenceEqual(hash, pdResult.Hash))
                        {
                            File.Delete(yawPath);
                            Log.Error($"下载固件失败");
                            Log.Error($"哈希校验错误");
                            UpgradeFail(this.FindResource("downloadFirmwareFailed") as string);
                            Device.State = DeviceState.Connected;
                            return;
                        }
                        if (File.Exists(yawPath1))
                        {
                            File.Delete(yawPath1);
                        }
                        File.Copy(yawPath, yawPath1);
                    }
                    System.Threading.Thread.Sleep(500);
                    UpfirmSuccess();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    // A failure removes whichever local downloads exist. Files already copied to
                    // the GPS drive stay.
                    if (File.Exists(pitchPath))
                    {
                        try
                        {
                            File.Delete(pitchPath);
                        }
                        catch (Exception ee)
                        {
                            Log.Exception(ee);
                        }
                    }
                    if (File.Exists(yawPath))
                    {
                        try
                        {
                            File.Delete(yawPath);
                        }
                        catch (Exception ee)
                        {
                            Log.Exception(ee);
                        }
                    }
                    this.Dispatcher.Invoke(() => imgDone.Visibility = Visibility.Hidden);
                    UpgradeFail(this.FindResource("upgradeException") as string);
                }
                finally
                {
                    Device.State = DeviceState.Connected;
                }
            });
            #endregion
        }
        /// <summary>
        /// 初始化3个固件的版本信息，获取当前固件的版本信息，获取最新的版本信息
        /// </summary>
        private void FirmwareInit()
        {
            // Resets the upgrade panel to idle and runs four device checks: master (CheckUpgrade),
            // camera firmware (CheckUpfirm), gimbal pitch and gimbal yaw. A button appears only
            // when its check reports an update. Each latest version goes into a label that the
            // upgrade handlers later parse, and a null version becomes "0.0.0" so that parse
            // always succeeds. A message then lists the master and camera updates found; gimbal
            // updates do not trigger it.
            bool allowUpdateCamera = false; bool allowUpdateCenter = false;
            //1.重置按钮，显示检测升级中
            txtStatus.Content = this.FindResource("prepareStart") as string;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Collapsed;
            imgFail.Visibility = Visibility.Collapsed;
            prgUpgrade.Maximum = 1;
            prgUpgrade.Value = 0;
            // Puts back the normal bar colour that UpgradeFail may have turned red.
            prgUpgrade.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));
            txtFirmwareTip.Visibility = Visibility.Hidden;
            btnDownloadFirm.Visibility = Visibility.Hidden;
            btnUpdateFirm.Visibility = Visibility.Hidden;
            btnUpdateCloud.Visibility = Visibility.Hidden;
            grdProgress.Visibility = Visibility.Hidden;
            //3.检查升级固件
            Version version;
            string msg;
            // A failed master check shows the device's message in txtFirmwareTip. A later
            // successful camera or gimbal check hides the tip again.
            if (!Device.CheckUpgrade(out version, out msg))
            {
                txtFirmwareTip.Text = msg;
                txtFirmwareTip.Visibility = Visibility.Visible;
                btnDownloadFirm.Visibility = Visibility.Hidden;
            }
            else
            {
                btnDownloadFirm.Visibility = Visibility.Visible;
                allowUpdateCenter = true;
            }
            txtCurrentCenter.Content = Device.CenterVersion.ToString();
            txtLastCenter.Content = version == null ? "0.0.0" : version.ToString();
            //检查更新相机固件
            //升级固件时Offset是从相机读取的
            Version version2;
            string msg2;
            if (!Device.CheckUpfirm(out version2, out msg2))
            {
                //这种情况下不允许升级固件
                btnUpdateFirm.Visibility = Visibility.Hidden;
            }
            else
            {
                btnUpdateFirm.Visibility = Visibility.Visible;
                txtFirmwareTip.Visibility = Visibility.Hidden;
                allowUpdateCamera = true;
            }
            txtCurrentFirm.Content = Device.FirmVersion.ToString();
            txtLastFirm.Content = version2 == null ? "0.0.0" : version2.ToString();
            //检查云台固件
            Version cloudVpitch; string cloudVmsgPitch;
            var resPitch = Device.CheckUpcloudPitch(out cloudVpitch, out cloudVmsgPitch);
            Version cloudVyaw; string cloudVmsgYaw;
            var resYaw = Device.CheckUpcloudYaw(out cloudVyaw, out cloudVmsgYaw);
            // One button serves both gimbal axes and is shown when either check succeeds.
            if (!resPitch && !resYaw)
            {
                btnUpdateCloud.Visibility = Visibility.Hidden;
            }
            else
            {
                btnUpdateCloud.Visibility = Visibility.Visible;
                txtFirmwareTip.Visibility = Visibility.Hidden;
            }
            txtCurrentPitch.Content = Device.PitchVersion.ToString();
            txtLastPitch.Content = cloudVpitch == null ? "0.0.0" : cloudVpitch.ToString();
            txtCurrentYaw.Content = Device.YawVersion.ToString();
            txtLastYaw.Content = cloudVyaw == null ? "0.0.0" : cloudVyaw.ToString();
            gdFirmware.Visibility = Visibility.Visible;
            // Example: only the camera check succeeded, so the text names camera firmware alone.
            // Whether the Chinese or English text is shown depends on Config.Language.
            if (allowUpdateCamera || allowUpdateCenter)
            {
                string info = "检测到{0}有可用更新，请点击对应下载按钮完成更新";
                string infoEn = "New";
                if (allowUpdateCamera && allowUpdateCenter)
                {
                    info = string.Format(info, "【相机固件】 【主控固件】");
                    infoEn = infoEn + $" \"Camera Firmware\" and \"Master Firmware\" are detected, please click  corresponding \"Download\" button to upgrade";
                }
                else if (allowUpdateCamera && !allowUpdateCenter)
                {
                    info = string.Format(info, "【相机固件】");
                    infoEn = infoEn + $" \"Camera Firmware\" is detected, please click  corresponding \"Download\" button to upgrade";
                }
                else if (!allowUpdateCamera && allowUpdateCenter)
                {
                    info = string.Format(info, "【主控固件】");
                    infoEn = infoEn + $" \"Master Firmware\" is detected, please click  corresponding \"Download\" button to upgrade";
                }
                MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? info : infoEn, "提示");
            }
        }
        /// <summary>
        /// Shows the failure icon, turns the bar red and sets the message. Dispatcher.Invoke lets
        /// the download workers call it. It does not touch Device.State; the callers restore that.
        /// </summary>
        private void UpgradeFail(string msg)
        {
            this.Dispatcher.Invoke(() =>
            {
                imgDoing.Visibility = Visibility.Hidden;
                imgFail.Visibility = Visibility.Visible;
                prgUpgrade.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                txtStatus.Content = msg;
            });
            Log.Info("升级固件失败");
        }
        /// <summary>
        /// Closing step for the master firmware path, with the resource message.
        /// </summary>
        private void UpgradeSuccess()
        {
            this.Dispatcher.Invoke(() =>
            {
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                txtStatus.Content = this.FindResource("upgradeFinished") as string;
                MyMessageBox.Show(this.FindResource("checkUpgradeTip5") as string, "提示");
            });
            Log.Info("升级固件完成");
        }
        /// <summary>
        /// Closing step for the camera and gimbal paths; its message depends on Config.Language.
        /// </summary>
        private void UpfirmSuccess()
        {
            this.Dispatcher.Invoke(() =>
            {
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                txtStatus.Content = this.FindResource("upgradeFinished") as string;
                MyMessageBox.Show(Config.Language == SollaDex.Language.English ? "Please install all storage devices to the camera, power on, and the firmware upgrade is possible" : "请将所有存储设备安装至相机，相机通电开机，相机即可进行固件升级。", "提示");
            });
            Log.Info("升级固件完成");
        }
        #endregion
        #region 镜头参数
        /// <summary>
        /// Shows the lens download button and tip when CheckCameraInfo returns false, and loads
        /// each camera's dewarp data into the five lens controls. Visible tabs follow
        /// Device.Offset.Type: all five for Normal and NoGPS, only the down tab for SingleCamera.
        /// Any other type leaves the tabs as they were. It runs again after a lens download so the
        /// new data appears.
        /// </summary>
        private void CameraInit()
        {
            string msg;
            if (!Device.CheckCameraInfo(out msg))
            {
                btnDownloadCamInfo.Visibility = Visibility.Visible;
                txtCameraTip.Visibility = Visibility.Visible;
            }
            else
            {
                btnDownloadCamInfo.Visibility = Visibility.Hidden;
                txtCameraTip.Visibility = Visibility.Hidden;
            }
            gdLens.Visibility = Visibility.Visible;
            this.Dispatcher.Invoke(() =>
            {
                ciFront.Set(Device.FrontCamera.DewarpInfo, false);
                ciBack.Set(Device.BackCamera.DewarpInfo, false);
                ciLeft.Set(Device.LeftCamera.DewarpInfo, false);
                ciRight.Set(Device.RightCamera.DewarpInfo, false);
                ciDown.Set(Device.DownCamera.DewarpInfo, false);
            });
            switch (Device.Offset.Type)
            {
                case DeviceType.Normal:
                case DeviceType.NoGPS:
                    {
                        tiFrontDewarp.Visibility = Visibility.Visible;
                        tiBackDewarp.Visibility = Visibility.Visible;
                        tiLeftDewarp.Visibility = Visibility.Visible;
                        tiRightDewarp.Visibility = Visibility.Visible;
                        tiDownDewarp.Visibility = Visibility.Visible;
                        tabLens.SelectedIndex = 0;
                        break;
                    }
                case DeviceType.SingleCamera:
                    {
                        tiFrontDewarp.Visibility = Visibility.Hidden;
                        tiBackDewarp.Visibility = Visibility.Hidden;
                        tiLeftDewarp.Visibility = Visibility.Hidden;
                        tiRightDewarp.Visibility = Visibility.Hidden;
                        tiDownDewarp.Visibility = Visibility.Visible;
                        tabLens.SelectedItem = tiDownDewarp;
                        break;
                    }
            }
        }
        /// <summary>
        /// Runs Device.Repair on a worker thread behind the main window's waiting view, only for
        /// repair sources in the same list Reset uses. res stays empty on success; an exception
        /// sets it to the failure text plus the exception message. The waiting view is hidden in
        /// every case before the result is shown.
        /// </summary>
        private async void btnRepairCamera_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Device == null || Device.Offset == null)
            {
                return;
            }
            //修复播键问题需要额外修复的机型
            var resultModels = new List<string> { "a7r4", "share100","share200","share201","share202","a6000" };
            if (!resultModels.Contains(Device.Offset.RepairSource))
            {
                MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? "不需要修复" : "No-need  Fix", "提示");

                return;
            }
            string model = Device.Offset.Model.ToName();
            string res = "";
            try
            {
                Main.Instance.ShowWaitingView();
                res = await Task.Run(() =>
                {
                    device.Repair();
                    return "";
                });
            }
            catch (Exception ex)
            {
                Log.Error($"btnRepairCamera_MouseDown error, {ex.Message}\n{ex.StackTrace}");
                res = (Config.Language == SollaDex.Language.Chinese ? "修复失败" : "Repair Failed") + ", " + ex.Message;
            }
            finally
            {
                Main.Instance.HideWaitingView();
            }
            if (!string.IsNullOrEmpty(res))
            {
                MyMessageBox.Show(res, "提示");
            }
            else
            {
                MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? "修复完成" : "Repair Completed", "提示");
            }
        }
        /// <summary>
        /// 在线下载镜头参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownloadCamInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Tries the server only when it is unavailable and Config.ConnectServer is set. With
            // ConnectServer off, the download goes ahead without this check.
            if (!ShareClient.Available && Config.ConnectServer)
            {
                ShareClient.TryConnect();
                if (!ShareClient.Available)
                {
                    MyMessageBox.Show(this.FindResource("unableConnectServer") as string, "提示");
                    return;
                }
            }
            // Server model name: the two port variants use the base model's display name, then
            // spaces are removed and the result is uppercased. The serial number comes from txtSN,
            // which AutoGetSN filled from share.info.
            string model = Device.Offset.Model.ToName();
            if (model == DeviceModel.PSDK102S单卡口.ToName() || model == DeviceModel.PSDK102S双卡口.ToName())
            {
                model = DeviceModel.PSDK102S.ToName();
            }
            model = model.Replace(" ", "").ToUpper();
            string sn = txtSN.Text.ToString();
            // The button stays disabled while downloading; the finally block re-enables it on the
            // UI thread whatever the outcome.
            btnDownloadCamInfo.IsEnabled = false;
            txtDownloadCamInfo.Text = this.FindResource("downloading") as string;
            Task.Run(() =>
            {
                try
                {
                    if (Download(model, sn, out string msg))
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // After success the lens panel is refreshed and the flight data
                            // generated again.
                            this.CameraInit();
                            Device.FlightManager.GenerateFlight();
                            MyMessageBox.Show(this.FindResource("downloadComplete") as string, "提示");
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            Log.Warn("下载信息失败, " + model + "|" + sn + "|" + msg);
                            MyMessageBox.Show($"{this.FindResource("downloadFail")}", "提示");
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("下载信息异常, " + model + "|" + sn + "|" + ex.Message + "\n" + ex.StackTrace);
                    MyMessageBox.Show($"{this.FindResource("downloadException")}", "提示");

                }
                finally
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        txtDownloadCamInfo.Text = this.FindResource("downloadInfo") as string;
                        btnDownloadCamInfo.IsEnabled = true;
                    });
                }
            });
        }
        /// <summary>
        /// Downloads the lens package for a model and serial number and checks its MD5. It unpacks
        /// the package under other\download_info\&lt;sn&gt; and copies the files to cameraInfo on
        /// the GPS drive, plus per-direction files to the camera drives for AppFolderInDirection
        /// devices. Returns false with the server message or a hash error; other failures throw to
        /// the caller, which logs them. An empty serial number gives a zip named ".zip".
        /// </summary>
        private bool Download(string model, string sn, out string msg)
        {
            var service = ShareClient.NewDownloadService();
            var param = new PrepareDownloadParam2() { Type = DownloadType.Lense, Model = model, SN = sn };
            var pdResult = service.PrepareDownload2(param);
            if (!pdResult.Result)
            {
                msg = pdResult.Message;
                return false;
            }
            var othDir = Path.Combine(Directory.GetCurrentDirectory(), "other\\download_info");
            if (!Directory.Exists(othDir))
            {
                Directory.CreateDirectory(othDir);
            }
            var zipPath = Path.Combine(othDir, sn + ".zip");
            // Written block by block until the service reports IsEnd, then rewound so the hash
            // covers the whole file.
            var file = new FileStream(zipPath, FileMode.Create, FileAccess.ReadWrite);
            while (true)
            {
                var block = service.Download();
                if (block.IsEnd)
                {
                    break;
                }
                file.Write(block.Content, 0, block.Length);
            }
            file.Flush();
            file.Seek(0, SeekOrigin.Begin);
            var hash = System.Security.Cryptography.MD5.Create().ComputeHash(file);
            file.Close();
            if (!Enumerable.SequenceEqual(hash, pdResult.Hash))
            {
                msg = this.FindResource("downloadFileError") as string;
                File.Delete(zipPath);
                return false;
            }
            // Extracts with UTF-8 as the alternate encoding, overwriting files left by an earlier
            // download for the same serial number.
            var zip = Ionic.Zip.ZipFile.Read(zipPath);
            var unzipDir = Path.Combine(othDir, sn);
            zip.AlternateEncoding = Encoding.UTF8;
            zip.ExtractAll(unzipDir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            var gps = Path.Combine(Device.GPS.DriveInfo.Name, "cameraInfo");
            if (!Directory.Exists(gps))
            {
                Directory.CreateDirectory(gps);
            }
            var directoryInfo = new DirectoryInfo(unzipDir);
            foreach (var fileInfo in directoryInfo.GetFiles())
            {
                // Each name is turned back into CP437 bytes and decoded with the system default
                // code page. If copying under that name throws, the file is copied under its
                // extracted name. Names made only of ASCII characters come out the same either
                // way.
                byte[] bytes = Encoding.GetEncoding("CP437").GetBytes(fileInfo.Name);
                string name = "";
                name = Encoding.Default.GetString(bytes);
                string destPath = Path.Combine(gps, name);
                try
                {
                    fileInfo.CopyTo(destPath, true);
                }
                catch (Exception)
                {
                    destPath = Path.Combine(gps, fileInfo.Name);
                    fileInfo.CopyTo(destPath, true);
                }
            }
            // File names depend on Config.Language, as in camera initialisation. A missing camera
            // DriveInfo throws inside this try and is only logged, so the download still reports
            // success.
            if (Device.Offset.AppFolderInDirection)
            {
                try
                {
                    string FrontName = Config.Language == SollaDex.Language.English ? "Front.opt" : "q.opt";
                    string RightName = Config.Language == SollaDex.Language.English ? "Right.opt" : "y.opt";
                    string DownName = Config.Language == SollaDex.Language.English ? "Down.opt" : "x.opt";
                    string BackName = Config.Language == SollaDex.Language.English ? "Back.opt" : "h.opt";
                    string LeftName = Config.Language == SollaDex.Language.English ? "Left.opt" : "z.opt";
                    if (File.Exists(unzipDir + "\\" + FrontName))
                    {
                        string _name = Path.Combine(Device.FrontCamera.DriveInfo.Name, "app");
                        if (!Directory.Exists(_name))
                        {
                            Directory.CreateDirectory(_name);
                        }
                        File.Copy(unzipDir + "\\" + FrontName, Device.FrontCamera.DriveInfo.Name + "app\\" + FrontName, true);
                    }
                    if (File.Exists(unzipDir + "\\" + RightName))
                    {
                        string _name = Path.Combine(Device.RightCamera.DriveInfo.Name, "app");
                        if (!Directory.Exists(_name))
                        {
                            Directory.CreateDirectory(_name);
                        }
                        File.Copy(unzipDir + "\\" + RightName, Device.RightCamera.DriveInfo.Name + "app\\" + RightName, true);
                    }
                    if (File.Exists(unzipDir + "\\" + DownName))
                    {
                        string _name = Path.Combine(Device.DownCamera.DriveInfo.Name, "app");
                        if (!Directory.Exists(_name))
                        {
                            Directory.CreateDirectory(_name);
                        }
                        File.Copy(unzipDir + "\\" + DownName, Device.DownCamera.DriveInfo.Name + "app\\" + DownName, true);
                    }
                    if (File.Exists(unzipDir + "\\" + BackName))
                    {
                        string _name = Path.Combine(Device.BackCamera.DriveInfo.Name, "app");
                        if (!Directory.Exists(_name))
                        {
                            Directory.CreateDirectory(_name);
                        }
                        File.Copy(unzipDir + "\\" + BackName, Device.BackCamera.DriveInfo.Name + "app\\" + BackName, true);
                    }
                    if (File.Exists(unzipDir + "\\" + LeftName))
                    {
                        string _name = Path.Combine(Device.LeftCamera.DriveInfo.Name, "app");
                        if (!Directory.Exists(_name))
                        {
                            Directory.CreateDirectory(_name);
                        }
                        File.Copy(unzipDir + "\\" + LeftName, Device.LeftCamera.DriveInfo.Name + "app\\" + LeftName, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("复制畸变到视角盘出错," + ex.Message + "||" + ex.StackTrace);
                }
            }
            // Refreshes the device's details before returning success; the caller then runs
            // CameraInit.
            Device.GetDeviceDetail();
            msg = this.FindResource("downloadComplete") as string;
            return true;
        }
        #endregion
        #region 快门检测
        /// <summary>
        /// Shows the shutter count as a bar 250 wide. Normal and NoGPS devices take the count from
        /// ShutterDic's None entry, falling back to the down camera's status. SingleCamera uses the
        /// down camera alone. With no source the count is 0.
        /// </summary>
        private void ShutterInit()
        {
            gdShutter.Visibility = Visibility.Visible;
            txtStatus1.Visibility = Visibility.Collapsed;
            txtStatus2.Visibility = Visibility.Collapsed;
            txtStatus3.Visibility = Visibility.Collapsed;
            pnlCover.Width = 250;
            #region 从字典中获取快门数量
            int shutterCount = 0;
            switch (Device.Offset.Type)
            {
                case DeviceType.Normal:
                case DeviceType.NoGPS:
                    if (Device.ShutterDic != null && Device.ShutterDic.Count > 0 && Device.ShutterDic.Keys.Contains(CameraDirection.None))
                    {
                        shutterCount = Device.ShutterDic[CameraDirection.None];
                    }
                    else if (Device.DownCamera.Status.shutter.HasValue)
                    {
                        shutterCount = Device.DownCamera.Status.shutter.Value;
                    }
                    break;
                case DeviceType.SingleCamera:
                    if (Device.DownCamera.Status.shutter.HasValue)
                    {
                        shutterCount = Device.DownCamera.Status.shutter.Value;
                    }
                    break;
            }
            #endregion
            lblShutter.Content = shutterCount;
            // Each model group divides the count by its rated maximum and scales to 250, capped at
            // 250. Example: 150000 shots on a 200000 maximum gives (int)(0.75 × 250) = 187. A
            // model in no group keeps width 250, so its bar shows full.
            int width = 250;
            switch (Device.Offset.Model)
            {
                #region 新型号
                case DeviceModel.SHARE102SPROV2:
                case DeviceModel.SHARELYA1:
                    {
                        var max = 150000.0;
                        width = (int)(shutterCount / max * 250);
                        if (width >= 250) width = 250;
                    }
                    break;
                case DeviceModel.PSDK102SV3:
                case DeviceModel.QX1PRO:
                case DeviceModel.SHARE203SPRO:
                case DeviceModel.SHARE304SPRO:
                case DeviceModel.SHARE4500X:
                case DeviceModel.SHARE6100X:
                case DeviceModel.QX_20PRO:
                case DeviceModel.QX_30PRO:
                case DeviceModel.SHARE2600SDK:
                case DeviceModel.SHARE4500SDK:
                case DeviceModel.SHARE6100SDK:
                case DeviceModel.SHARELYF2PRO:
                case DeviceModel.SHARELYF3PRO:
                case DeviceModel.ATL102SV3:
                case DeviceModel.SHARE303SPROV2:
                case DeviceModel.SHARE202SPROV2_1:
                case DeviceModel.SHARE102SPROV2_1:
                    {
                        var max = 500000.0;
                        width = (int)(shutterCount / max * 250);
                        if (width >= 250) width = 250;
                    }
                    break;
                case DeviceModel.SHARE102SSDK:
                case DeviceModel.PSDK102S:
                case DeviceModel.PSDK102S单卡口:
                case DeviceModel.PSDK102S_O2:
                case DeviceModel.PSDK102S双卡口:
                case DeviceModel.PSDK102S_V2:
                case DeviceModel.SHARE102S:
                case DeviceModel.SHARE102SV3:
                case DeviceModel.SHARE102SPRO:
                case DeviceModel.SHARE104S_A:
                case DeviceModel.SHARE104S_B:
                case DeviceModel.QX1PLUS:
                    {
                        // This group also sets an attention text above 120000 and a stronger one
                        // above 160000, each with the two figures shown. Counts up to 120000 add
                        // no text.
                        var max = 200000.00;
                        var attention1 = 120000;
                        var attention2 = 160000;
                        width = (int)(shutterCount / max * 250);
                        if (width >= 250) width = 250;
                        if (shutterCount > attention1 && shutterCount <= attention2)
                        {
                            txtAttention.Text = string.Format(this.FindResource("shutterAttention") as string, "12", "1.3");
                        }
                        else if (shutterCount > attention2)
                        {
                            txtAttention.Text = string.Format(this.FindResource("shutterAttention") as string, "16", "1.5");
                        }
                    }
                    break;
                #endregion
                #region 之前型号
                case DeviceModel.SHARE100MPRO:
                case DeviceModel.SHARE100MPRO_2023:
                case DeviceModel.PSDK103S:
                case DeviceModel.SHARE202SPRO:
                case DeviceModel.SHARE202SPROV2:
                case DeviceModel.TTA202S:
                case DeviceModel.SHARE303SPRO:
                case DeviceModel.SHARE4200:
                case DeviceModel.SHARE6100:
                case DeviceModel.SHARE6100X_PORT:
                case DeviceModel.SHARE6100PLUS:
                case DeviceModel.SHARE6100PRO:
                case DeviceModel.SHARELYF2:
                case DeviceModel.SHARELYM1:
                case DeviceModel.QX_6100PRO:
                case DeviceModel.QX_100MPRO:
                    {
                        // Same pattern with a 100000 maximum and thresholds at 60000 and 80000;
                        // above 80000 the second attention resource is used.
                        var max = 100000.00;
                        int attention1 = 60000;
                        int attention2 = 80000;
                        width = (int)(shutterCount / max * 250);
                        if (width >= 250) width = 250;
                        if (shutterCount > attention1 && shutterCount <= attention2)
                        {
                            txtAttention.Text = string.Format(this.FindResource("shutterAttention") as string, "6", "1.3");
                        }
                        else if (shutterCount > attention2)
                        {
                            txtAttention.Text = string.Format(this.FindResource("shutterAttention2") as string, "8", "1.8");
                        }
                        //其中PSDK103S采用的标准是6、1.3 和 8、1.5
                        if (Device.Offset.Model == DeviceModel.PSDK103S)
                        {
                            // For this model the upper tier's 1.8 is replaced with 1.5; the lower
                            // tier gets the same text again.
                            if (shutterCount > attention1 && shutterCount <= attention2)
                            {
                                txtAttention.Text = string.Format(this.FindResource("shutterAttention") as string, "6", "1.3");
                            }
                            else if (shutterCount > attention2)
                            {
                                txtAttention.Text = string.Format(this.FindResource("shutterAttention2") as string, "8", "1.5");
                            }
                        }
                    }
                    break;
                #endregion
            }
            // The tip box is hidden only when there is no attention text.
            if (string.IsNullOrEmpty(txtAttention.Text)) gbTip.Visibility = Visibility.Hidden;

            // pnlCover covers the unused part of the bar; with width 187 it is 63 wide.
            pnlCover.Width = 250 - width;
            ShowStatus(width, shutterCount.ToString());

            // The debris reminder looks at where the count falls within each 40000-shot step. The
            // count divided by 40000 is formatted with two decimals and its fraction kept; it
            // fires in the last or first tenth of a step, e.g. 78000 gives 1.95 and 80000 gives
            // 2.00. It shows when no initialisation time is recorded or it is over 48 hours old.
            // An unparsable time counts as now, so then it stays silent.
            if (shutterCount > 4000)
            {
                //尝试获取相机初始化时间,新增提示快门值用的72h,和镜头清洗后的72h间隔
                DateTime _InitTime;
                if (!DateTime.TryParse(Config.InitTime, out _InitTime))
                {
                    _InitTime = DateTime.Now;
                }
                var time = (DateTime.Now - _InitTime).TotalHours;
                var shutter = (shutterCount / 40000.0).ToString("f2");//每40000步快门值增加1且进入下一个10万
                var shutter2 = Convert.ToDouble("0" + shutter.Substring(shutter.IndexOf(".")));
                if (shutter2 >= 0.9 && shutter2 < 1 || shutter2 >= 0 && shutter2 < 0.1)//电子门后帘档位，POP机型暂不确定
                {
                    if (string.IsNullOrEmpty(Config.InitTime) || time > 48)
                    {
                        MyMessageBox.Show(this.FindResource("ResidualDebrisCamera") as string, "提示");
                    }
                }
            }
        }
        /// <summary>
        /// Shows one of three status texts by thirds of the 250 width: up to about 83.3 the first,
        /// up to about 166.7 the second, above that the third. ShutterInit collapses all three
        /// first, so only one ends up visible. Example: width 187 shows the third.
        /// </summary>
        private void ShowStatus(double width, string shutterCount)
        {
            if (width <= 250 / 3.0)
            {
                txtStatus1.Visibility = Visibility.Visible;

                return;
            }
            if (width > 250 / 3.0 && width <= 250 / 3.0 * 2)
            {
                txtStatus2.Visibility = Visibility.Visible;
                return;
            }
            txtStatus3.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
