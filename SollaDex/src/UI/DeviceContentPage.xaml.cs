/*
 * Drives the WPF page for one device, where photos, lens distortion parameters and position files
 * are gathered and turned into a list of sorties that can then be renamed, copied, cleaned,
 * written with positions or exported. Photos go into each camera's image list in Device.Cameras,
 * distortion data into each camera's DewarpInfo, and position files into Device.GPS.POSFiles;
 * FlightManager.GenerateFlight then builds the sorties, and RefreshFlight rebuilds the tree from
 * Device.Flights. Plain-text position files pass through the shared posParser: ResetDataGrid
 * previews the first file, GetHeaderComboBox collects the header combos in column order, and
 * lblCreateFlight_MouseDown turns those combo choices into column mappings before rewriting the
 * files, so a preview must exist before a build. Long operations hand off to process pages reached
 * through NavigationService, and the generation start and finish events are marshalled to the UI
 * thread through the Dispatcher.
 */
using Microsoft.Win32;
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.FlightTask;
using SollaDex.Helper;
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.UI
{
    /// <summary>
    /// 设备内容页面
    /// </summary>
    public partial class DeviceContentPage : Page
    {
        #region 构造方法

        /// <summary>
        /// The optional realDevice is read only when the page is built for a virtual device, where
        /// it decides which camera model and drone are preselected; with no real device the first
        /// model and drone are taken.
        /// </summary>
        public DeviceContentPage(IDevice device, IDevice realDevice = null)
        {
            InitializeComponent();

            Device = device;
            RealDevice = realDevice;

            // Generation can run on a worker thread (the fast read path starts it inside
            // Task.Run), which is why both handlers below switch to the UI thread before touching
            // controls.
            Device.FlightManager.GenerateFlightStarted += GenerateFlightStarted;
            Device.FlightManager.GenerateFlightFinished += GenerateFlightFinished;

            // Tab visibility follows the device type: Normal and SingleCamera show only the sortie
            // tab, NoGPS also shows the distortion, photo and position tabs and opens on
            // distortion, and any other type stops construction with an exception.
            switch (device.Offset.Type)
            {
                case DeviceType.Normal:
                case DeviceType.SingleCamera:
                    tiBasic.Visibility = Visibility.Collapsed;
                    tiDewarp.Visibility = Visibility.Collapsed;
                    tiImage.Visibility = Visibility.Collapsed;
                    tiPOS.Visibility = Visibility.Collapsed;
                    tiFlight.Visibility = Visibility.Visible;
                    tcContent.SelectedItem = tiFlight;
                    break;
                case DeviceType.NoGPS:
                    tiBasic.Visibility = Visibility.Collapsed;
                    tiDewarp.Visibility = Visibility.Visible;
                    tiImage.Visibility = Visibility.Visible;
                    tiPOS.Visibility = Visibility.Visible;
                    tiFlight.Visibility = Visibility.Visible;
                    tcContent.SelectedItem = tiDewarp;
                    break;
                default:
                    throw new Exception("share exception 06051644");
            }

            // A virtual device shows every tab whatever its type, overriding the choice made
            // above; this is also the only case where the camera model combo is filled.
            if (device is VirtualDevice)
            {
                tiBasic.Visibility = Visibility.Visible;
                tiDewarp.Visibility = Visibility.Visible;
                tiImage.Visibility = Visibility.Visible;
                tiPOS.Visibility = Visibility.Visible;
                tiFlight.Visibility = Visibility.Visible;
                tcContent.SelectedItem = tiBasic;

                // The combo lists each supported device's note name in list order, so a combo
                // index is also an index into lstDevice, which the FindIndex below relies on.
                cboCameraModel.ItemsSource = lstDevice.Select(o => o.NoteName);
                if (RealDevice != null && RealDevice.Offset != null)
                {
                    // FindIndex returns -1 when the real device's name is not in the supported
                    // list, which leaves the combo unselected.
                    cboCameraModel.SelectedIndex = lstDevice.FindIndex(o => o.Name == RealDevice.Offset.Name);
                }
                else
                {
                    cboCameraModel.SelectedIndex = 0;
                }
            }

            // Virtual devices get the block export and position writing actions, while physical
            // devices get sortie cleaning and camera clearing instead; the two pairs are never
            // shown together.
            if (device is VirtualDevice)
            {
                lblCreateCCBlock.Visibility = Visibility.Visible;
                lblWritePOS.Visibility = Visibility.Visible;
                lblClean.Visibility = Visibility.Collapsed;
                lblClearCamera.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblCreateCCBlock.Visibility = Visibility.Collapsed;
                lblWritePOS.Visibility = Visibility.Collapsed;
                lblClean.Visibility = Visibility.Visible;
                lblClearCamera.Visibility = Visibility.Visible;
            }
            // Custom position input can re-show the POS tab for types that hid it above.
            if (device.Offset.AllowCustomPOS)
            {
                tiPOS.Visibility = Visibility.Visible;
            }

            //初始化pos页面参数
            txtIgnoreHead.TextChanged += TxtIgnoreHead_TextChanged;
            // Leaving the box normalises bad input to "0", and that assignment itself raises
            // TextChanged, so the preview is rebuilt with zero skipped lines.
            txtIgnoreHead.LostFocus += TxtIgnoreHead_LostFocus;
            // All four separator boxes send both check and uncheck to one handler, so any change
            // rebuilds the preview with the full current set from SplitChars.
            chkComma.Checked += ChkSplit_Checked;
            chkComma.Unchecked += ChkSplit_Checked;
            chkSemicolon.Checked += ChkSplit_Checked;
            chkSemicolon.Unchecked += ChkSplit_Checked;
            chkSpace.Checked += ChkSplit_Checked;
            chkSpace.Unchecked += ChkSplit_Checked;
            chkTab.Checked += ChkSplit_Checked;
            chkTab.Unchecked += ChkSplit_Checked;
            cboPOSType.SelectionChanged += CboPOSType_SelectionChanged;

            // Both position setting panels stay hidden until files are chosen;
            // btnReselectPOSFiles_Click decides which one to show.
            grdPOSSetting.Visibility = Visibility.Collapsed;
            grdCameraPOSFile.Visibility = Visibility.Collapsed;
            // Index 0 means every chosen file is parsed whole; index 1 means one file per camera
            // slot, filtered by camera code, as lblCreateFlight_MouseDown shows.
            cboPOSType.ItemsSource = new List<string>() { (string)FindResource("posType0"), (string)FindResource("posType1") };
            // This assignment raises CboPOSType_SelectionChanged, subscribed above, which keeps
            // the per-camera file grid collapsed for index 0.
            cboPOSType.SelectedIndex = 0;

            // The localized names replace the defaults but must keep the same order as
            // headerDefine, since index i of this list is the display name for key i of that one
            // in the duplicate and missing-column messages.
            headerSource = new List<string>() { (string)FindResource("number"),
                    (string)FindResource("group"), (string)FindResource("camera"),
                    (string)FindResource("lat"), (string)FindResource("lon"), (string)FindResource("absAlt"), (string)FindResource("rltAlt"),
                    (string)FindResource("pitch"), (string)FindResource("roll"), (string)FindResource("yaw"),
                    (string)FindResource("rtkFlag"), (string)FindResource("shotDate"), (string)FindResource("shotTime") };
        }

        #endregion

        #region 属性

        /// <summary>
        /// The device whose cameras, position files and sorties the whole page reads and edits.
        /// </summary>
        public IDevice Device { get; set; }

        public IDevice RealDevice { get; set; }

        /// <summary>
        /// Loaded once per page; the entries are shared objects, so a drone chosen on one entry
        /// stays set on it across later model switches.
        /// </summary>
        public List<SupportDevice> lstDevice { get; set; } = SupportDevice.GetSupportDeviceList();

        /// <summary>
        /// True only when every chosen file has the .mrk extension, compared without case.
        /// </summary>
        private bool isMarkFile;

        /// <summary>
        /// True only when every chosen file is .xls or .xlsx; when either flag is set the
        /// parsed-file panel is used instead of the column mapping panel.
        /// </summary>
        private bool isExcelFile;

        /// <summary>
        /// Display names for the header keys; these defaults are replaced by localized text in the
        /// constructor.
        /// </summary>
        private List<string> headerSource = new List<string>() { "编号", "组", "视角",
            "纬度", "经度", "绝对高度", "相对高度",
            "俯仰角", "横滚角", "航向角",
            "RTK状态", "拍摄日期", "拍摄时间" };

        /// <summary>
        /// Keys passed to posParser.SetIndex and GetIndex; a header combo item at index n (n of at
        /// least 1) stands for headerDefine[n-1], because each combo's first item is empty.
        /// </summary>
        private List<string> headerDefine = new List<string>() { "Id","Group","Camera",
            "Lat","Lon","AbsAlt","RltAlt",
            "Pitch","Roll","Yaw",
            "Q","Date","Time"};

        /// <summary>
        /// Folder of the first chosen file; the per-camera build rebuilds each path from this
        /// folder and a file name, so all chosen files are expected to sit in one folder.
        /// </summary>
        private string selectedDir = "";

        /// <summary>
        /// Full paths from the last accepted selection; an empty list makes ResetDataGrid return
        /// without parsing.
        /// </summary>
        private List<string> posFiles = new List<string>();

        /// <summary>
        /// One parser instance is shared by the preview, the header mapping and the flight build,
        /// so its separators, skipped line count and column mapping carry over from the preview
        /// into the build.
        /// </summary>
        private POSFileParser posParser = new POSFileParser();

        /// <summary>
        /// Header combos of dgPOS in display order, so position i in this list is column i of the
        /// parsed rows.
        /// </summary>
        private List<ComboBox> lstComboBox = new List<ComboBox>();

        /// <summary>
        /// Sortie detail tabs opened from the tree; RefreshFlight removes them all because their
        /// view models are rebuilt.
        /// </summary>
        private List<TabItem> tabItems = new List<TabItem>();

        #endregion

        #region 页面整体方法

        /// <summary>
        /// Reapplies per-direction tab visibility for the device type and empties every camera's
        /// photo list, redrawing each list so counts show zero; types other than the three handled
        /// keep their current visibility.
        /// </summary>
        public void Reset()
        {
            switch (Device.Offset.Type)
            {
                case DeviceType.SingleCamera:
                    tiFrontDewarp.Visibility = Visibility.Collapsed;
                    tiBackDewarp.Visibility = Visibility.Collapsed;
                    tiLeftDewarp.Visibility = Visibility.Collapsed;
                    tiRightDewarp.Visibility = Visibility.Collapsed;
                    tiFrontImage.Visibility = Visibility.Collapsed;
                    tiBackImage.Visibility = Visibility.Collapsed;
                    tiLeftImage.Visibility = Visibility.Collapsed;
                    tiRightImage.Visibility = Visibility.Collapsed;
                    // With a single camera only the down view remains, so it is selected to avoid
                    // leaving a hidden tab selected.
                    tcDewarp.SelectedItem = tiDownDewarp;
                    tcImage.SelectedItem = tiDownImage;
                    txtFointCount.Visibility = Visibility.Collapsed;
                    txtFrontImage.Visibility = Visibility.Collapsed;
                    txtBackCount.Visibility = Visibility.Collapsed;
                    txtBackImage.Visibility = Visibility.Collapsed;
                    txtLeftCount.Visibility = Visibility.Collapsed;
                    txtLeftImage.Visibility = Visibility.Collapsed;
                    txtRightCount.Visibility = Visibility.Collapsed;
                    txtRightImage.Visibility = Visibility.Collapsed;
                    break;
                case DeviceType.Normal:
                case DeviceType.NoGPS:
                    tiFrontDewarp.Visibility = Visibility.Visible;
                    tiBackDewarp.Visibility = Visibility.Visible;
                    tiLeftDewarp.Visibility = Visibility.Visible;
                    tiRightDewarp.Visibility = Visibility.Visible;
                    tiFrontImage.Visibility = Visibility.Visible;
                    tiBackImage.Visibility = Visibility.Visible;
                    tiLeftImage.Visibility = Visibility.Visible;
                    tiRightImage.Visibility = Visibility.Visible;
                    break;
            }
            //重置link照片列表
            Device.Cameras.ToList().ForEach(x =>
            {
                x.Value.Images.Clear();
                ResetCameraImage(x.Key);
            });
        }

        /// <summary>
        /// Only tabs currently visible are redrawn, while the sortie list is rebuilt every time.
        /// </summary>
        public void Refresh()
        {
            if (tiDewarp.Visibility == Visibility.Visible)
            {
                ResetDewarp();
            }
            if (tiImage.Visibility == Visibility.Visible)
            {
                ResetImagePanel();
            }
            if (tiPOS.Visibility == Visibility.Visible)
            {
                ResetPOSPanel();
            }
            RefreshFlight();
        }

        #endregion

        #region 事件

        private void cboCameraModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected note name is matched back to its supported device to get that model's
            // drone list.
            var noteName = cboCameraModel.SelectedItem as string;
            var value = lstDevice.Where(o => o.NoteName == noteName).FirstOrDefault();

            cboDroneModel.ItemsSource = value.Drones;
            if (RealDevice != null && RealDevice.Offset != null)
            {
                // With a real device the drone index is found by name in the real device's own
                // drone list, looking up its selected drone.
                cboDroneModel.SelectedIndex = RealDevice.Offset.Drones.FindIndex(o => o.Name == RealDevice.Offset.SelectedDrone.Name);
            }
            else
            {
                cboDroneModel.SelectedIndex = 0;
            }
            Log.Info("重新选择设备机型：" + value.Name);
        }

        private void cboDroneModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var noteName = cboCameraModel.SelectedItem as string;
            var deviceInfo = lstDevice.Where(o => o.NoteName == noteName).FirstOrDefault();
            // The chosen drone is stored on the shared lstDevice entry itself, so the offset
            // assigned below carries it.
            deviceInfo.SelectedDrone = cboDroneModel.SelectedItem as SupportDrone;
            // Picking only a camera model can briefly leave no drone selected; the offset is kept
            // until a drone is chosen.
            if (deviceInfo.SelectedDrone == null)//当只有设备型,没有选择飞机型号,此时不去指定offset
            {
                return;
            }
            // From here on, distortion defaults and sortie generation use this model and drone.
            Device.FlightManager.Offset = deviceInfo;
            //未获取过畸变参数就重新选择机型，则赋机型默认畸变参数
            Device.Cameras.Values.ToList().ForEach(x =>
            {
                // Parameters already read from a photo or file are kept; only unread ones take the
                // new model's defaults.
                if (!x.DewarpInfo.HasRead)
                {
                    x.DewarpInfo.Reset(Device.FlightManager.Offset, x.Direction);
                }
            });
            Log.Info("重新选择飞机机型：" + deviceInfo.SelectedDrone.Name);
            //重置畸变参数界面
            ResetDewarp();
            // Reset empties every camera's photo list, so photos have to be imported again after a
            // model change.
            Reset();
        }

        /// <summary>
        /// 快速读取畸变参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblFastRead_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Picks one folder, shares its JPG photos out to the cameras by file name, reads
            // distortion data from each camera's first photo, gathers the position text files and
            // then builds sorties in the background.
            Log.Info("快速读取");
            var dialog = new FolderSelectDialog();
            dialog.Title = FindResource("selectFolder") as string;
            if (!dialog.ShowDialog())
            {
                return;
            }
            var folder = dialog.FileName;

            // The search includes every subfolder of the chosen folder.
            var images = Directory.GetFiles(folder, "*.JPG", SearchOption.AllDirectories);
            Device.Cameras.ToList().ForEach(x =>
            {
                // Each camera takes the photos whose file name contains its direction
                // abbreviation, sorted by name; a file whose name contains two abbreviations lands
                // in both lists.
                var files = images.Where(y => Path.GetFileName(y).Contains(Camera.DirectionNameAbbr[x.Key])).
                    Select(y => new FileInfo(y)).OrderBy(y => y.Name);

                // The camera's list is replaced rather than added to, so a second fast read does
                // not duplicate photos.
                x.Value.Images.Clear();
                x.Value.Images.AddRange(files);
            });

            //后续过程不关心照片合法性，读取到照片就读取
            Device.Cameras.Values.ToList().ForEach(x =>
            {
                if (x.Images.Count != 0)
                {
                    // Distortion parameters are read only from the first photo of each camera.
                    var xmp = JpgTool.JpgFile.LoadFile(x.Images.First().FullName).Images[0].Xmp;
                    try
                    {
                        x.DewarpInfo.Read(xmp.Get(JpgTool.JpgXmp.nsShare, "ShareData"));
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("读取本地照片畸变参数异常");
                        Log.Warn(ex.Message);
                    }
                    // Forces collection after each full JPEG load to keep memory from growing
                    // while several large images are read.
                    GC.Collect();
                }
            });

            // Position text files are also collected from every subfolder and sorted by file name,
            // not by path.
            var files2 = Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories).Select(y => new FileInfo(y)).
                Where(y =>
                {
                    // Only text files whose name ends in an underscore-separated part exactly four
                    // characters long are taken as position files; for example a_b_0001.txt
                    // qualifies and a_b_01.txt does not.
                    var items = y.Name.Replace(y.Extension, "").Split('_');
                    if (items[items.Length - 1].Length == 4)
                    {
                        return true;
                    }
                    return false;
                }).OrderBy(y => y.Name);
            // Position files already listed on the device are discarded and replaced by the ones
            // just found.
            Device.GPS.POSFiles.Clear();
            Device.GPS.POSFiles.AddRange(files2);

            //自动拼接
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() => { tcContent.SelectedItem = tiFlight; });
                Device.FlightManager.GenerateFlight();
                this.Dispatcher.Invoke(() => { Refresh(); });
            });
        }

        /// <summary>
        /// 选择畸变参数目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectDewarpDir_Click(object sender, RoutedEventArgs e)
        {
            // Checks that the chosen folder has the needed .opt files, copies them into the
            // device's cameraInfo folder, asks the device for its details again and redraws the
            // distortion panels.
            Log.Info("选择畸变参数文件夹");
            var dialog = new FolderSelectDialog();
            dialog.Title = FindResource("selectDewarpDir") as string;
            if (!dialog.ShowDialog())
            {
                return;
            }
            var dir = dialog.FileName;
            // Only files directly in the folder are counted, not those in subfolders.
            if (Directory.GetFiles(dir).Length == 0)
            {
                MessageBox.Show("文件夹中没有文件，请检查!");
                return;
            }
            // Missing file names are joined with the separator, so two missing files give
            // "A.opt、B.opt" in the message.
            var lack = "";
            Camera.Directions.ForEach(x =>
            {
                // Single-camera devices need only the down-view file; the copy step below still
                // copies any other files that are present.
                if (Device.FlightManager.Offset.Type == DeviceType.SingleCamera && x != CameraDirection.Down)
                {
                    return;
                }
                var file = Camera.DirectionNameAbbr[x] + ".opt";
                if (!File.Exists(Path.Combine(dir, file)))
                {
                    if (lack != "")
                    {
                        lack += "、";
                    }
                    lack += file;
                }
            });
            if (lack != "")
            {
                MessageBox.Show(FindResource("dirLackDewarpFile") as string + lack);
                return;
            }
            // Copying runs only after every required file was found, so a partial set never
            // overwrites the device's files.
            Camera.Directions.ForEach(x =>
            {
                var file = Camera.DirectionNameAbbr[x] + ".opt";
                var sourceFile = Path.Combine(dir, file);
                var targetFile = Path.Combine(Device.GPS.Path, @"cameraInfo\" + file);
                if (File.Exists(sourceFile))
                {
                    // Existing files of the same name in the device folder are overwritten.
                    File.Copy(sourceFile, targetFile, true);
                }
            });
            Device.GetDeviceDetail();
            ResetDewarp();
        }

        /// <summary>
        /// 重置畸变参数文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResetDewarp_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the device's .opt files and puts every camera back on the current model's
            // default parameters.
            Log.Info("重置畸变参数文件夹");
            if (MessageBox.Show(FindResource("resetDewarpTip") as string, FindResource("tip") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }
            Camera.Directions.ForEach(x =>
            {
                var targetFile = Device.GPS.Path + @"\cameraInfo\" + Camera.DirectionNameAbbr[x] + ".opt";
                if (File.Exists(targetFile))
                {
                    try
                    {
                        // A failed delete is logged and the loop moves on to the next direction.
                        File.Delete(targetFile);
                    }
                    catch (Exception ex) { Log.Exception(ex); }
                }
            });

            // Unlike a drone change, this resets every camera, including those whose parameters
            // were already read.
            Device.Cameras.Values.ToList()
                .ForEach(x => x.DewarpInfo.Reset(Device.FlightManager.Offset, x.Direction));
            ResetDewarp();
        }

        /// <summary>
        /// Pushes each of the five cameras' distortion parameters into its matching panel, whatever
        /// the device type.
        /// </summary>
        private void ResetDewarp()
        {
            diFront.Set(Device.FrontCamera.DewarpInfo, true);
            diBack.Set(Device.BackCamera.DewarpInfo, true);
            diLeft.Set(Device.LeftCamera.DewarpInfo, true);
            diRight.Set(Device.RightCamera.DewarpInfo, true);
            diDown.Set(Device.DownCamera.DewarpInfo, true);
        }

        /// <summary>
        /// 拷贝images
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblCopyImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Asks for a target folder, then builds the copy task and hands it to a process page.
            Log.Info("拷贝相机所有照片");
            string path = "";
            while (true)
            {
                var dialog = new FolderSelectDialog();
                dialog.Title = FindResource("selectFolder") as string;
                if (!dialog.ShowDialog())
                {
                    return;
                }
                path = dialog.FileName;
                // Paths containing CJK ideographs are rejected and the folder dialog opens again
                // until a valid folder is picked or the dialog is cancelled.
                if (Regex.IsMatch(path, "[\u4e00-\u9fa5]"))
                {
                    MessageBox.Show(FindResource("cannotContainChinese") as string);
                    continue;
                }
                break;
            }
            // The task is initialised before the page gets it; the page is reset, navigated to and
            // only then started.
            var task = new CopyImageTask(Device)
            {
                CopyPath = path
            };
            task.Init();
            var page = new CopyImageProcessPage(Device)
            {
                CopyTask = task,
                ParentPage = this
            };
            page.Reset();
            NavigationService.Navigate(page);
            page.StartProcess();
        }

        /// <summary>
        /// 清空相机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblClearCamera_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Asks for confirmation first; declining leaves the camera untouched.
            Log.Info("清空相机");
            if (MessageBox.Show(FindResource("clearCameraTip") as string,
                FindResource("warn") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // Same order as the copy action: initialise the task, reset the page, navigate, then
            // start.
            var task = new ClearCameraTask(Device);
            task.Init();

            var page = new ClearCameraProcessPage(this.Device)
            {
                ClearCameraTask = task,
                ParentPage = this
            };
            page.Reset();
            this.NavigationService.Navigate(page);
            page.StartProcess();
        }

        #region 照片导入

        /// <summary>
        /// Redraws every direction's grid and count, then shows the manual import panels only for a
        /// virtual device.
        /// </summary>
        private void ResetImagePanel()
        {
            Camera.Directions.ForEach(x =>
            {
                ResetCameraImage(x);
            });
            if (Device is VirtualDevice)
            {
                pnlFrontImage.Visibility = Visibility.Visible;
                pnlBackImage.Visibility = Visibility.Visible;
                pnlLeftImage.Visibility = Visibility.Visible;
                pnlRightImage.Visibility = Visibility.Visible;
                pnlDownImage.Visibility = Visibility.Visible;
            }
            else
            {
                pnlFrontImage.Visibility = Visibility.Collapsed;
                pnlBackImage.Visibility = Visibility.Collapsed;
                pnlLeftImage.Visibility = Visibility.Collapsed;
                pnlRightImage.Visibility = Visibility.Collapsed;
                pnlDownImage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 重置某一个方向照片列表
        /// </summary>
        /// <param name="direction"></param>
        private void ResetCameraImage(CameraDirection direction)
        {
            // Each case refreshes the count text and the grid of one direction; a direction not
            // listed changes nothing.
            switch (direction)
            {
                case CameraDirection.Front:
                    txtFrontImage.Text = Device.FrontCamera.Images.Count.ToString();
                    // Clearing ItemsSource first makes the grid read the list again, since
                    // assigning the same list object a second time would not refresh it.
                    dgFrontImage.ItemsSource = null;
                    dgFrontImage.ItemsSource = Device.FrontCamera.Images;
                    break;
                case CameraDirection.Back:
                    txtBackImage.Text = Device.BackCamera.Images.Count.ToString();
                    dgBackImage.ItemsSource = null;
                    dgBackImage.ItemsSource = Device.BackCamera.Images;
                    break;
                case CameraDirection.Left:
                    txtLeftImage.Text = Device.LeftCamera.Images.Count.ToString();
                    dgLeftImage.ItemsSource = null;
                    dgLeftImage.ItemsSource = Device.LeftCamera.Images;
                    break;
                case CameraDirection.Right:
                    txtRightImage.Text = Device.RightCamera.Images.Count.ToString();
                    dgRightImage.ItemsSource = null;
                    dgRightImage.ItemsSource = Device.RightCamera.Images;
                    break;
                case CameraDirection.Down:
                    txtDownImage.Text = Device.DownCamera.Images.Count.ToString();
                    dgDownImage.ItemsSource = null;
                    dgDownImage.ItemsSource = Device.DownCamera.Images;
                    break;
            }
        }

        /// <summary>
        /// Imports from the subfolders of one chosen folder, choosing a camera by each subfolder's
        /// exact last name segment; names not in the table are skipped.
        /// </summary>
        private void AddAllImage()
        {
            Log.Info("一键导入照片");
            var dialog = new FolderSelectDialog();
            dialog.Title = FindResource("addDir") as string;
            if (!dialog.ShowDialog())
            {
                return;
            }
            // Only the immediate subfolders are looked at here, while each matched subfolder is
            // then searched in full.
            var items = Directory.GetDirectories(dialog.FileName);
            foreach (var item in items)
            {
                // A subfolder gone between listing and this check is skipped instead of failing
                // the search.
                if (!Directory.Exists(item))
                {
                    continue;
                }
                // The last segment is compared with case, so "down" matches but "Down" does not;
                // for example "C:\\set\\front" goes to the front camera.
                var name = item.Split('\\');
                switch (name[name.Length - 1])
                {
                    case "x":
                    case "down":
                        AddImageDir(CameraDirection.Down, item);
                        break;
                    case "q":
                    case "front":
                        AddImageDir(CameraDirection.Front, item);
                        break;
                    case "h":
                    case "back":
                        AddImageDir(CameraDirection.Back, item);
                        break;
                    case "y":
                    case "right":
                        AddImageDir(CameraDirection.Right, item);
                        break;
                    case "z":
                    case "left":
                        AddImageDir(CameraDirection.Left, item);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds the chosen photos to the direction's list in dialog order, with no sorting or check
        /// for photos already there.
        /// </summary>
        private void AddImage(CameraDirection direction)
        {
            Log.Info("添加照片" + Camera.DirectionName[direction]);
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = FindResource("addImage") as string;
            dialog.Multiselect = true;
            dialog.Filter = "(*.JPG)|*.JPG";
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // Photos are appended, so importing the same file twice lists it twice.
            Device.Cameras[direction].Images.AddRange(dialog.FileNames.Select(x => new FileInfo(x)));
            ResetCameraImage(direction);
        }

        /// <summary>
        /// Adds every JPG in the chosen folder and its subfolders to one direction, sorted by file
        /// name only, so files from different subfolders interleave.
        /// </summary>
        private void AddImageDir(CameraDirection direction)
        {
            Log.Info("添加照片文件夹" + Camera.DirectionName[direction]);
            var dialog = new FolderSelectDialog();
            dialog.Title = FindResource("addDir") as string;
            if (!dialog.ShowDialog())
            {
                return;
            }
            var files = Directory.GetFiles(dialog.FileName, "*.JPG", SearchOption.AllDirectories)
                .Select(x => new FileInfo(x)).OrderBy(x => x.Name);
            Device.Cameras[direction].Images.AddRange(files);
            ResetCameraImage(direction);
        }

        /// <summary>
        /// Same as the dialog version but with the folder given by AddAllImage; photos are
        /// appended, not replaced.
        /// </summary>
        private void AddImageDir(CameraDirection direction, string path)
        {
            Log.Info("添加照片文件夹" + Camera.DirectionName[direction]);

            var files = Directory.GetFiles(path, "*.JPG", SearchOption.AllDirectories)
                .Select(x => new FileInfo(x)).OrderBy(x => x.Name);
            Device.Cameras[direction].Images.AddRange(files);
            ResetCameraImage(direction);
        }

        /// <summary>
        /// Empties one direction's photo list after a confirmation.
        /// </summary>
        private void ClearImage(CameraDirection direction)
        {
            Log.Info("清空照片" + Camera.DirectionName[direction]);
            if (MessageBox.Show(FindResource("sureToClear") as string,
                FindResource("tip") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }
            Device.Cameras[direction].Images.Clear();
            ResetCameraImage(direction);
        }

        private void btnAddAllPhoto_Click(object sender, RoutedEventArgs e)
        {
            AddAllImage();
        }

        /// <summary>
        /// The button handlers below each forward their direction to the shared add, add-folder or
        /// clear method.
        /// </summary>
        private void btnAddFrontImage_Click(object sender, RoutedEventArgs e)
        {
            AddImage(CameraDirection.Front);
        }

        private void btnAddFrontImageDir_Click(object sender, RoutedEventArgs e)
        {
            AddImageDir(CameraDirection.Front);
        }

        private void btnClearFrontImage_Click(object sender, RoutedEventArgs e)
        {
            ClearImage(CameraDirection.Front);
        }

        private void btnAddBackImage_Click(object sender, RoutedEventArgs e)
        {
            AddImage(CameraDirection.Back);
        }

        private void btnAddBackImageDir_Click(object sender, RoutedEventArgs e)
        {
            AddImageDir(CameraDirection.Back);
        }

        private void btnClearBackImage_Click(object sender, RoutedEventArgs e)
        {
            ClearImage(CameraDirection.Back);
        }

        private void btnAddLeftImage_Click(object sender, RoutedEventArgs e)
        {
            AddImage(CameraDirection.Left);
        }

        private void btnAddLeftImageDir_Click(object sender, RoutedEventArgs e)
        {
            AddImageDir(CameraDirection.Left);
        }

        private void btnClearLeftImage_Click(object sender, RoutedEventArgs e)
        {
            ClearImage(CameraDirection.Left);
        }

        private void btnAddRightImage_Click(object sender, RoutedEventArgs e)
        {
            AddImage(CameraDirection.Right);
        }

        private void btnAddRightImageDir_Click(object sender, RoutedEventArgs e)
        {
            AddImageDir(CameraDirection.Right);
        }

        private void btnClearRightImage_Click(object sender, RoutedEventArgs e)
        {
            ClearImage(CameraDirection.Right);
        }

        private void btnAddDownImage_Click(object sender, RoutedEventArgs e)
        {
            AddImage(CameraDirection.Down);
        }

        private void btnAddDownImageDir_Click(object sender, RoutedEventArgs e)
        {
            AddImageDir(CameraDirection.Down);
        }

        private void btnClearDownImage_Click(object sender, RoutedEventArgs e)
        {
            ClearImage(CameraDirection.Down);
        }

        #endregion

        #region POS文件

        /// <summary>
        /// Negative or unparsable input counts as zero lines skipped.
        /// </summary>
        private int IgnoreLineCount
        {
            get
            {
                // For example "2" gives 2, while "-3" or "abc" give 0.
                if (int.TryParse(txtIgnoreHead.Text, out int count) && count >= 0)
                {
                    return count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Separators are gathered in a fixed order from the check boxes; with none checked the
        /// parser gets an empty array.
        /// </summary>
        private List<char> SplitChars
        {
            get
            {
                var list = new List<char>();
                if (chkComma.IsChecked == true)
                {
                    list.Add(',');
                }
                if (chkSemicolon.IsChecked == true)
                {
                    list.Add(';');
                }
                if (chkSpace.IsChecked == true)
                {
                    list.Add(' ');
                }
                if (chkTab.IsChecked == true)
                {
                    list.Add('\t');
                }
                return list;
            }
        }

        /// <summary>
        /// Hides both position panels and clears their lists; posFiles and the parser's mapping are
        /// kept.
        /// </summary>
        private void ResetPOSPanel()
        {
            grdPOSSetting.Visibility = Visibility.Collapsed;
            grdPOSSetting2.Visibility = Visibility.Collapsed;
            lvPOSFiles.ItemsSource = null;
            dgMarkFile.ItemsSource = null;
        }

        private void tiPOS_GotFocus(object sender, RoutedEventArgs e)
        {
            //可能是第一次进入本页, 要设置combobox最下面的选项及选项下面的颜色
            GetHeaderComboBox();
            // The combos are read again and the parser's detected columns applied to them, which
            // sets any combo whose column the parser recognised.
            SetComboBoxSelection();
        }

        /// <summary>
        /// Accepts a set of files of one type and routes it: mark or spreadsheet files are parsed
        /// straight away for the file grid, any other type goes to the column mapping preview.
        /// </summary>
        private void btnReselectPOSFiles_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("选择POS文件夹");
            var dialog = new OpenFileDialog()
            {
                Title = "选择POS文件",
                Multiselect = true
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Extensions are compared in upper case, so ".txt" and ".TXT" count as one type.
            posFiles = dialog.FileNames.ToList();
            //检查文件后缀, 不允许多种文件类型同时出现
            if (posFiles.Select(x => Path.GetExtension(x).ToUpper()).Distinct().Count() != 1)
            {
                MessageBox.Show("不能选择多种文件类型");
                posFiles = new List<string>();
                return;
            }

            //防止文件被删除，记录文件夹路径
            selectedDir = Path.GetDirectoryName(posFiles.First());
            isMarkFile = posFiles.All(x => Path.GetExtension(x).ToLower() == ".mrk");
            isExcelFile = posFiles.All(x =>
            {
                var ext = Path.GetExtension(x).ToLower();
                return ext == ".xls" || ext == ".xlsx";
            });
            if (posFiles.Count == 0)
            {
                grdPOSSetting.Visibility = Visibility.Collapsed;
                grdPOSSetting2.Visibility = Visibility.Collapsed;
                return;
            }
            else if (isMarkFile || isExcelFile)
            {
                grdPOSSetting.Visibility = Visibility.Collapsed;
                grdPOSSetting2.Visibility = Visibility.Visible;

                List<List<POSInfo>> lstPOS = new List<List<POSInfo>>();
                List<POSFileViewModel> lstVM = new List<POSFileViewModel>();
                //解析文件
                try
                {
                    if (isMarkFile)
                    {
                        // One parser is reused across files and its POSList is read right after
                        // each parse, so lstPOS keeps file order.
                        var parser = new MarkFileParser();
                        posFiles.ForEach(x =>
                        {
                            parser.ParseFile(x);
                            lstPOS.Add(parser.POSList);
                        });
                    }
                    else
                    {
                        var parser = new ExcelFileParser();
                        posFiles.ForEach(x =>
                        {
                            parser.ParseFile(x);
                            lstPOS.Add(parser.POSList);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A parse error in any file shows the message and stops, leaving the grid from
                    // the previous selection.
                    MessageBox.Show(ex.Message, "Error");
                    return;
                }

                // lstPOS[i] belongs to posFiles[i] because both were filled in the same order.
                for (int i = 0; i < posFiles.Count; i++)
                {
                    var vm = new POSFileViewModel()
                    {
                        FileName = Path.GetFileName(posFiles[i]),
                        FilePath = posFiles[i],
                        POSList = new List<POSInfo>(lstPOS[i]),
                        FrontCount = lstPOS[i].Count(x => x.Direction == CameraDirection.Front),
                        BackCount = lstPOS[i].Count(x => x.Direction == CameraDirection.Back),
                        LeftCount = lstPOS[i].Count(x => x.Direction == CameraDirection.Left),
                        RightCount = lstPOS[i].Count(x => x.Direction == CameraDirection.Right),
                        DownCount = lstPOS[i].Count(x => x.Direction == CameraDirection.Down),
                    };
                    lstVM.Add(vm);
                }
                dgMarkFile.ItemsSource = null;
                dgMarkFile.ItemsSource = lstVM;
                if (lstVM.Count != 0)
                {
                    dgMarkFile.SelectedIndex = 0;
                }
            }
            else
            {
                // Other file types get the raw preview grid and, for the per-camera mode, one file
                // combo per camera.
                grdPOSSetting.Visibility = Visibility.Visible;
                grdPOSSetting2.Visibility = Visibility.Collapsed;
                lvPOSFiles.ItemsSource = null;
                lvPOSFiles.ItemsSource = posFiles;
                var fileList = posFiles.Select(x => Path.GetFileName(x)).ToList();
                // "NULL" lets a camera slot be left without a file; the per-file build skips it.
                fileList.Add("NULL");
                cboFrontPOSFile.ItemsSource = fileList;
                cboBackPOSFile.ItemsSource = fileList;
                cboLeftPOSFile.ItemsSource = fileList;
                cboRightPOSFile.ItemsSource = fileList;
                cboDownPOSFile.ItemsSource = fileList;
                // Default picks follow the camera-code convention (1 front, 2 right, 3 down, 4
                // back, 5 left); IndexOf returns -1 when a name is missing, which leaves that
                // combo unselected.
                cboFrontPOSFile.SelectedIndex = fileList.IndexOf("1.txt");
                cboBackPOSFile.SelectedIndex = fileList.IndexOf("4.txt");
                cboLeftPOSFile.SelectedIndex = fileList.IndexOf("5.txt");
                cboRightPOSFile.SelectedIndex = fileList.IndexOf("2.txt");
                cboDownPOSFile.SelectedIndex = fileList.IndexOf("3.txt");
                ResetDataGrid();
            }
        }

        /// <summary>
        /// Turns the header combo choices into parser column keys, checks for duplicates and
        /// unmapped keys, rewrites the chosen files into the virtual device's position folder and
        /// builds sorties.
        /// </summary>
        private void lblCreateFlight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("使用选择的POS生成架次");
            // The build is refused only when every slot is unselected; slots set to "NULL" count
            // as selected here, and that case is caught later when the merged content turns out
            // empty.
            if (cboPOSType.SelectedIndex == 1 && cboFrontPOSFile.SelectedIndex == -1
                && cboBackPOSFile.SelectedIndex == -1 && cboLeftPOSFile.SelectedIndex == -1
                && cboRightPOSFile.SelectedIndex == -1 && cboDownPOSFile.SelectedIndex == -1)
            {
                MessageBox.Show(FindResource("notChooseEachPOSFile") as string);
                return;
            }

            posParser.ResetHeadDefine(); //重置表头对应pos位置信息, 全部设置为-1

            // Loop index i is both the combo's place in lstComboBox and the column number given to
            // the parser.
            for (int i = 0; i < lstComboBox.Count; i++)
            {
                var comboBox = lstComboBox[i];

                if (comboBox.SelectedIndex != -1 && comboBox.SelectedIndex != 0)//选择了内容, 且不是空
                {
                    // Header combo index 0 is the empty item, so combo index n maps to
                    // headerDefine[n-1]; for example picking the fourth entry "lat" (index 4)
                    // gives headerDefine[3] = "Lat".
                    var define = headerDefine[comboBox.SelectedIndex - 1];
                    // A definition that already has a column means the user picked the same
                    // meaning for two columns; the whole build is aborted rather than letting the
                    // later column silently win.
                    if (posParser.GetIndex(define) != -1)
                    {
                        var s = headerSource[comboBox.SelectedIndex - 1];
                        MessageBox.Show(string.Format(FindResource("repeatDefineColumn") as string, s));
                        return;
                    }
                    posParser.SetIndex(define, i);
                }
            }

            // MaxIndex is the highest assigned column index; after ResetHeadDefine every index is
            // -1, so a value of -1 here means no column was assigned at all.
            posParser.MaxIndex = posParser.DicColumn.Values.Max(c => c.Index); //重新计算解析的POS文件最小列数

            if (posParser.MaxIndex == -1)
            {
                MessageBox.Show(FindResource("chooseColumnFirst") as string);
                return;
            }

            // Unmapped keys are listed by display name, and the user may go on anyway by answering
            // yes.
            string str = "";
            for (int i = 0; i < headerDefine.Count; i++)
            {
                if (posParser.GetIndex(headerDefine[i]) == -1)
                {
                    // When each camera comes from its own file the camera is implied by the file
                    // slot, so a missing camera column is not reported.
                    if (cboPOSType.SelectedIndex == 1 && headerSource[i] == (string)FindResource("camera"))
                    {
                        //分相机选择无需确定镜头
                        continue;
                    }

                    if (str != "")
                    {
                        str += "、";
                    }
                    str += headerSource[i];
                }

            }
            if (str != "" && MessageBox.Show(string.Format(FindResource("hasNotDefinedColumn") as string, str), FindResource("tip") as string, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            //关闭自动解析表头
            posParser.AutoParseHead = false;

            //设置飞控pos文件
            Device.GPS.POSFiles.Clear();

            // In whole-file mode each chosen file is parsed and rewritten on its own with the
            // current separators and skipped line count.
            if (cboPOSType.SelectedIndex == 0)
            {
                foreach (var file in posFiles)
                {
                    posParser.ParseFile(file);
                    if (Device.FlightManager.Offset.Type == DeviceType.SingleCamera)
                    {
                        // Single-camera devices force every row onto camera code 3, the same code
                        // the per-file path gives to the down view.
                        posParser.EditContent("Camera", "3");
                    }
                    if (posParser.GetIndex("Q") == -1)
                    {
                        // Files with no RTK column are written with a fixed status value in the Q
                        // column so later steps see every row as having a status.
                        posParser.EditContent("Q", "50");//RTK_STATUS_FIXED
                    }
                    // The microsecond timestamp prefix keeps names unique when several files are
                    // written in one loop within the same second.
                    var fileName = Path.Combine(DeviceManager.VirtualDevice.GPS.Path, $"{DateTime.Now:yyyyMMdd_HHmmss_ffffff}_000{Path.GetFileName(file)}");
                    posParser.WriteToFile(fileName, true, true);
                    Device.GPS.POSFiles.Add(new FileInfo(fileName));
                }
            }
            else
            {
                // In per-camera mode the rows kept from all slots are merged and written as one
                // file.
                List<List<string>> lstContent = new List<List<string>>();
                // The order here is significant: index j+1 is matched against column 1 of each row
                // below, so front=1, right=2, down=3, back=4, left=5, which also matches the
                // default file picks of 1.txt to 5.txt.
                var arr = new string[] {
                    (string)cboFrontPOSFile.SelectedItem,
                    (string)cboRightPOSFile.SelectedItem,
                    (string)cboDownPOSFile.SelectedItem,
                    (string)cboBackPOSFile.SelectedItem,
                    (string)cboLeftPOSFile.SelectedItem };
                // Whether Q exists is decided once from the user's column mapping, before the
                // per-camera files are parsed, so every file gets the same treatment.
                var isNoRtk = posParser.GetIndex("Q") == -1;
                var isNoCamera = posParser.GetIndex("Camera") == -1;
                for (int j = 0; j < arr.Length; j++)
                {
                    var fileName = arr[j];
                    if (fileName == null || fileName == "NULL")
                    {
                        continue;
                    }
                    // Slot files are found again through selectedDir and the file name shown in
                    // the combo.
                    string path = Path.Combine(selectedDir, fileName);
                    posParser.ParseFile(path);
                    if (isNoRtk)
                    {
                        posParser.EditContent("Q", "50");
                    }
                    // Keeps only rows whose camera column equals the slot number j+1, so the array
                    // order front, right, down, back, left maps those views to camera codes 1 to
                    // 5. Reordering arr changes which rows survive from each file; without a
                    // camera column every row is kept and given the slot number.
                    if (isNoCamera)
                    {
                        posParser.EditContent("Camera", (j + 1).ToString());
                    }
                    // A row too short to have the camera column fails the bounds check and is
                    // dropped.
                    var camIndex = posParser.GetIndex("Camera");
                    var lst = posParser.Content.Where(o => isNoCamera || (camIndex >= 0 && camIndex < o.Count && o[camIndex] == (j + 1).ToString())).ToList();
                    lstContent.AddRange(lst);
                }
                // Reached when every slot was "NULL" or no row carried its slot's camera code.
                if (lstContent.Count == 0)
                {
                    MessageBox.Show(FindResource("notChooseEachPOSFile") as string);
                    return;
                }
                //auto parse head设置为false, 不会自动解析行
                posParser.Content = lstContent;
                // The single merged file ends in "_0001", which meets the four-character rule that
                // the fast read uses for position files.
                var fileName2 = Path.Combine(DeviceManager.VirtualDevice.GPS.Path, $"{DateTime.Now:yyyyMMdd_HHmmss_ffffff}_0001.txt");
                posParser.WriteToFile(fileName2, true, true);
                Device.GPS.POSFiles.Add(new FileInfo(fileName2));
            }

            //恢复自动解析表头
            posParser.AutoParseHead = true;

            //结束后进入飞行记录页面
            Device.FlightManager.GenerateFlight();
            RefreshFlight();
            // The tab switch is sent back through the dispatcher from a worker, so it happens once
            // the current mouse handler has returned.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() => { tcContent.SelectedItem = tiFlight; });
            });
        }

        private void CboPOSType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The per-camera file combos matter only in the per-camera mode, index 1.
            grdCameraPOSFile.Visibility = cboPOSType.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TxtIgnoreHead_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that is not a number leaves the preview as it was until the box loses focus.
            if (!int.TryParse(txtIgnoreHead.Text, out int count))
                return;

            // Negative counts are ignored while typing; leaving the box resets them to 0.
            if (count >= 0)
            {
                ResetDataGrid();
            }
        }

        private void TxtIgnoreHead_LostFocus(object sender, RoutedEventArgs e)
        {
            // For example "12a" or "-1" becomes "0" here.
            if (!int.TryParse(txtIgnoreHead.Text, out int count) || count < 0)
            {
                txtIgnoreHead.Text = "0";
            }
        }

        private void ChkSplit_Checked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking both rebuild the preview with the new separator set.
            ResetDataGrid();
        }

        /// <summary>
        /// Parses the first chosen file with the current separators and skipped line count, then
        /// builds one text column per field for the preview.
        /// </summary>
        private void ResetDataGrid()
        {
            if (posFiles.Count == 0)
            {
                return;
            }
            posParser.IgnoreLineCount = IgnoreLineCount;
            posParser.SplitChars = SplitChars.ToArray();
            // The preview is always built from the first selected file only; the other files are
            // assumed to have the same layout.
            posParser.ParseFile(posFiles.First());

            // For example rows of 3 and 5 fields give 5 columns, named column0 to column4.
            int maxCount = 0;
            if (posParser.Content.Count > 0)
            {
                // Rows can have different field counts, so the grid gets enough columns for the
                // widest row and shorter rows leave their trailing cells empty.
                maxCount = posParser.Content.Max(x => x.Count);
            }

            // Old columns are removed so a new separator choice cannot leave stale columns behind.
            dgPOS.ItemsSource = null;
            dgPOS.Columns.Clear();
            for (int i = 0; i < maxCount; i++)
            {
                // Each column binds to the property name that the row models below add for the
                // same index.
                var column = new System.Windows.Controls.DataGridTextColumn()
                {
                    Header = "column" + i.ToString(),
                    Binding = new Binding("property" + i.ToString()),
                    Width = new DataGridLength(115)
                };
                dgPOS.Columns.Add(column);
            }

            var list = new List<object>();

            // One dynamic row model per parsed line, with a property for each field it has.
            for (int i = 0; i < posParser.Content.Count; i++)
            {
                var line = posParser.Content[i];
                dynamic model = new DyDataDridModel();
                for (int ii = 0; ii < maxCount && ii < line.Count; ii++)
                {
                    model.AddProperty("property" + ii.ToString(), line[ii], "column" + ii.ToString());
                }
                list.Add(model);
            }
            dgPOS.ItemsSource = list;

            // The headers are generated only after layout, so the combo lookup is delayed and
            // marshalled back to the UI thread; if it runs too early, GetHeaderComboBox finds no
            // children and returns without doing anything.
            Task.Run(() =>
            {
                Task.Delay(500).Wait();
                this.Dispatcher.Invoke(() =>
                {
                    GetHeaderComboBox();
                    SetComboBoxSelection();
                });
            });
        }

        /// <summary>
        /// Collects the ComboBox from each column header of dgPOS into lstComboBox, in column
        /// order.
        /// </summary>
        private void GetHeaderComboBox()
        {
            if (VisualTreeHelper.GetChildrenCount(dgPOS) == 0)
            {
                //表格尚未加载
                return;
            }
            // The list is cleared only after the grid is known to have a visual tree, so an early
            // call keeps the previous combos.
            lstComboBox.Clear();

            // Walks a fixed path through the DataGrid's default template down to the column header
            // presenter. The child indices depend on that template, so a restyled grid or theme
            // breaks this walk.
            DependencyObject dependencyObject = VisualTreeHelper.GetChild(dgPOS, 0);
            dependencyObject = VisualTreeHelper.GetChild(dependencyObject, 0);
            dependencyObject = VisualTreeHelper.GetChild(dependencyObject, 0);
            dependencyObject = VisualTreeHelper.GetChild(dependencyObject, 1);
            dependencyObject = VisualTreeHelper.GetChild(dependencyObject, 0);
            dependencyObject = VisualTreeHelper.GetChild(dependencyObject, 1);
            DependencyObject headerGrid = VisualTreeHelper.GetChild(dependencyObject, 0);

            // The header row's children are walked from the left.
            int count = VisualTreeHelper.GetChildrenCount(headerGrid);
            for (int i = 0; i < count; i++)
            {
                var grd = VisualTreeHelper.GetChild(headerGrid, i);
                // Header containers follow the real column headers; the first child that is not a
                // header with content ends the scan, so the list holds only real columns, in
                // display order.
                if (grd == null || !(grd is DataGridColumnHeader) || VisualTreeHelper.GetChildrenCount(grd) == 0)
                {
                    break;
                }
                grd = VisualTreeHelper.GetChild(grd, 0);
                if (grd == null || !(grd is Grid))
                {
                    break;
                }
                var cbo = VisualTreeHelper.GetChild(grd, 0) as ComboBox;
                if (cbo == null)
                {
                    // Every header uses the custom template whose first child is the mapping
                    // ComboBox; anything else means the template changed.
                    throw new Exception();
                }
                lstComboBox.Add(cbo);
            }
        }

        /// <summary>
        /// Sets each header combo to the key the parser recognised for that column, skipping
        /// columns with no position or beyond the combos found.
        /// </summary>
        private void SetComboBoxSelection()
        {
            foreach (var pair in posParser.DicColumn)
            {
                //按已识别的列设置表头下拉框
                if (pair.Value.Index != -1 && pair.Value.Index < lstComboBox.Count)
                {
                    // The first headerDefine key found among the column's name choices wins; for
                    // example a column at index 2 whose choices contain "Lat" makes combo 2 select
                    // item 4.
                    if (headerDefine.Any(x => posParser.DicColumn[pair.Key].NameSelections.Contains(x)))
                    {
                        var index = headerDefine.IndexOf(headerDefine.First(x => posParser.DicColumn[pair.Key].NameSelections.Contains(x)));
                        // Plus one to skip the empty first item in each header combo.
                        lstComboBox[pair.Value.Index].SelectedIndex = index + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the rows of the chosen mark or spreadsheet file; an empty selection leaves the
        /// detail grid empty.
        /// </summary>
        private void dgMarkFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dgMarkPOS.ItemsSource = null;
            var vm = dgMarkFile.SelectedItem as POSFileViewModel;
            if (vm == null)
            {
                return;
            }
            dgMarkPOS.ItemsSource = vm.POSList;
        }

        /// <summary>
        /// Copies each parsed mark or spreadsheet file into the virtual device's position folder
        /// and builds sorties from the copies.
        /// </summary>
        private void lblCreateFlight2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("使用选择的POS生成架次2");
            // The device's list is cleared before the grid is checked, so with no parsed files it
            // ends empty and no sorties are built.
            Device.GPS.POSFiles.Clear();
            if (!(dgMarkFile.ItemsSource is List<POSFileViewModel> lstVM))
            {
                return;
            }
            foreach (var vm in lstVM)
            {
                var file = vm.FilePath;
                // Mark and spreadsheet files are copied unchanged; the parsed rows are used only
                // for the preview.
                var fileName = Path.Combine(DeviceManager.VirtualDevice.GPS.Path, $"{DateTime.Now:yyyyMMdd_HHmmss_ffffff}_000{Path.GetFileName(file)}");
                // File.Copy without overwrite throws if the target already exists; the timestamp
                // prefix makes that unlikely.
                File.Copy(file, fileName);
                Device.GPS.POSFiles.Add(new FileInfo(fileName));
            }
            Device.FlightManager.GenerateFlight();
            RefreshFlight();
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() => { tcContent.SelectedItem = tiFlight; });
            });
        }


        #endregion

        #region 飞行架次列表

        /// <summary>
        /// Top level of the sortie tree, rebuilt from scratch on every RefreshFlight.
        /// </summary>
        public List<FlightViewModel> ViewModels { get; set; }

        /// <summary>
        /// Rebuilds the sortie tree: an optional leftover-photo entry, then one group entry holding
        /// every sortie; while the device is not connected the tree is empty.
        /// </summary>
        public void RefreshFlight()
        {
            ViewModels = new List<FlightViewModel>();

            if (Device.State == DeviceState.Connected)
            {
                // The leftover-photo entry is listed only when it actually holds photos.
                if (Device.RemainImageFlight.DicImage.Values.Sum(x => x.Count) != 0)
                {
                    ViewModels.Add(new FlightViewModel(Device.RemainImageFlight, 0));
                }
                // The group entry has no sortie of its own and starts with the minimum date.
                ViewModels.Add(new FlightViewModel(0)
                {
                    Name = FindResource("surveyFlight") as string,
                    Date = Flight.BaseFlightManager.MinDate
                });

                if (Device.Flights.Count() != 0)
                {
                    // The group date is the earliest sortie date; with no sorties it keeps the
                    // minimum date and takes the alternate title.
                    ViewModels.Last().Date = Device.Flights.Min(x => x.FlightDate);
                    ViewModels.Last().Children = Device.Flights.Select(x => new FlightViewModel(x, 1) { Parent = ViewModels.Last() }).ToArray();
                }
                else
                {
                    ViewModels.Last().Name = FindResource("surveyFlight2") as string;
                }
            }

            // Control updates go through Dispatcher.Invoke, so the method can be called from a
            // worker thread as well as from the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                // Open sortie detail tabs are closed because their view models are rebuilt here.
                tabItems.ForEach(x =>
                {
                    if (tcContent.Items.Contains(x))
                    {
                        tcContent.Items.Remove(x);
                    }
                });
                tabItems.Clear();
                treeFlight.ItemsSource = null;
                treeFlight.ItemsSource = ViewModels;
            });
        }

        private void chkFlight_Checked(object sender, RoutedEventArgs e)
        {
            // Both checking and unchecking pass the row's view model to CheckChanged.
            var flight = (sender as CheckBox).DataContext as FlightViewModel;
            CheckChanged(flight, true);
        }

        private void chkFlight_Unchecked(object sender, RoutedEventArgs e)
        {
            var flight = (sender as CheckBox).DataContext as FlightViewModel;
            CheckChanged(flight, false);
        }

        /// <summary>
        /// Renames every selected sortie by swapping the editable first part of its name, prefilled
        /// from the first selected sortie.
        /// </summary>
        private void txtFlightRename_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var selectedFlights = GetSelectedFlights();   //数据库中架次
            if (selectedFlights.Count == 0)
            {
                MessageBox.Show(FindResource("notSelectFlight") as string);
                return;
            }

            var name = ""; //可编辑
            var endName = ""; //不可编辑
            // Names of the form part_part_part have their first part treated as editable and the
            // last two kept as a suffix; any other shape gets the new name prefixed.
            var nameItems = selectedFlights.FirstOrDefault().FlightName.Split('_');// system_agriculture_2019
            // For example "A_B_C" offers "A" for editing and keeps "B_C"; a name of another shape
            // offers an empty box.
            if (nameItems.Length == 3)
            {
                name = nameItems[0];
                endName = nameItems[1] + "_" + nameItems[2];
            }

            var window = new RenameWindow(name);
            if (window.ShowDialog() == true)
            {
                name = window.Rename;
            }
            else
            {
                return;
            }

            // With new name "N", "A_B_C" becomes "N_B_C" and "Flight" becomes "N_Flight"; the
            // custom content takes the new name even when empty.
            foreach (var flight in selectedFlights)
            {
                var flightItems = flight.FlightName.Split('_');
                if (flightItems.Length == 3)
                {
                    var flightEndName = flightItems[1] + "_" + flightItems[2];
                    // An empty new name drops the editable part and leaves only the suffix.
                    flight.FlightName = string.IsNullOrEmpty(name) ? flightEndName : name + "_" + flightEndName;
                }
                else
                {
                    flight.FlightName = string.IsNullOrEmpty(name) ? flight.FlightName : name + "_" + flight.FlightName;
                }
                flight.FlightCustomContent = name;
            }
            RefreshFlight();
        }

        /// <summary>
        /// Sends the checked sorties to the copy setting page; when the device is not connected
        /// nothing happens.
        /// </summary>
        private void lblCopy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("拷贝架次");
            if (Device.State != DeviceState.Connected)
            {
                return;
            }
            var selectedFlights = GetSelectedFlights();
            if (selectedFlights.Count != 0)
            {
                var page = new CopySettingPage(Device)
                {
                    ParentPage = this,
                };
                page.Reset(selectedFlights);
                NavigationService.Navigate(page);
            }
            else
            {
                MessageBox.Show(FindResource("notSelectFlight") as string);
            }
        }

        /// <summary>
        /// Deletes the checked sorties through the clean task after a confirmation, following the
        /// usual init, reset, navigate, start order.
        /// </summary>
        private void lblClean_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("清理架次");
            if (Device.State != DeviceState.Connected)
            {
                return;
            }
            var selectedFlights = GetSelectedFlights();
            if (selectedFlights.Count != 0)
            {
                if (MessageBox.Show(FindResource("sureDeleteFlight") as string,
                    FindResource("tip") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
                var page = new CleanProcessPage(Device)
                {
                    CleanTask = new CleanTask(Device),
                    ParentPage = this
                };
                page.CleanTask.Init(selectedFlights);
                page.Reset();
                NavigationService.Navigate(page);
                page.StartProcess();
            }
            else
            {
                MessageBox.Show(FindResource("notSelectFlight") as string);
            }
        }

        /// <summary>
        /// Writes positions for the checked sorties through a process page; only a connected device
        /// is handled.
        /// </summary>
        private void lblWritePOS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("架次写POS");
            if (Device.State != DeviceState.Connected)
            {
                return;
            }
            var selectedFlights = GetSelectedFlights();
            if (selectedFlights.Count == 0)
            {
                MessageBox.Show(FindResource("notSelectFlight") as string);
                return;
            }
            // Entries with FlightIndex -1 are not handled by the position and block tasks, so they
            // are filtered out.
            selectedFlights = selectedFlights.Where(x => x.FlightIndex != -1).ToList();
            if (selectedFlights.Count == 0)
            {
                MessageBox.Show(FindResource("notSelectFlight2") as string);
                return;
            }
            var task = new WritePOSTask(Device)
            {
                SelectedFlights = selectedFlights
            };
            task.Init();
            var page = new WritePOSProcessPage(Device)
            {
                WriteTask = task,
                ParentPage = this
            };
            page.Reset();
            NavigationService.Navigate(page);
            page.StartProcess();
        }

        /// <summary>
        /// Exports the checked sorties to a spreadsheet file at a chosen path, using the same
        /// connection check and FlightIndex filter as position writing.
        /// </summary>
        private void lblCreateCCBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Device.State != DeviceState.Connected)
            {
                return;
            }
            Log.Info("生成架次CC工程文件");
            var selectedFlights = GetSelectedFlights();
            if (selectedFlights.Count == 0)
            {
                MessageBox.Show(FindResource("notSelectFlight") as string);
                return;
            }
            selectedFlights = selectedFlights.Where(x => x.FlightIndex != -1).ToList();
            if (selectedFlights.Count == 0)
            {
                MessageBox.Show(FindResource("notSelectFlight2") as string);
                return;
            }

            // The default file name carries the current time so repeated exports do not share a
            // name.
            var dialog = new System.Windows.Forms.SaveFileDialog()
            {
                FileName = string.Format("BlockImport_{0:yyyy_MM_dd_HH_mm_ss}.xlsx", DateTime.Now),
                Title = FindResource("selectSavePath") as string,
                Filter = "(*.xlsx)|*.xlsx"
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The export always uses WGS84 coordinates.
            CCExcelMaker.Create(dialog.FileName, Device, selectedFlights, EnumHelper.Coordinate.WGS84, true);
        }

        private void txtFlightName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var flightName = sender as TextBlock;
            var panel = VisualTreeHelper.GetParent(flightName) as StackPanel;
            var chkFlight = VisualTreeHelper.GetChild(panel, 0) as CheckBox;
            // Clicking the name toggles the row's check box; the check box is assumed to be the
            // first child of the row's panel.
            chkFlight.IsChecked = !(chkFlight.IsChecked == true);
            e.Handled = true;
        }

        /// <summary>
        /// Opens a detail tab for the clicked sortie; group entries have no sortie and open
        /// nothing.
        /// </summary>
        private void txtFlightDetail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var flightName = sender as TextBlock;
            var flight = flightName.DataContext as FlightViewModel;
            if (flight.Flight == null)
            {
                return;
            }

            Log.Info("查看架次详情");
            // Underscores are doubled so a tab header does not read a single underscore as an
            // access key marker.
            var name = flight.Name.Replace("_", "__");
            // An open detail tab for the same sortie is reused instead of opening another one.
            if (tabItems.Any(x => (string)x.Header == name))
            {
                // When several tabs share the name, the most recently added one is selected.
                var ti0 = tabItems.Where(x => (string)x.Header == name).Last();
                Task.Run(() =>
                {
                    this.Dispatcher.Invoke(() => { tcContent.SelectedItem = ti0; });
                });
                return;
            }

            var frame = new Frame()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden
            };
            var ti = new TabItem()
            {
                Header = name,
                Content = frame
            };
            tabItems.Add(ti);
            tcContent.Items.Add(ti);
            // The page is given its tab so its return event can hand that tab back for removal.
            var page = new FlightImagePage()
            {
                TabItem = ti
            };
            page.ReturnEvent += FlightImagePage_ReturnEvent;
            page.Set(flight.Flight);
            frame.Navigate(page);
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() => { tcContent.SelectedItem = ti; });
            });
        }

        /// <summary>
        /// Removes a detail tab both from the tab control and from tabItems, so RefreshFlight will
        /// not try to remove it again.
        /// </summary>
        private void FlightImagePage_ReturnEvent(TabItem ti)
        {
            tcContent.Items.Remove(ti);
            tabItems.Remove(ti);
        }

        /// <summary>
        /// Keeps parent and child check boxes in the sortie tree in step; a null view model is
        /// ignored.
        /// </summary>
        private void CheckChanged(FlightViewModel flight, bool isChecked)
        {
            if (flight == null)
            {
                return;
            }

            // Checking a parent cascades to all children; each child's change raises its own event
            // and climbs back up here.
            if (flight.Children != null && flight.Children.Length != 0)
            {
                flight.Children.ToList().ForEach(x => x.IsChecked = isChecked);
            }

            if (flight.Parent != null)
            {
                var parent = flight.Parent;
                // A parent follows its children only when they all agree; a mixed state leaves the
                // parent as it was.
                if (parent.Children.ToList().All(x => x.IsChecked))
                {
                    parent.IsChecked = true;
                }
                else if (parent.Children.ToList().All(x => !x.IsChecked))
                {
                    parent.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gathers the sorties of checked tree entries, parents first and then their checked
        /// children.
        /// </summary>
        private List<IFlight> GetSelectedFlights()
        {
            var selectedFlights = new List<IFlight>();
            // The tree source is the list that RefreshFlight assigns.
            var list = treeFlight.ItemsSource as List<FlightViewModel>;
            // Both levels are walked, so a checked entry that has its own sortie and also children
            // returns its sortie and any checked children.
            foreach (var vm in list)
            {
                if (vm.Flight != null && vm.IsChecked)
                {
                    selectedFlights.Add(vm.Flight);
                }
                if (vm.Children != null && vm.Children.Length != 0)
                {
                    foreach (var child in vm.Children)
                    {
                        if (child.Flight != null && child.IsChecked)
                        {
                            selectedFlights.Add(child.Flight);
                        }
                    }
                }
            }
            return selectedFlights;
        }

        /// <summary>
        /// Shows the wait text on the UI thread while sorties are built.
        /// </summary>
        private void GenerateFlightStarted()
        {
            this.Dispatcher.Invoke(() =>
            {
                txtWait.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Hides the wait text, then checks in the background whether the photos and the position
        /// data match.
        /// </summary>
        private void GenerateFlightFinished()
        {
            this.Dispatcher.Invoke(() =>
            {
                txtWait.Visibility = Visibility.Collapsed;
            });
            //检查条带文件和设备上照片是否匹配
            Task.Run(() =>
            {
                // A short delay before checking that the position data and the camera photos
                // match; any leftover unassigned photo also raises the warning.
                Task.Delay(200).Wait();
                if (!Device.FlightManager.CheckImageMatch(out string str) || Device.RemainImageFlight.GetAllImage().Count != 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(FindResource("notMatchTip") as string);
                    });
                }
            });
        }
        #endregion

        #endregion
    }
}
