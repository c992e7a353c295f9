/*
 * Hosts the application's main window, which shows the connected device's per-drive status,
 * switches the central frame between content pages and runs device-level actions such as
 * disconnecting and initialising cameras. Window_Loaded picks the status layout for the configured
 * device type, creates the pages and hooks Windows device-change messages. Each USB plug or unplug
 * message funnels into RefreshDeviceState, which reconnects on a worker thread and then runs Reset
 * on the UI thread. Reset rebuilds the status view and returns to the manage page. When the device
 * is connected, it also raises upgrade, camera-info and shutter tips. The static Device and
 * IsWorking gate which navigation and actions are allowed at any moment.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RoutePlanningLib;
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.Helper;
using SollaDex.UI;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;

namespace SollaDex
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Windows message sent to the top-level window when hardware is added or removed;
        /// DeviceChanged filters on it.
        /// </summary>
        public const Int32 WM_DEVICECHANGE = 0x0219; //设备改变 
        /// <summary>
        /// wParam value of WM_DEVICECHANGE meaning a device has arrived; one of the two values that
        /// trigger a refresh.
        /// </summary>
        public const int DBT_DEVICEARRIVAL = 0x8000; // 设备插入
        /// <summary>
        /// wParam value of WM_DEVICECHANGE meaning a device has been fully removed; the other value
        /// that triggers a refresh.
        /// </summary>
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004; // 设备拔出 

        /// <summary>
        /// Status controls for the layout chosen in Window_Loaded: six for Normal, five for NoGPS,
        /// two for SingleCamera. Stays null until Window_Loaded runs, so RefreshDiskState and Reset
        /// depend on that having happened.
        /// </summary>
        List<UI.Control.DiskStateControl> stateControls;
        /// <summary>
        /// Manage page built over the real device, with no second device.
        /// </summary>
        DeviceContentPage deviceContentPage;
        /// <summary>
        /// Page for the local-management entry. It is built over a VirtualDevice, with the real
        /// device passed as its second argument.
        /// </summary>
        DeviceContentPage deviceContentPage2;
        /// <summary>
        /// The page shown by the image-management entry.
        /// </summary>
        LocalImagePage localKmlPage;
        UpgradeFirmwarePage upgradeFirmwarePage;
        /// <summary>
        /// Created lazily the first time the camera-info entry is opened, then reused.
        /// </summary>
        CameraInfoPage cameraInfoPage;
        /// <summary>
        /// Created in Window_Loaded but never navigated to here; the cloud entry opens a web page
        /// instead.
        /// </summary>
        CloudPPKPage cloudPPKPage;

        /// <summary>
        /// Set in the constructor so other code can reach the single main window.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        /// <summary>
        /// Raised by the Ctrl+Alt+Shift+S shortcut in Window_KeyDown; subscribers decide what it
        /// does.
        /// </summary>
        public event Action ActionKeyS;

        /// <summary>
        /// Filled from DeviceManager.Device in Window_Loaded; every handler below reads it without
        /// a null check, so they assume loading has finished.
        /// </summary>
        public static Device.IDevice Device { get; set; }
        /// <summary>
        /// While true, most navigation and copy/init actions return immediately; it is set outside
        /// this file.
        /// </summary>
        public bool IsWorking { get; set; }

        public MainWindow()
        {
            Log.Info("初始化主窗口");
            Instance = this;
            this.InitializeComponent();
            // Caps the window's size at the desktop work area plus 14 pixels in each direction.
            this.MaxWidth = SystemParameters.WorkArea.Width + 14;
            this.MaxHeight = SystemParameters.WorkArea.Height + 14;
            var v = Config.Version;
            txtVersion.Text = v.ToString();
            //禁用Alt+←
            System.Windows.Input.NavigationCommands.BrowseBack.InputGestures.Clear();
            // Runs before loading so the title and info area already match the language and
            // version line.
            VersionMangement();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Info("载入主窗口");

            // The model text is only filled in when a target model is configured. A drone name is
            // appended only when a real drone is selected, so "NotUsed" and "OTHER" add nothing.
            if (Config.TargetDevice.Model != DeviceModel.DEFAULT)
            {
                txtSetModel.Text = "for " + Config.TargetDevice.NoteName;
                if (Config.TargetDevice.SelectedDrone.Model != DroneModel.NotUsed && Config.TargetDevice.SelectedDrone.Model != DroneModel.OTHER)
                {
                    txtSetModel.Text += " & " + Config.TargetDevice.SelectedDrone.Name;
                }
            }

            // DeviceManager must be initialised before its Device is read; the switch below then
            // wires that device's drives to one of three status layouts.
            DeviceManager.Init();
            Device = DeviceManager.Device;
            switch (Config.TargetDevice.Type)
            {
                case DeviceType.Normal:
                    grdNormalState.Visibility = Visibility.Visible;
                    stateFront.Device = Device.FrontCamera;
                    stateBack.Device = Device.BackCamera;
                    stateLeft.Device = Device.LeftCamera;
                    stateRight.Device = Device.RightCamera;
                    stateDown.Device = Device.DownCamera;
                    stateGps.Device = Device.GPS;
                    // The list order has no effect on behaviour; RefreshDiskState refreshes every
                    // entry.
                    stateControls = new List<DiskStateControl>() { stateFront, stateBack, stateLeft, stateRight, stateDown, stateGps };
                    break;
                case DeviceType.NoGPS:
                    grdNoGPSState.Visibility = Visibility.Visible;
                    stateFront3.Device = Device.FrontCamera;
                    stateBack3.Device = Device.BackCamera;
                    stateLeft3.Device = Device.LeftCamera;
                    stateRight3.Device = Device.RightCamera;
                    stateDown3.Device = Device.DownCamera;
                    stateControls = new List<DiskStateControl>() { stateFront3, stateBack3, stateLeft3, stateRight3, stateDown3 };
                    break;
                case DeviceType.SingleCamera:
                    grdSingleCameraState.Visibility = Visibility.Visible;
                    stateDown2.Device = Device.DownCamera;
                    stateGps2.Device = Device.GPS;
                    stateControls = new List<DiskStateControl>() { stateDown2, stateGps2 };
                    break;
                default:
                    // Any other device type stops loading here, so a new type needs its own layout
                    // branch.
                    throw new NotImplementedException("不支持的设备型号");
            }
            stateControls.ForEach(x => x.Refresh());

            // CheckDeviceModel fires on each GPS drive state change, so a wrong model is caught as
            // soon as the GPS drive connects.
            Device.GPS.StateChangedEvent += CheckDeviceModel;

            deviceContentPage = new DeviceContentPage(Device, null);
            deviceContentPage2 = new DeviceContentPage(new VirtualDevice(), Device);
            localKmlPage = new LocalImagePage();
            upgradeFirmwarePage = new UpgradeFirmwarePage();
            cloudPPKPage = new CloudPPKPage();

            // The window handle only exists once the window is loaded. That is why the message
            // hook is added here rather than in the constructor, and why loading fails if no
            // handle is found.
            if (PresentationSource.FromVisual(this) is HwndSource hWndSource)
            {
                hWndSource.AddHook(DeviceChanged);//这行代码关联回调函数DeviceChanged，用于收集windows发过来的消息
            }
            else
            {
                throw new Exception("share exception 05090145");
            }
            Topmost = false;

            // Does the first connection attempt without waiting for a USB message, so a device
            // already plugged in is picked up at start-up.
            Task.Run(() => RefreshDeviceState());

            // The welcome window is shown after a 500 ms delay, marshalled back onto the UI thread
            // because ShowDialog must run there.
            Task.Run(() =>
            {
                if (Config.ShowWelcome)
                {
                    Thread.Sleep(500);
                    this.Dispatcher.Invoke(() =>
                    {
                        var res = new WelcomeWindow().ShowDialog();
                    });
                }
            });

            if (Config.Language == SollaDex.Language.Chinese)
            {
                Task.Run(() =>
                {
                    var path = "other\\upgrade_record.xml";
                    if (!File.Exists(path))
                    {
                        return;
                    }

                    var xml = XDocument.Load(path);
                    var first = xml.Root.Element("FirstOpen");
                    // FirstOpen acts as a one-shot flag. Once the notes have been handled it is
                    // written back as false, so they appear on one start only.
                    if (!Convert.ToBoolean(first.Value))
                    {
                        return;
                    }

                    var versionRecord = xml.Root.Elements("Record").Select(x => new { Version = new Version(x.Element("Version").Value), Content = x.Element("Content").Elements("p").Select(y => y.Value).ToList() }).ToList().Where(x => x.Version.ToString(3) == Config.Version.ToString(3)).ToList();
                    if (versionRecord.Count != 0)
                    {
                        // All paragraphs of all matching records are merged into one list and
                        // numbered from 1, one per line, such as "1. first\r\n2. second\r\n".
                        var record = versionRecord.SelectMany(x => x.Content).ToList();
                        string updateContent = "";
                        for (int i = 0; i < record.Count; i++)
                        {
                            updateContent += string.Format("{0}. {1}\r\n", i + 1, record[i]);
                        }

                        // The message box is delayed by one second and runs on the UI thread. The
                        // outer task does not wait for it, so the flag is saved straight away.
                        Task.Run(() =>
                        {
                            Task.Delay(1000).Wait();
                            this.Dispatcher.Invoke(() =>
                            {
                                var hehe = MessageBox.Show(updateContent, (string)FindResource("updateContent"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            });
                        });
                    }

                    // The flag is cleared even when no record matched the version.
                    first.Value = false.ToString();
                    xml.Save(path);
                });
            }
        }

        private void VersionMangement()
        {
            // The English build hides InfoGrid and keeps the default title, so the version-line
            // checks below only apply to other languages.
            if (Config.Language == SollaDex.Language.English)
            {
                InfoGrid.Visibility = Visibility.Collapsed;
                return;
            }

            // Each known version line sets its own title; only the second one also shows the cloud
            // entry. An unknown line keeps the title from the XAML.
            if (Config.VersionLine == "BRIREREL")
            {
                txtTitle.Text = "赛尔航测管家_大疆版";
            }
            else if (Config.VersionLine == "Mivalia")
            {
                txtTitle.Text = "赛尔航测管家_千寻版";
                lblCloudPPK.Visibility = Visibility.Visible;
            }
            else if (Config.VersionLine == "Inside")
            {
                txtTitle.Text = "赛尔航测管家_内部版";
            }
        }

        /// <summary>
        /// USB状态改变
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr DeviceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Every other window message passes through untouched, and handled is never set, so
            // WPF still processes them normally.
            if (msg == WM_DEVICECHANGE)  // handle the device change message only
            {
                int param = wParam.ToInt32();
                if (param == DBT_DEVICEARRIVAL || param == DBT_DEVICEREMOVECOMPLETE)
                {
                    // Arrival and removal both trigger the same full refresh. RefreshDeviceState
                    // returns at once, so the message loop is not blocked by reconnecting.
                    RefreshDeviceState();
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Makes sure only one reconnect-and-reset pass runs at a time.
        /// </summary>
        private readonly object refreshLock = new object();
        /// <summary>
        /// It is 1 while a refresh is waiting to start and 0 otherwise; it is only changed through
        /// Interlocked.
        /// </summary>
        private int refreshQueued;

        private void RefreshDeviceState()
        {
            // Merges bursts of device messages. If a refresh is already queued and has not yet
            // started, this call is dropped. Three rapid messages during a running refresh
            // therefore queue just one more pass.
            if (Interlocked.Exchange(ref refreshQueued, 1) == 1)
            {
                return;
            }

            Task.Run(() =>
            {
                lock (refreshLock)
                {
                    // The flag is cleared before TryConnect rather than after it. A device change
                    // that arrives during the connect attempt can then queue another pass instead
                    // of being lost.
                    Interlocked.Exchange(ref refreshQueued, 0);
                    Device.TryConnect();

                    // Reset touches controls, so it runs on the UI thread. Invoke waits for it
                    // while the lock is held, so two resets never overlap.
                    this.Dispatcher.Invoke(() =>
                    {
                        Reset();
                    });
                }
            });
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 快捷键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live key state instead of e.Key, so the modifiers and letter can be
            // pressed in any order. The letter checks come before Shift, so Ctrl+Alt+Shift+L still
            // opens the log.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    if (Keyboard.IsKeyDown(Key.L)) //打开日志
                    {
                        // Opens the log file at Log.LogPath in Notepad.
                        Process.Start("notepad.exe", Log.LogPath);
                    }
                    else if (Keyboard.IsKeyDown(Key.F)) //打开根目录
                    {
                        // Opens the process's current directory in Explorer, which is not always
                        // the folder of the executable.
                        Process.Start("explorer.exe", Directory.GetCurrentDirectory());
                    }
                    else if (Keyboard.IsKeyDown(Key.C)) //打开相机设置
                    {
                        var win = new CameraSettingWindow();
                        win.ShowDialog();
                    }
                    else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        if (Keyboard.IsKeyDown(Key.S))
                        {
                            ActionKeyS?.Invoke();
                        }
                    }
                }
            }
        }

        private void grdHeader_MouseMove(object sender, MouseEventArgs e)
        {
            // Lets the custom header act as a title bar; DragMove requires the left button to be
            // down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnToolBox_Click(object sender, RoutedEventArgs e)
        {
            // Starts the companion tool executable, found by relative name from the current
            // directory.
            var p = new Process { StartInfo = { FileName = "SollaDex.Tool.exe" } };
            p.Start();
        }

        private void btnFeedback_Click(object sender, RoutedEventArgs e)
        {
            var p = new FeedbackWindow();
            p.ShowDialog();
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // Settings can only be changed while the device is disconnected, connecting or
            // connected. In other states, such as copying or cleaning, the click does nothing.
            if (Device.State == DeviceState.Disconnected || Device.State == DeviceState.Connecting || Device.State == DeviceState.Connected)
            {
                ResetSetting();
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing is refused while the device is cleaning or copying; any other state goes to
            // a confirmation prompt.
            if (Device.State == DeviceState.Clean)
            {
                MessageBox.Show((string)FindResource("cameraIsCleaning"));
                return;
            }
            if (Device.State == DeviceState.Copy)
            {
                MessageBox.Show((string)FindResource("cameraIsCopying"));
                return;
            }
            var r = MessageBox.Show((string)FindResource("sureToClose"), (string)FindResource("shareDataManager"), MessageBoxButton.OKCancel);
            if (r == MessageBoxResult.OK)
            {
                Close();
            }
        }

        /// <summary>
        /// Rebuilds the whole view from the device's current state. It is called after every
        /// reconnect attempt and must run on the UI thread.
        /// </summary>
        public void Reset()
        {
            RefreshDiskState();

            deviceContentPage.Refresh();
            // Returns to the manage page. This is skipped when the device is busy or IsWorking is
            // set.
            lblManage_MouseDown(null, null);

            if (Device.State == DeviceState.Connected)
            {
                // Shows the resume-copy panel when a previous copy for this device is unfinished;
                // btnContinueCopy_Click and btnAbandonCopy_Click hide it again.
                if (ShareDB.HasUncompleteCopyTask(Device))
                {
                    pnlTip.Visibility = Visibility.Visible;
                }

                if (Device.CheckUpgrade(out var ver, out string tips))
                {
                    lblUpgradeTip.Visibility = Visibility.Visible;
                    MessageBox.Show((string)FindResource("firmwareUpgradeTip"));
                }
                else
                {
                    lblUpgradeTip.Visibility = Visibility.Hidden;
                }

                // A failed camera-info check shows lblInfoTip, which then suppresses the shutter
                // tip further down.
                if (!Device.CheckCameraInfo(out string error))
                {
                    lblInfoTip.Visibility = Visibility.Visible;
                    MessageBox.Show((string)FindResource("cameraInformationTip"));
                }
                else
                {
                    lblInfoTip.Visibility = Visibility.Hidden;
                }

                // This check only warns. The message depends on whether ShareClient reports the
                // server as reachable.
                if (Device.IsBackupDevice && !Device.AllowDecrept)
                {
                    if (!ShareClient.Available)
                    {
                        MessageBox.Show("连接不到服务器，无法正常使用售后备用机");
                    }
                    else
                    {
                        MessageBox.Show("此售后备用机未注册或已超过使用期限");
                    }
                }

                // Stays 0 when no shutter value is found, and 0 lies outside every warning range
                // below, so the tip is then hidden.
                int shutter = 0;
                switch (Device.Offset.Type)
                {
                    case DeviceType.Normal:
                    case DeviceType.NoGPS:
                        // For Normal and NoGPS devices, the shutter stored under
                        // CameraDirection.None comes first. The down camera's status is only used
                        // when the dictionary is null, empty or lacks that key.
                        if (Device.ShutterDic != null && Device.ShutterDic.Count > 0 && Device.ShutterDic.Keys.Contains(CameraDirection.None))
                        {
                            shutter = Device.ShutterDic[CameraDirection.None];
                        }
                        else
                        {
                            if (Device.DownCamera.Status.shutter.HasValue)
                            {
                                shutter = Device.DownCamera.Status.shutter.Value;
                            }
                        }
                        break;
                    case DeviceType.SingleCamera:
                        if (Device.DownCamera.Status.shutter.HasValue)
                        {
                            shutter = Device.DownCamera.Status.shutter.Value;
                        }
                        break;
                }

                switch (Device.Offset.Model)
                {
                    case DeviceModel.SHARE102SPRO:
                    case DeviceModel.SHARE102S:
                    case DeviceModel.QX1PLUS:
                    case DeviceModel.PSDK102S:
                    case DeviceModel.SHARE102SV3:
                    case DeviceModel.PSDK102SV3:
                    case DeviceModel.SHARE102SPROV2:
                    case DeviceModel.SHARE102SSDK:
                    case DeviceModel.PSDK102S双卡口:
                    case DeviceModel.SHARE104S_A:
                    case DeviceModel.SHARE104S_B:
                    case DeviceModel.PSDK102S_V2:
                    case DeviceModel.PSDK103S:
                    case DeviceModel.PSDK102S_O2:
                    case DeviceModel.PSDK102S单卡口:
                        // For this group the tip is shown for 100000–120000, 150000–170000, or
                        // 200000 and above. For example, 110000 shows the tip, while 130000 and
                        // 180000 hide it.
                        if ((shutter >= 100000 && shutter <= 120000) || (shutter >= 150000 && shutter <= 170000) || shutter >= 200000)
                        {
                            // The shutter tip yields to the camera-info tip, so at most one of the
                            // two is visible.
                            if (lblInfoTip.Visibility != Visibility.Visible)
                            {
                                lblShutterTip.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                lblShutterTip.Visibility = Visibility.Hidden;
                            }
                        }
                        else
                        {
                            lblShutterTip.Visibility = Visibility.Hidden;
                        }
                        break;
                    case DeviceModel.SHARE100MPRO:
                    case DeviceModel.SHARE202SPRO:
                    case DeviceModel.SHARE202SPROV2:
                    case DeviceModel.SHARE303SPRO:
                    case DeviceModel.SHARE4200:
                    case DeviceModel.SHARE6100:
                    case DeviceModel.SHARE6100X_PORT:
                    case DeviceModel.SHARE6100PLUS:
                    case DeviceModel.SHARE6100PRO:
                        // This group uses lower limits: 50000–70000, or 100000 and above. For
                        // example, 60000 shows the tip, while 80000 hides it.
                        if (shutter >= 50000 && shutter <= 70000 || shutter >= 100000)
                        {
                            if (lblInfoTip.Visibility != Visibility.Visible)
                            {
                                lblShutterTip.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                lblShutterTip.Visibility = Visibility.Hidden;
                            }
                        }
                        else
                        {
                            lblShutterTip.Visibility = Visibility.Hidden;
                        }
                        break;
                    default:
                        // Models in neither list leave lblShutterTip as it was.
                        break;
                }
            }
            else
            {
                // When not connected, both tips are collapsed, while lblShutterTip keeps its last
                // state.
                lblInfoTip.Visibility = Visibility.Collapsed;
                lblUpgradeTip.Visibility = Visibility.Collapsed;
            }

            // Runs on every reset, whether or not the device is connected.
            UpdateSolfWareHelper.CreateTxt(Device);
        }

        /// <summary>
        /// Handler for GPS state changes. It may be raised off the UI thread, so every dialog below
        /// goes through the Dispatcher. A disconnect event is ignored.
        /// </summary>
        public void CheckDeviceModel(bool connect)
        {
            if (!connect)
            {
                return;
            }

            // The generic model lets the user choose the exact model. That choice is written into
            // cameraInfo\basic.xml on the GPS drive, before the mismatch check below.
            if (Device.BasicInfo.Model == DeviceModel.PSDK102S)
            {
                this.Dispatcher.Invoke(() =>
                {
                    var w = new SelectModelWindow();
                    var res = w.ShowDialog();
                    if (res == true)
                    {
                        Device.BasicInfo.EditModel(Path.Combine(Device.GPS.Path, "cameraInfo\\basic.xml"), w.Result);
                    }
                });
            }

            // A mismatch between the configured model and the device model warns the user and
            // opens settings. A device that still reports DEFAULT is not treated as a mismatch.
            if (Config.TargetDevice.Model != Device.BasicInfo.Model)
            {
                if (Device.BasicInfo.Model == DeviceModel.DEFAULT)
                {
                    return;
                }

                this.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(string.Format((string)FindResource("cameraModelWrong"), Config.TargetDevice.Model.ToName(), Device.BasicInfo.Model.ToName()), (string)FindResource("warning"));
                    ResetSetting();
                });
            }
        }

        /// <summary>
        /// Opens the settings dialog. Only a confirmed dialog that reports Changed leads to the
        /// restart prompt.
        /// </summary>
        private void ResetSetting()
        {
            var w = new SettingWindow();
            var res = w.ShowDialog();
            if (res != null && res == true && w.Changed)
            {
                var r = MessageBox.Show((string)FindResource("rebootTip"), (string)FindResource("tip"), MessageBoxButton.YesNo);
                if (r == MessageBoxResult.Yes)
                {
                    // The config is saved before the window closes, and a new instance of the
                    // executing assembly is launched, so the new settings take effect on a fresh
                    // start.
                    Config.WriteConfig();
                    this.Close();
                    Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location);
                }
            }
        }

        /// <summary>
        /// Refreshes each status control in the active layout; stateControls must already have been
        /// set by Window_Loaded.
        /// </summary>
        public void RefreshDiskState()
        {
            stateControls.ForEach(x => x.Refresh());
        }

        /// <summary>
        /// Puts all six navigation entries back to light grey text and their "_w" icons. Each
        /// navigation handler then highlights its own entry in blue with the matching "_b" icon.
        /// </summary>
        void ResetLabel()
        {
            lblManage.Foreground = new SolidColorBrush(Color.FromRgb(238, 238, 238));
            imgManage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/manage_w.png", UriKind.Relative));
            lblLocal.Foreground = new SolidColorBrush(Color.FromRgb(238, 238, 238));
            imgLocal.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/local_w.png", UriKind.Relative));
            lblImageManagement.Foreground = new SolidColorBrush(Color.FromRgb(238, 238, 238));
            imgImageManagement.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/image_w.png", UriKind.Relative));
            lblUpgrade.Foreground = new SolidColorBrush(Color.FromRgb(238, 238, 238));
            imgUpgrade.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/upgrade_w.png", UriKind.Relative));
            lblInfo.Foreground = new SolidColorBrush(Color.FromRgb(238, 238, 238));
            imgInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/camera_info_w.png", UriKind.Relative));
            lblCloudPPK.Foreground = new SolidColorBrush(Color.FromRgb(238, 238, 238));
            imgCloudPPK.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/cloudppk_w.png", UriKind.Relative));
        }

        private void lblManage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The three content pages cannot be opened while the device is copying, cleaning or
            // upgrading, or while IsWorking is set. Reset and lblDisconnect_MouseDown call this
            // too, so they also fall under this rule.
            if (Device.State == DeviceState.Copy || Device.State == DeviceState.Clean || Device.State == DeviceState.Upgrade || IsWorking)
            {
                return;
            }

            Log.Info("相机管理");
            ResetLabel();
            lblManage.Foreground = new SolidColorBrush(Color.FromRgb(0, 200, 255));
            imgManage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/manage_b.png", UriKind.Relative));
            processFrame.Navigate(deviceContentPage);
        }

        private void lblLocal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Device.State == DeviceState.Copy || Device.State == DeviceState.Clean || Device.State == DeviceState.Upgrade || IsWorking)
            {
                return;
            }

            Log.Info("本地管理");
            ResetLabel();
            lblLocal.Foreground = new SolidColorBrush(Color.FromRgb(0, 200, 255));
            imgLocal.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/local_b.png", UriKind.Relative));
            // The local page is refreshed on every visit, while the manage page is only refreshed
            // by Reset and disconnect.
            deviceContentPage2.Refresh();
            processFrame.Navigate(deviceContentPage2);
        }

        private void lblImageManagement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Device.State == DeviceState.Copy || Device.State == DeviceState.Clean || Device.State == DeviceState.Upgrade || IsWorking)
            {
                return;
            }

            Log.Info("图片管理");
            ResetLabel();
            lblImageManagement.Foreground = new SolidColorBrush(Color.FromRgb(0, 200, 255));
            imgImageManagement.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/image_b.png", UriKind.Relative));
            processFrame.Navigate(localKmlPage);
        }

        private void lblUpgrade_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Firmware upgrade needs a fully connected device. Disconnected and connecting states
            // get a message, and any other state, such as copying, is ignored silently.
            if (IsWorking)
            {
                return;
            }

            if (Device.State == DeviceState.Disconnected)
            {
                MessageBox.Show((string)FindResource("connectDeviceFirstly"));
                return;
            }

            if (Device.State == DeviceState.Connecting)
            {
                MessageBox.Show((string)FindResource("deviceNotReady"));
                return;
            }

            if (Device.State != DeviceState.Connected)
            {
                return;
            }

            Log.Info("固件升级");
            ResetLabel();
            lblUpgrade.Foreground = new SolidColorBrush(Color.FromRgb(0, 200, 255));
            imgUpgrade.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/upgrade_b.png", UriKind.Relative));
            // Clears the upgrade page before each visit so that no state from a previous visit is
            // shown.
            upgradeFirmwarePage.Reset();
            processFrame.Navigate(upgradeFirmwarePage);
        }

        private void lblInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsWorking)
            {
                return;
            }

            if (Device.State == DeviceState.Disconnected)
            {
                MessageBox.Show((string)FindResource("connectDeviceFirstly"));
                return;
            }

            if (Device.State == DeviceState.Connecting)
            {
                MessageBox.Show((string)FindResource("deviceNotReady"));
                return;
            }

            if (Device.State != DeviceState.Connected)
            {
                return;
            }

            Log.Info("相机信息");
            ResetLabel();
            lblInfo.Foreground = new SolidColorBrush(Color.FromRgb(0, 200, 255));
            imgInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/camera_info_b.png", UriKind.Relative));
            // The page is built on the first visit, and Set reloads its data on every visit.
            if (cameraInfoPage == null)
            {
                cameraInfoPage = new CameraInfoPage();
            }
            cameraInfoPage.Set();
            processFrame.Navigate(cameraInfoPage);
        }

        private void lblCloudPPK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens an external web address through Process.Start and does not navigate
            // processFrame or change the highlighted entry.
            Process.Start("https://gppkdrone.my.qxwz.com/passport/?redirect=https%3A%2F%2Fgppkdrone.my.qxwz.com%2Fstark%2F%3Fredirect%3Dhttps%253A%252F%252Fgppkdrone.my.qxwz.com%252F");
        }

        private void btnContinueCopy_Click(object sender, RoutedEventArgs e)
        {
            if (IsWorking)
            {
                return;
            }

            pnlTip.Visibility = Visibility.Collapsed;

            // Returns null with a reason in emsg when no resumable task can be loaded; that reason
            // is shown to the user.
            var ctask = ShareDB.GetUncompleteCopyTask(Device, out var emsg);

            if (ctask == null)
            {
                System.Windows.MessageBox.Show(emsg);
                return;
            }

            Log.Info("继续拷贝");
            // The page is given its parent page and task before navigation. The task is loaded
            // from the database after navigation and before StartProcess begins copying.
            var page = new CopyProcessPage(Device, true);
            page.Reset();
            page.ParentPage = deviceContentPage;
            page.CopyTask = ctask;
            processFrame.Navigate(page);
            ctask.InitByDB();

            page.StartProcess();
        }

        private void btnAbandonCopy_Click(object sender, RoutedEventArgs e)
        {
            if (IsWorking)
            {
                return;
            }

            Log.Info("放弃继续拷贝");

            pnlTip.Visibility = Visibility.Collapsed;
            // Discards the unfinished copy so the resume panel has nothing to offer on the next
            // reset.
            ShareDB.AbandonCopyTask();
        }

        private void lblDisconnect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only connected or connecting devices can be disconnected. Busy states get a warning,
            // and an already disconnected device is left alone.
            if (Device.State == DeviceState.Connected || Device.State == DeviceState.Connecting)
            {
                Log.Info("断开连接");
                // On failure the reason from Disconnect is shown under the localized heading and
                // the view is left unchanged.
                if (!Device.Disconnect(out var c))
                {
                    MessageBox.Show($"{FindResource("disconnectFailed")}\r\n{c}");
                    return;
                }

                // On success the status, manage page and tips are reset here directly instead of
                // waiting for a USB message.
                RefreshDiskState();
                deviceContentPage.Refresh();
                lblManage_MouseDown(null, null);
                lblUpgradeTip.Visibility = Visibility.Hidden;
                lblInfoTip.Visibility = Visibility.Hidden;
            }
            else
            {
                if (Device.State != DeviceState.Disconnected)
                {
                    MessageBox.Show((string)FindResource("cannotDisconnect"));
                }
            }
        }

        private void lblInitCamera_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsWorking)
            {
                return;
            }

            if (Device.State == DeviceState.Connected || Device.State == DeviceState.Connecting)
            {
                Log.Info("相机初始化");

                // The disk is only initialised after two separate confirmations; cancelling either
                // one leaves the method without changes.
                string emsg = "";
                var r = MessageBox.Show((string)FindResource("InitCameraTip"), (string)FindResource("warn"), MessageBoxButton.OKCancel);
                if (r == MessageBoxResult.OK)
                {
                    var r2 = MessageBox.Show((string)FindResource("InitCameraTip2"), (string)FindResource("warn"), MessageBoxButton.OKCancel);
                    if (r2 == MessageBoxResult.OK)
                    {
                        Device.InitDisk(out emsg);
                        // An empty emsg from InitDisk counts as success; either way, a localized
                        // closing sentence is appended to it.
                        if (!string.IsNullOrEmpty(emsg))
                        {
                            emsg += (string)FindResource("InitCameraError");
                        }
                        else
                        {
                            emsg += (string)FindResource("InitCameraFinish");
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Waits one second on the UI thread before Repair runs.
                Thread.Sleep(1000);
                Device.Repair();

                if (Device.GPS.IsConnected)
                {
                    // Copies the cameraInfo and SYSTEM folders from other\CopyGps, overwriting,
                    // onto the GPS drive's matching paths, then deletes other\CopyGps. This only
                    // happens when the GPS drive is connected.
                    var path = Directory.GetCurrentDirectory() + "\\other\\CopyGps";
                    FolderIOHelper.CopyDirectory(Path.Combine(path, "cameraInfo"), Device.GPS.cameraInfoPath, true, "");
                    FolderIOHelper.CopyDirectory(Path.Combine(path, "SYSTEM"), Device.GPS.systemPath, true, "");
                    FolderIOHelper.DeleteDirectory(path);
                }

                Log.Info(emsg);
                MessageBox.Show(emsg);
                // Ends by disconnecting the device through the same handler as the disconnect
                // entry, which also resets the status view.
                lblDisconnect_MouseDown(null, null);
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reopens the welcome window on demand, whatever Config.ShowWelcome says.
            var w = new WelcomeWindow();
            w.ShowDialog();
        }
    }
}
