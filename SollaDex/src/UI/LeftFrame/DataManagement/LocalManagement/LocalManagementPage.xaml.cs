/*
 * Builds a WPF page that puts survey data together on a VirtualDevice from local folders. The user
 * picks camera and drone models, loads JPG images for each direction, dewarp (.opt) files and POS
 * position files, then generates flights and works on them. Images and dewarp data are held on the
 * device's five cameras. POS files are registered in Device.GPS.POSFiles before
 * FlightManager.GenerateFlight runs, and the POS tab first writes timestamped copies of them into
 * the GPS folder of DeviceManager.VirtualDevice. Delimited text files need a column mapping:
 * ResetDataGrid previews the first file and collects header combo boxes from the grid's visual
 * tree, and btnCreateFlight_Click turns those choices into parser column indices. RefreshFlight
 * rebuilds a two-level flight tree whose checked flights can be copied, written as POS data or
 * exported as an xlsx block file.
 */
using Microsoft.Win32;
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.Helper;
using SollaDex.Imaging;
using SollaDex.POS;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.DataManagement.CameraManagement;
using SollaDex.UI.LeftFrame.DataManagement.Process;
using SollaDex.UI.RightFrame.Control;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.UI.LeftFrame.DataManagement.LocalManagement
{
    /// <summary>
    /// LocalManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class LocalManagementPage : BaseCopyPage
    {
        /// <summary>
        /// The working device is a VirtualDevice created in the constructor. The dewarp, image, POS
        /// and flight panels on this page all read and fill its cameras, its GPS POS list and its
        /// flight manager.
        /// </summary>
        public IDevice Device { get; set; }
        /// <summary>
        /// The caller's device. This page reads only its Offset, and only in the constructor, to
        /// preselect the camera series and model. A null value just skips that preselection.
        /// </summary>
        public IDevice RealDevice { get; set; }
        /// <summary>
        /// Supported camera models, loaded once when the page is built. Choosing a drone stores it
        /// in SelectedDrone on the matching entry, so these objects carry selection state between
        /// the model and drone combo boxes.
        /// </summary>
        public List<SupportDevice> lstDevice { get; set; } = SupportDevice.GetSupportDeviceList();

        /// <summary>
        /// Set again on every POS file selection: true when every chosen file has the .mrk
        /// extension. Together with isExcelFile it decides whether the parsed summary grid or the
        /// column-mapping grid is shown.
        /// </summary>
        private bool isMarkFile = false;
        private bool isExcelFile = false;

        /// <summary>
        /// Display names for the POS columns, kept index for index with headerDefine (13 entries
        /// each). The constructor replaces them with localized resources in the same order.
        /// Messages about duplicate or missing columns quote from this list.
        /// </summary>
        private List<string> headerSource = new List<string>() { "编号", "组", "视角", "纬度", "经度", "绝对高度", "相对高度", "俯仰角", "横滚角", "航向角", "RTK状态", "拍摄日期", "拍摄时间" };
        /// <summary>
        /// Internal column keys handed to the parser. A header combo box at index n (n ≥ 1) maps to
        /// headerDefine[n - 1], and index 0 means the column is not used. For example, index 4 maps
        /// to "Lat".
        /// </summary>
        private List<string> headerDefine = new List<string>() { "Id", "Group", "Camera", "Lat", "Lon", "AbsAlt", "RltAlt", "Pitch", "Roll", "Yaw", "Q", "Date", "Time" };
        /// <summary>
        /// Folder of the first selected POS file. The per-camera combo boxes hold bare file names,
        /// so btnCreateFlight_Click rebuilds full paths against this folder.
        /// </summary>
        private string selectedDir = "";
        /// <summary>
        /// Paths from the latest POS selection, all sharing one extension. ResetDataGrid previews
        /// only the first one. For the single-file POS type, btnCreateFlight_Click parses each
        /// entry.
        /// </summary>
        private List<string> posFiles = new List<string>();
        /// <summary>
        /// Shared by the preview and flight generation. The ignore count and separators set by
        /// ResetDataGrid, and the column indices set from the header combos, are what
        /// btnCreateFlight_Click parses with.
        /// </summary>
        private POSFileParser posParser = new POSFileParser();
        /// <summary>
        /// Header combo boxes of dgPOS in visual order, so entry i chooses the meaning of data
        /// column i. GetHeaderComboBox refills it after the columns are rebuilt.
        /// </summary>
        private List<ComboBox> lstComboBox = new List<ComboBox>();

        /// <summary>
        /// Flight detail tabs opened from the tree. Each is removed when its page raises
        /// ReturnEvent, and all of them are removed by RefreshFlight.
        /// </summary>
        private List<TabItem> tabItems = new List<TabItem>();

        /// <summary>
        /// The page is built around a new VirtualDevice. Its flight generation events are
        /// subscribed here, so the wait label and the image match check follow every GenerateFlight
        /// call. realDevice may be null.
        /// </summary>
        public LocalManagementPage(IDevice realDevice)
        {
            InitializeComponent();

            Device = new VirtualDevice();
            RealDevice = realDevice;

            Device.FlightManager.GenerateFlightStarted += GenerateFlightStarted;
            Device.FlightManager.GenerateFlightFinished += GenerateFlightFinished;

            // The switch sets tab visibility by device type and throws for any type other than
            // Normal, SingleCamera or NoGPS. The lines after it then show all five tabs and select
            // the basic tab, whichever branch ran.
            switch (Device.Offset.Type)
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
            tiBasic.Visibility = Visibility.Visible;
            tiDewarp.Visibility = Visibility.Visible;
            tiImage.Visibility = Visibility.Visible;
            tiPOS.Visibility = Visibility.Visible;
            tiFlight.Visibility = Visibility.Visible;
            tcContent.SelectedItem = tiBasic;

            // The "Common" version line lists camera series, and picking a series fills the model
            // list through cboCameraSeries_SelectionChanged. Other version lines hide the series
            // selector and offer every supported model directly.
            if (Config.VersionLine == "Common")
            {

                cboCameraSeries.ItemsSource = SupportDevice.GetAllSupportCameraSeries().Select(s => s.NoteName).ToList();
            }
            else
            {
                cboCameraModel.ItemsSource = lstDevice.Select(o => o.NoteName);
                lblCameraSeries.Visibility = Visibility.Collapsed;
                cboCameraSeries.Visibility = Visibility.Collapsed;
            }

            // Preselects the connected device's series and model. Setting the series selection
            // raises its handler, which fills the model list by series NoteName. That list is then
            // replaced by the models matched on CameraSeries before the model itself is selected.
            if (RealDevice != null && RealDevice.Offset != null)
            {
                var currentDevice = RealDevice.Offset;
                var series = currentDevice.Series.NoteName;
                cboCameraSeries.SelectedItem = series;
                var supportDevices = lstDevice.Where(s => s.Series.CameraSeries == currentDevice.Series.CameraSeries).Select(s => s.NoteName).ToList();
                cboCameraModel.ItemsSource = supportDevices;
                cboCameraModel.SelectedItem = RealDevice.Offset.NoteName;
            }

            if (Device.Offset.AllowCustomPOS)
            {
                tiPOS.Visibility = Visibility.Visible;
            }

            // These handlers are attached after the XAML is loaded. Editing the ignore count or
            // toggling any separator box then re-parses the preview through ResetDataGrid.
            txtIgnoreHead.TextChanged += txtIgnoreHead_TextChanged;
            txtIgnoreHead.LostFocus += txtIgnoreHead_LostFocus;
            chkComma.Checked += ChkSplit_Checked;
            chkComma.Unchecked += ChkSplit_Checked;
            chkSemicolon.Checked += ChkSplit_Checked;
            chkSemicolon.Unchecked += ChkSplit_Checked;
            chkSpace.Checked += ChkSplit_Checked;
            chkSpace.Unchecked += ChkSplit_Checked;
            chkTab.Checked += ChkSplit_Checked;
            chkTab.Unchecked += ChkSplit_Checked;
            // The type handler is attached before SelectedIndex is set to 0 below, so it runs once
            // for that assignment and leaves the per-camera file grid collapsed. Index 0 is the
            // single-file type and index 1 the per-camera type.
            cboPOSType.SelectionChanged += CboPOSType_SelectionChanged;

            grdPOSSetting.Visibility = Visibility.Collapsed;
            grdCameraPOSFile.Visibility = Visibility.Collapsed;
            cboPOSType.ItemsSource = new List<string>() { this.FindResource("posType0") as string, this.FindResource("posType1") as string };
            cboPOSType.SelectedIndex = 0;


            // Localized names replace the fixed ones. The order must stay aligned with
            // headerDefine, because both lists are read with the same combo index minus one.
            headerSource = new List<string>() { this.FindResource("number") as string, this.FindResource("group") as string, this.FindResource("camera") as string, this.FindResource("lat") as string, this.FindResource("lon") as string, this.FindResource("absAlt") as string, this.FindResource("rltAlt") as string, this.FindResource("pitch") as string, this.FindResource("roll") as string, this.FindResource("yaw") as string, this.FindResource("rtkFlag") as string, this.FindResource("shotDate") as string, this.FindResource("shotTime") as string };
        }

        /// <summary>
        /// 重置配置信息
        /// </summary>
        public void Reset()
        {
            // Fits the dewarp and image tabs to the device type. For SingleCamera only the down
            // tabs remain, they are selected, and the four side counters are hidden. A type
            // outside the three listed keeps the current visibility.
            switch (Device.Offset.Type)
            {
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
                case DeviceType.SingleCamera:
                    tiFrontDewarp.Visibility = Visibility.Collapsed;
                    tiBackDewarp.Visibility = Visibility.Collapsed;
                    tiLeftDewarp.Visibility = Visibility.Collapsed;
                    tiRightDewarp.Visibility = Visibility.Collapsed;
                    tiFrontImage.Visibility = Visibility.Collapsed;
                    tiBackImage.Visibility = Visibility.Collapsed;
                    tiLeftImage.Visibility = Visibility.Collapsed;
                    tiRightImage.Visibility = Visibility.Collapsed;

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
            }
            // Clearing goes through Device.Cameras, so every camera the device has, not only those
            // on visible tabs, loses its images and gets its count and grid redrawn.
            Device.Cameras.ToList().ForEach(x =>
            {
                x.Value.Images.Clear();
                ResetCameraImage(x.Key);
            });
        }

        /// <summary>
        /// Only panels whose tab is visible are rebuilt, while the flight tree is always rebuilt.
        /// btnFastRead_Click calls this on the UI thread after background flight generation.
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

        #region classic

        private void cboCameraModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With a model chosen, the drone list is refilled and left unselected, and the flight
            // manager's Offset becomes that model. Each camera's dewarp data is then reset from
            // the model, which replaces any distortion values loaded earlier. A cleared selection
            // only empties the drone list.
            if (cboCameraModel.SelectedItem != null)
            {
                var noteName = cboCameraModel.SelectedItem as string;
                var tmpLinq = lstDevice.Where(o => o.NoteName == noteName);
                var device = tmpLinq.FirstOrDefault();
                cboDroneModel.ItemsSource = device.Drones.Select(o => o.Name);
                // Clearing the drone selection makes the user pick a drone again for this model
                // before CheckDeviceAndDroneSelected lets fast read or flight creation go ahead.
                cboDroneModel.SelectedIndex = -1;
                Device.FlightManager.Offset = device;

                //重新选择机型后，需要刷新下各个相机的畸变参数
                Device.Cameras.Values.ToList().ForEach(s =>
                {
                    s.DewarpInfo.Reset(device, s.Direction);
                });

                ResetDewarp();
                Log.Info("重新选择设备机型：" + device.Name);
            }
            else
            {
                cboDroneModel.ItemsSource = null;
            }
        }

        private void cboDroneModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboDroneModel.SelectedItem != null)
            {
                // Looks the model up again from the model combo box, stores the chosen drone on
                // it, and stops if no drone of that name exists. The model then becomes the flight
                // manager's Offset, and dewarp data is reset for each camera.
                var model = lstDevice.Where(o => o.NoteName == (cboCameraModel.SelectedItem as string)).FirstOrDefault();
                model.SelectedDrone = model.Drones.FirstOrDefault(s => s.Name == (cboDroneModel.SelectedItem as string));
                if (model.SelectedDrone == null)
                    return;
                Device.FlightManager.Offset = model as SupportDevice;

                //重新选择机型后，需要刷新下各个相机的畸变参数
                Device.Cameras.Values.ToList().ForEach(x =>
                {
                    x.DewarpInfo.Reset(Device.FlightManager.Offset, x.Direction);
                });
                Log.Info("重新选择飞机机型：" + model.SelectedDrone.Name);

                ResetDewarp();
                // Reset runs last, so any images added before the drone was chosen are cleared
                // from every camera.
                Reset();
            }
        }

        private void btnFastRead_Click(object sender, RoutedEventArgs e)
        {
            // One-step import from a folder: images are assigned to cameras by file name, dewarp
            // files are read from one subfolder, POS text files are registered, and flights are
            // then generated on a worker thread.
            if (!CheckDeviceAndDroneSelected()) return;
            Log.Info("快速读取");
            var dialog = new FolderSelectDialog()
            {
                Title = this.FindResource("selectFolder") as string
            };
            if (dialog.ShowDialog() == false) return;
            string path = dialog.FileName;
            // The search is recursive. Each camera receives every image whose name contains its
            // direction abbreviation in one of three forms (as stored, upper-cased, or the second
            // abbreviation upper-cased), sorted by name. An image matching abbreviations of
            // several directions goes to each of those cameras.
            string[] images = Directory.GetFiles(path, "*.JPG", SearchOption.AllDirectories);
            Device.Cameras.ToList().ForEach(x =>
            {
                string abbr1 = Camera.DirectionNameAbbr[x.Key];
                string abbr2 = Camera.DirectionNameAbbr[x.Key].ToUpper();
                string abbr3 = Camera.DirectionNameAbbr2[x.Key].ToUpper();
                var lstImage = images.Where(y => Path.GetFileName(y).Contains(abbr1) || Path.GetFileName(y).Contains(abbr2) || Path.GetFileName(y).Contains(abbr3)).Select(y => new FileInfo(y)).OrderBy(y => y.Name);
                // Existing image lists are replaced, not appended to.
                x.Value.Images.Clear();
                x.Value.Images.AddRange(lstImage);
            });

            // Dewarp files come from an immediate subfolder whose name is not one of the
            // per-direction image folder names. When several qualify, the last one enumerated
            // wins. When none qualify, dewarp data stays as it was.
            var lstDir = Directory.GetDirectories(path).ToList();
            string[] excludeDir = new string[] { "h", "q", "x", "y", "z", "back", "front", "down", "right", "left" };
            string optDir = "";
            lstDir.ForEach(s =>
            {
                DirectoryInfo dir = new DirectoryInfo(s);
                if (!excludeDir.Contains(dir.Name))
                    optDir = s;
            });

            if (!string.IsNullOrEmpty(optDir) && Directory.Exists(optDir))
            {
                Device.Cameras.Values.ToList().ForEach(x =>
                {
                    // A failing .opt file is logged and skipped so the remaining cameras still
                    // load theirs. A camera without a file keeps its current dewarp data.
                    try
                    {
                        string file = Path.Combine(optDir, Camera.DirectionNameAbbr[x.Direction] + ".opt");
                        if (File.Exists(file))
                        {
                            x.DewarpInfo.ParseFile(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("读取本地照片畸变参数异常");
                        Log.Warn($"{ex.Message}||{ex.StackTrace}");
                    }
                });
            }

            // Only .txt files, searched recursively, whose name without extension ends in an
            // underscore-separated part of exactly four characters count as POS files. For
            // example, "a_b_0001.txt" ends in "0001" and is kept, while "notes.txt" is one part of
            // five characters and is dropped.
            var posTxts = Directory.GetFiles(path, "*.txt", SearchOption.AllDirectories).Select(y => new FileInfo(y)).Where(y => { var x = y.Name.Replace(y.Extension, "").Split('_'); if (x[x.Length - 1].Length == 4)return true; return false;}).OrderBy(y => y.Name);

            // The registered POS list is replaced, not extended.
            Device.GPS.POSFiles.Clear();
            Device.GPS.POSFiles.AddRange(posTxts);

            // GenerateFlight runs on a worker thread so the UI stays responsive. The tab switch
            // and Refresh are marshalled back with Dispatcher.Invoke, and the Started and Finished
            // handlers show the wait label in between.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    tcContent.SelectedItem = tiFlight;
                });
                Device.FlightManager.GenerateFlight();
                Dispatcher.Invoke(() =>
                {
                    Refresh();
                });
            });
        }

        private void btnSelectDewarpDir_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("选择畸变参数文件夹");
            var diag = new FolderSelectDialog
            {
                Title = this.FindResource("selectDewarpDir") as string
            };
            if (diag.ShowDialog() == false)
                return;
            string dir = diag.FileName;

            // Rejects an empty folder. It then requires one .opt file per direction, or only the
            // down file for a SingleCamera model. All missing names are joined with "、" into a
            // single message, and nothing is copied.
            if (Directory.GetFiles(dir).Length == 0)
            {
                MyMessageBox.Show("文件夹中没有文件，请检查!", "提示");
                return;
            }
            string lackNames = "";

            Camera.Directions.ForEach(x =>
            {
                if (Device.FlightManager.Offset.Type == DeviceType.SingleCamera && x != CameraDirection.Down)
                {
                    return;
                }
                string name = Camera.DirectionNameAbbr[x] + ".opt";
                if (!File.Exists(Path.Combine(dir, name)))
                {
                    if (lackNames != "")
                    {
                        lackNames += "、";
                    }
                    lackNames += name;
                }
            });
            if (lackNames != "")
            {
                MyMessageBox.Show(this.FindResource("dirLackDewarpFile") as string + lackNames, "提示");
                return;
            }

            // Every direction's file found in the folder is copied into the cameraInfo folder
            // under Device.GPS.Path, overwriting files already there. GetDeviceDetail is then
            // called, and the dewarp panel is redrawn from the cameras' DewarpInfo.
            Camera.Directions.ForEach(x =>
            {
                string optFileName = Camera.DirectionNameAbbr[x] + ".opt";
                string optFileName2 = Path.Combine(dir, optFileName);
                string optFileName3 = Path.Combine(Device.GPS.Path, "cameraInfo\\" + optFileName);
                if (File.Exists(optFileName2))
                {
                    File.Copy(optFileName2, optFileName3, true);
                }
            });

            Device.GetDeviceDetail();
            ResetDewarp();
        }

        private void btnResetDewarp_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("重置畸变参数文件夹");
            if (!MyMessageBox.ShowYesNo(this.FindResource("resetDewarpTip") as string, this.FindResource("tip") as string))
                return;
            // After confirmation, each direction's .opt file is deleted from the cameraInfo
            // folder, and a failed delete is logged before the loop goes on. Each camera's dewarp
            // data is then reset from the model held by the flight manager.
            Camera.Directions.ForEach(x =>
            {
                string fileName2 = Device.GPS.Path + "\\cameraInfo\\" + Camera.DirectionNameAbbr[x] + ".opt";
                if (File.Exists(fileName2))
                {
                    try
                    {
                        File.Delete(fileName2);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
            });
            Device.Cameras.Values.ToList().ForEach(x =>
            {
                x.DewarpInfo.Reset(Device.FlightManager.Offset, x.Direction);
            });

            ResetDewarp();
        }

        /// <summary>
        /// 重置畸变参数窗口
        /// </summary>
        private void ResetDewarp()
        {
            // Pushes the five cameras' dewarp data into their panels. All five are set even when
            // some tabs are hidden for a single-camera model.
            diFront.Set(Device.FrontCamera.DewarpInfo, true);
            diBack.Set(Device.BackCamera.DewarpInfo, true);
            diLeft.Set(Device.LeftCamera.DewarpInfo, true);
            diRight.Set(Device.RightCamera.DewarpInfo, true);
            diDown.Set(Device.DownCamera.DewarpInfo, true);
        }

        /// <summary>
        /// 拷贝照片按钮
        /// </summary>
        private void btnCopyImage_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("拷贝相机所有照片");
            string path = "";
            // The folder dialog reopens until the chosen path has no character in the range U+4E00
            // to U+9FA5. Cancelling returns without copying.
            while (true)
            {
                var dialog = new FolderSelectDialog()
                {
                    Title = this.FindResource("selectFolder") as string
                };
                if (dialog.ShowDialog() == false) return;
                path = dialog.FileName;
                if (System.Text.RegularExpressions.Regex.IsMatch(path, "[\u4e00-\u9fa5]"))
                {
                    MyMessageBox.Show(this.FindResource("cannotContainChinese") as string, "提示");
                }
                else
                {
                    break;
                }
            }

            // The task is initialized before it goes to the progress page, and the page is reset
            // before navigation. StartProcess is called only after the page has been navigated to.
            var task = new CopyImageTask(Device);
            task.CopyPath = path;
            task.Init();

            var pro = new DataCopyImageProcessPage(Device);
            pro.CopyTask = task;
            pro.ParentPage = this;
            pro.Reset();

            NavigationService.Navigate(pro);
            pro.StartProcess();
        }

        /// <summary>
        /// 清空相机照片数据
        /// </summary>
        private void btnClearCamera_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("清空相机");
            // Needs confirmation first. As with copying, a ClearCameraTask is initialized and
            // given to a progress page that is reset and navigated to before StartProcess.
            if (!MyMessageBox.ShowYesNo(this.FindResource("clearCameraTip") as string, this.FindResource("warn") as string))
                return;
            var task = new ClearCameraTask(Device);
            task.Init();

            var pro = new DataClearCameraProcessPage(Device);
            pro.ClearCameraTask = task;
            pro.ParentPage = this;
            pro.Reset();

            this.NavigationService.Navigate(pro);
            pro.StartProcess();
        }

        /// <summary>
        /// 重置相机图片
        /// </summary>
        private void ResetImagePanel()
        {
            // Redraws the count and grid for each direction. The image panels are shown only when
            // Device is a VirtualDevice, which is the type the constructor creates.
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

        private void ResetCameraImage(CameraDirection direction)
        {
            // The grid source is set to null before the list is assigned again, because assigning
            // the same list reference would not make the grid re-read rows added or removed since.
            // The count text is taken at the same moment.
            switch (direction)
            {
                case CameraDirection.Front:
                    txtFrontImage.Text = Device.FrontCamera.Images.Count.ToString();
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
        /// 导入整个文件夹到照片
        /// </summary>
        private void AddAllImage()
        {
            Log.Info("一键导入照片");
            var dialog = new FolderSelectDialog()
            {
                Title = this.FindResource("addDir") as string
            };
            if (dialog.ShowDialog() == false) return;
            string path = dialog.FileName;
            // Only immediate subfolders are examined. A folder named x or down feeds the down
            // camera, q or front the front, h or back the back, y or right the right, and z or
            // left the left, matched case-sensitively. Images are appended, and other folders are
            // ignored.
            foreach (var dir in Directory.GetDirectories(path))
            {
                if (!Directory.Exists(dir))
                    continue;
                // The last backslash-separated part is the folder name; for "...\data\front" it is
                // "front".
                var splitDir = dir.Split('\\');
                switch (splitDir[splitDir.Length - 1])
                {
                    case "x":
                    case "down":
                        AddImageDir(CameraDirection.Down, dir);
                        break;
                    case "q":
                    case "front":
                        AddImageDir(CameraDirection.Front, dir);
                        break;
                    case "h":
                    case "back":
                        AddImageDir(CameraDirection.Back, dir);
                        break;
                    case "y":
                    case "right":
                        AddImageDir(CameraDirection.Right, dir);
                        break;
                    case "z":
                    case "left":
                        AddImageDir(CameraDirection.Left, dir);
                        break;
                }
            }
        }

        /// <summary>
        /// 增加照片
        /// </summary>
        /// <param name="direction"></param>
        private void AddImage(CameraDirection direction)
        {
            Log.Info("添加照片" + Camera.DirectionName[direction]);
            var dialog = new System.Windows.Forms.OpenFileDialog()
            {
                Title = this.FindResource("addImage") as string,
                Multiselect = true,
                Filter = "(*.JPG)|*.JPG"
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            // Selected files are appended, so choosing a file that is already listed adds it a
            // second time. The dialog filter offers only .JPG files.
            Device.Cameras[direction].Images.AddRange(dialog.FileNames.Select(x => new FileInfo(x)));
            ResetCameraImage(direction);
        }

        /// <summary>
        /// 增加照片到文件夹
        /// </summary>
        /// <param name="direction"></param>
        private void AddImageDir(CameraDirection direction)
        {
            Log.Info("添加照片文件夹" + Camera.DirectionName[direction]);
            var dialog = new FolderSelectDialog()
            {
                Title = this.FindResource("addDir") as string
            };
            if (dialog.ShowDialog() == false) return;

            // Every .JPG below the chosen folder, found recursively, is appended in file-name
            // order.
            var lstImageInfo = Directory.GetFiles(dialog.FileName, "*.JPG", SearchOption.AllDirectories).Select(x => new FileInfo(x)).OrderBy(x => x.Name);

            Device.Cameras[direction].Images.AddRange(lstImageInfo);
            ResetCameraImage(direction);
        }

        private void AddImageDir(CameraDirection direction, string path)
        {
            Log.Info("添加照片文件夹" + Camera.DirectionName[direction]);
            // Same as the dialog overload, but the folder has already been chosen by AddAllImage.
            var lstImageInfo = Directory.GetFiles(path, "*.JPG", SearchOption.AllDirectories).Select(x => new FileInfo(x)).OrderBy(x => x.Name);
            Device.Cameras[direction].Images.AddRange(lstImageInfo);
            ResetCameraImage(direction);
        }

        /// <summary>
        /// 清空照片
        /// </summary>
        /// <param name="direction"></param>
        private void ClearImage(CameraDirection direction)
        {
            Log.Info("清空照片" + Camera.DirectionName[direction]);
            if (!MyMessageBox.ShowYesNo(this.FindResource("sureToClear") as string, this.FindResource("tip") as string))
                return;
            // After confirmation only this direction's list is emptied, and its count and grid are
            // redrawn.
            Device.Cameras[direction].Images.Clear();
            ResetCameraImage(direction);
        }

        private void btnAddAllPhoto_Click(object sender, RoutedEventArgs e)
        {
            AddAllImage();
        }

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

        #region POS panel

        private int IgnoreLineCount
        {
            get
            {
                // Header lines the parser skips. Text that is not an integer, or is negative,
                // counts as 0. For example, "3" gives 3, while "-2" and "abc" give 0.
                int count = 0;
                if (int.TryParse(txtIgnoreHead.Text, out count) && count >= 0)
                {
                    return count;
                }
                return 0;
            }
        }

        private List<char> SplitChars
        {
            get
            {
                // Separators are listed in fixed order: comma, semicolon, space, tab. With no box
                // checked, the list is empty.
                var lst = new List<char>();
                if (chkComma.IsChecked == true)
                    lst.Add(',');
                if (chkSemicolon.IsChecked == true)
                    lst.Add(';');
                if (chkSpace.IsChecked == true)
                    lst.Add(' ');
                if (chkTab.IsChecked == true)
                    lst.Add('\t');
                return lst;
            }
        }

        private void ResetPOSPanel()
        {
            // Hides both POS setting grids and empties the file list views. posFiles and the
            // parser's column mapping are kept.
            grdPOSSetting.Visibility = Visibility.Collapsed;
            grdPOSSetting2.Visibility = Visibility.Collapsed;
            lvPOSFiles.ItemsSource = null;
            dgMarkFile.ItemsSource = null;

        }

        private void tiPOS_GotFocus(object sender, RoutedEventArgs e)
        {
            // Each time the POS tab gets focus, the header combo boxes are collected again and the
            // parser's detected columns are reapplied. This overwrites any manual choice on a
            // column the parser recognized.
            GetHeaderComboBox();
            SetComboBoxSelection();
        }

        /// <summary>
        /// 重新选择POS文件
        /// </summary>
        private void btnReselectPOSFiles_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("选择POS文件夹");
            var dialog = new OpenFileDialog()
            {
                Title = "选择POS文件",
                Multiselect = true
            };
            if (dialog.ShowDialog() != true) return;
            posFiles = dialog.FileNames.ToList();
            // All files must share one extension, compared without regard to case. Mixing, for
            // example, .txt and .MRK clears the selection and stops.
            if (posFiles.Select(x => Path.GetExtension(x).ToUpper()).Distinct().Count() != 1)
            {
                MyMessageBox.Show("不能选择多种文件类型", "提示");
                posFiles = new List<string>();
                return;
            }
            selectedDir = Path.GetDirectoryName(posFiles.First());

            // .mrk and .xls/.xlsx files are parsed straight into POS lists and shown in
            // dgMarkFile. Any other extension is treated as delimited text and goes to the
            // column-mapping grid.
            isMarkFile = posFiles.All(x => Path.GetExtension(x).ToLower() == ".mrk");
            isExcelFile = posFiles.All(x => { var ext = Path.GetExtension(x).ToLower(); return ext == ".xls" || ext == ".xlsx"; });

            if (posFiles.Count == 0)
            {
                grdPOSSetting.Visibility = Visibility.Collapsed;
                grdPOSSetting2.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (isMarkFile || isExcelFile)
                {
                    grdPOSSetting.Visibility = Visibility.Collapsed;
                    grdPOSSetting2.Visibility = Visibility.Visible;

                    var lstPOSInfo = new List<List<POSInfo>>();
                    var lstPOSFilles = new List<POSFileViewModel>();
                    // A parse error in any file shows its message and ends the display of the
                    // whole selection, but posFiles still holds the new paths.
                    try
                    {
                        if (isMarkFile)
                        {
                            var parser = new MarkFileParser();
                            posFiles.ForEach(x =>
                            {
                                parser.ParseFile(x);
                                lstPOSInfo.Add(parser.POSList);
                            });
                        }
                        else
                        {
                            var parser = new ExcelFileParser();
                            posFiles.ForEach(x =>
                            {
                                parser.ParseFile(x);
                                lstPOSInfo.Add(parser.POSList);
                            });

                        }
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, "Error");
                        return;
                    }

                    // One view model is built per file, with its parsed rows copied into a new
                    // list and per-direction counts for the summary grid. The first file is
                    // selected so its rows appear in dgMarkPOS.
                    for (int i = 0; i < posFiles.Count; i++)
                    {
                        var pos = new POSFileViewModel()
                        {
                            FileName = Path.GetFileName(posFiles[i]),
                            FilePath = posFiles[i],
                            POSList = new List<POSInfo>(lstPOSInfo[i]),
                            FrontCount = lstPOSInfo[i].Count(x => x.Direction == CameraDirection.Front),
                            BackCount = lstPOSInfo[i].Count(x => x.Direction == CameraDirection.Back),
                            LeftCount = lstPOSInfo[i].Count(x => x.Direction == CameraDirection.Left),
                            RightCount = lstPOSInfo[i].Count(x => x.Direction == CameraDirection.Right),
                            DownCount = lstPOSInfo[i].Count(x => x.Direction == CameraDirection.Down)
                        };
                        lstPOSFilles.Add(pos);
                    }

                    dgMarkFile.ItemsSource = null;
                    dgMarkFile.ItemsSource = lstPOSFilles;
                    if (lstPOSFilles.Count != 0)
                    {
                        dgMarkFile.SelectedIndex = 0;
                    }
                }
                else
                {
                    grdPOSSetting.Visibility = Visibility.Visible;
                    grdPOSSetting2.Visibility = Visibility.Collapsed;

                    lvPOSFiles.ItemsSource = null;
                    lvPOSFiles.ItemsSource = posFiles;
                    // Each per-camera combo box offers the file names plus a "NULL" entry for a
                    // slot with no file. The defaults expect files named 1 to 5: 1.txt front,
                    // 2.txt right, 3.txt down, 4.txt back, 5.txt left, the slot numbers
                    // btnCreateFlight_Click uses. A missing name leaves that combo unselected
                    // because IndexOf returns -1.
                    var strs = posFiles.Select(x => Path.GetFileName(x)).ToList();
                    strs.Add("NULL");
                    cboFrontPOSFile.ItemsSource = strs;
                    cboBackPOSFile.ItemsSource = strs;
                    cboLeftPOSFile.ItemsSource = strs;
                    cboRightPOSFile.ItemsSource = strs;
                    cboDownPOSFile.ItemsSource = strs;

                    cboFrontPOSFile.SelectedIndex = strs.IndexOf("1.txt");
                    cboBackPOSFile.SelectedIndex = strs.IndexOf("4.txt");
                    cboLeftPOSFile.SelectedIndex = strs.IndexOf("5.txt");
                    cboRightPOSFile.SelectedIndex = strs.IndexOf("2.txt");
                    cboDownPOSFile.SelectedIndex = strs.IndexOf("3.txt");
                    ResetDataGrid();
                }
            }
        }

        /// <summary>
        /// 选择POS类型下拉框
        /// </summary>
        private void CboPOSType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1, the per-camera type, shows the grid of per-direction file choices; index 0
            // hides it.
            grdCameraPOSFile.Visibility = cboPOSType.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;

        }

        private void txtIgnoreHead_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The preview is re-parsed only for a valid non-negative count. Partial input such as
            // "-", or an empty box, leaves the grid as it was.
            int count = 0;
            if (!int.TryParse(txtIgnoreHead.Text, out count))
            {
                return;
            }
            if (count >= 0)
            {
                ResetDataGrid();
            }
        }

        private void txtIgnoreHead_LostFocus(object sender, RoutedEventArgs e)
        {
            // A value that is still invalid when the box loses focus is reset to "0". That raises
            // TextChanged, which re-parses with no skipped lines.
            int count = 0;
            if (int.TryParse(txtIgnoreHead.Text, out count) && count >= 0)
            {
                return;
            }
            txtIgnoreHead.Text = "0";
        }

        private void ChkSplit_Checked(object sender, RoutedEventArgs e)
        {
            ResetDataGrid();
        }


        /// <summary>
        /// 动态列载入
        /// </summary>
        private void ResetDataGrid()
        {
            // The preview is rebuilt from the first selected file with the current ignore count
            // and separators. Nothing happens until files are selected.
            if (posFiles.Count == 0)
            {
                return;
            }
            posParser.IgnoreLineCount = IgnoreLineCount;
            posParser.SplitChars = SplitChars.ToArray();
            posParser.ParseFile(posFiles.First());
            // The grid gets as many columns as the longest parsed row, so an empty parse gives no
            // columns at all.
            int maxColumnCount = 0;
            if (posParser.Content.Count > 0)
            {
                maxColumnCount = posParser.Content.Max(x => x.Count);
            }
            //先移除所有的列
            dgPOS.ItemsSource = null;
            dgPOS.Columns.Clear();
            //添加动态列
            for (int i = 0; i < maxColumnCount; i++)
            {
                // Column i shows the property "property" + i under the header "column" + i. The
                // combo boxes GetHeaderComboBox finds sit inside these headers.
                DataGridTextColumn textColumn = new DataGridTextColumn
                {
                    Header = "column" + i,
                    Binding = new Binding("property" + i),
                    Width = new DataGridLength(115)
                };
                dgPOS.Columns.Add(textColumn);
            }
            //创建数据源
            var lstDyDataDridModel = new List<dynamic>();
            for (int i = 0; i < posParser.Content.Count; i++)
            {
                var row = posParser.Content[i];
                dynamic item = new DyDataDridModel();
                // A shorter row gets properties only for the cells it actually has.
                for (int j = 0; j < maxColumnCount && j < row.Count; j++)
                {
                    item.AddProperty("property" + j.ToString(), row[j], "column" + j.ToString());
                }
                lstDyDataDridModel.Add(item);
            }
            //添加数据源到dataGrid控件中
            dgPOS.ItemsSource = lstDyDataDridModel;
            // Header combo boxes exist only once WPF has generated the new header visuals. The
            // lookup therefore waits 500 ms on a worker thread, then runs on the UI thread to
            // collect them and apply the parser's detected columns.
            Task.Run(() =>
            {
                Task.Delay(500).Wait();
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        GetHeaderComboBox();
                        SetComboBoxSelection();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                        throw;
                    }
                });
            });
        }

        private void GetHeaderComboBox()
        {
            // When the grid has no visual children yet, for example before its template is
            // applied, lstComboBox is left untouched.
            if (VisualTreeHelper.GetChildrenCount(dgPOS) == 0)
            {
                return;
            }
            lstComboBox.Clear();
            // A fixed walk through first and second children leads from the DataGrid down to the
            // panel that holds the column headers. It depends on the exact visual structure of the
            // grid's template.
            DependencyObject obj = VisualTreeHelper.GetChild(dgPOS, 0);
            obj = VisualTreeHelper.GetChild(obj, 0);
            obj = VisualTreeHelper.GetChild(obj, 0);
            obj = VisualTreeHelper.GetChild(obj, 1);
            obj = VisualTreeHelper.GetChild(obj, 0);
            obj = VisualTreeHelper.GetChild(obj, 1);
            obj = VisualTreeHelper.GetChild(obj, 0);
            // Headers are taken in visual order. Collection stops at the first child that is not a
            // header with content or whose first child is not a Grid. A Grid whose first child is
            // not a ComboBox throws.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject column = VisualTreeHelper.GetChild(obj, i);
                if (column == null || !(column is DataGridColumnHeader) || VisualTreeHelper.GetChildrenCount(column) == 0)
                {
                    break;
                }
                column = VisualTreeHelper.GetChild(column, 0);
                if (column == null || !(column is Grid))
                {
                    break;
                }
                var cboHeader = VisualTreeHelper.GetChild(column, 0) as ComboBox;
                if (cboHeader == null)
                {
                    throw new Exception();
                }
                lstComboBox.Add(cboHeader);
            }
        }


        /// <summary>
        /// 设置默认选项状态
        /// </summary>
        private void SetComboBoxSelection()
        {
            // For each column the parser detected, the first headerDefine key found among its
            // NameSelections is selected, shifted by one for the empty first item. For example, a
            // column at index 2 whose NameSelections contain "Lat" sets combo 2 to index 4.
            // Columns with index -1, columns beyond the combo count, and columns with no known key
            // are left alone.
            foreach (var pair in posParser.DicColumn)
            {
                if (pair.Value.Index != -1 && pair.Value.Index < lstComboBox.Count
                    && headerDefine.Any(x => posParser.DicColumn[pair.Key].NameSelections.Contains(x)))
                {
                    int selectedIndex = headerDefine.IndexOf(headerDefine.First(x => posParser.DicColumn[pair.Key].NameSelections.Contains(x)));
                    lstComboBox[pair.Value.Index].SelectedIndex = selectedIndex + 1;
                }
            }
        }

        #endregion POS panel

        private void dgMarkFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The row grid is cleared first, so a deselection leaves it empty instead of showing
            // the previous file.
            dgMarkPOS.ItemsSource = null;
            var select = dgMarkFile.SelectedItem as POSFileViewModel;
            if (select == null)
            {
                return;
            }
            dgMarkPOS.ItemsSource = select.POSList;
        }

        /// <summary>
        /// 选择POS生成flight
        /// </summary>
        private void btnCreateFlight2_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("使用选择的POS生成架次2");
            // The POS list is emptied before the null check, so with no parsed files shown, no POS
            // file stays registered.
            Device.GPS.POSFiles.Clear();
            var lstPOS = dgMarkFile.ItemsSource as List<POSFileViewModel>;
            if (lstPOS == null)
            {
                return;
            }
            foreach (var pos in lstPOS)
            {
                string source = pos.FilePath;
                // Each file is copied into the GPS folder of DeviceManager.VirtualDevice under a
                // name made of the current time to the microsecond, then "_000", then the original
                // name, for example "<time>_000a.MRK". That copy is what gets registered.
                string newFilePath = Path.Combine(DeviceManager.VirtualDevice.GPS.Path, string.Format("{0:yyyyMMdd_HHmmss_ffffff}_000{1}", DateTime.Now, Path.GetFileName(source)));
                File.Copy(source, newFilePath);
                Device.GPS.POSFiles.Add(new FileInfo(newFilePath));
            }
            // GenerateFlight is called directly on the UI thread here, before RefreshFlight
            // rebuilds the tree. The tab switch is queued through a worker thread.
            Device.FlightManager.GenerateFlight();
            RefreshFlight();
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    tcContent.SelectedItem = tiFlight;
                });
            });
        }

        /// <summary>
        /// 选择POS生成flight
        /// </summary>
        private void btnCreateFlight_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckDeviceAndDroneSelected()) return;
            Log.Info("使用选择的POS生成架次");
            // For the per-camera type, at least one slot must have a selection. Choosing "NULL"
            // counts as a selection and passes this check.
            if (cboPOSType.SelectedIndex == 1 &&
                cboFrontPOSFile.SelectedIndex == -1 &&
                cboBackPOSFile.SelectedIndex == -1 &&
                cboLeftPOSFile.SelectedIndex == -1 &&
                cboRightPOSFile.SelectedIndex == -1 &&
                cboDownPOSFile.SelectedIndex == -1)
            {
                MyMessageBox.Show(this.FindResource("notChooseEachPOSFile") as string, "提示");
                return;
            }

            // Rebuilds the column mapping from the header combos: combo i with selection n > 0
            // assigns headerDefine[n - 1] to column i. A key that is already taken stops with a
            // message naming the column. For example, combos 0 and 3 both set to latitude report
            // latitude as defined twice.
            posParser.ResetHeadDefine();
            for (int i = 0; i < lstComboBox.Count; i++)
            {
                var combo = lstComboBox[i];
                if (combo.SelectedIndex != -1 && combo.SelectedIndex != 0)
                {
                    var define = headerDefine[combo.SelectedIndex - 1];
                    if (posParser.GetIndex(define) != -1)
                    {
                        string original = headerSource[combo.SelectedIndex - 1];
                        MyMessageBox.Show(string.Format(this.FindResource("repeatDefineColumn") as string, original), "提示");
                        return;
                    }
                    posParser.SetIndex(define, i);
                }
            }
            // MaxIndex is the highest mapped column index, and -1 means no column was mapped at
            // all.
            posParser.MaxIndex = posParser.DicColumn.Values.Max(c => c.Index);
            if (posParser.MaxIndex == -1)
            {
                MyMessageBox.Show(this.FindResource("chooseColumnFirst") as string, "提示");
                return;
            }
            string lackColumn = "";
            // Collects localized names of unmapped keys for a yes/no warning. Under the per-camera
            // type a missing camera column is not reported, because each file's slot number
            // supplies it. The name comparison works because headerSource was filled from the same
            // resources.
            for (int i = 0; i < headerDefine.Count; i++)
            {
                if (posParser.GetIndex(headerDefine[i]) == -1)
                {
                    if (cboPOSType.SelectedIndex == 1 && headerSource[i] == this.FindResource("camera") as string)
                    {
                        continue;
                    }
                    if (lackColumn != "")
                    {
                        lackColumn += "、";
                    }
                    lackColumn += headerSource[i];
                }
            }
            if (lackColumn != "" && !MyMessageBox.ShowYesNo(string.Format(this.FindResource("hasNotDefinedColumn") as string, lackColumn), this.FindResource("tip") as string))
            {
                return;
            }
            // With automatic header detection off, ParseFile uses the mapping just set instead of
            // detecting one. It is switched back on after the files are written.
            posParser.AutoParseHead = false;
            Device.GPS.POSFiles.Clear();
            if (cboPOSType.SelectedIndex == 0)
            {
                // Single-file type: each file is parsed and written as its own timestamped copy.
                // For a SingleCamera model, EditContent is called with "Camera" and "3", the down
                // slot's number in the per-camera order. A missing Q column gets "50".
                foreach (var file in posFiles)
                {
                    posParser.ParseFile(file);
                    if (Device.FlightManager.Offset.Type == DeviceType.SingleCamera)
                    {
                        posParser.EditContent("Camera", "3");
                    }
                    if (posParser.GetIndex("Q") == -1)
                    {
                        posParser.EditContent("Q", "50");
                    }
                    string source = Path.Combine(DeviceManager.VirtualDevice.GPS.Path, string.Format("{0:yyyyMMdd_HHmmss_ffffff}_000{1}", DateTime.Now, Path.GetFileName(file)));
                    posParser.WriteToFile(source, true, true);
                    Device.GPS.POSFiles.Add(new FileInfo(source));
                }
            }
            else
            {
                var lstContent = new List<List<string>>();
                // The slot order front, right, down, back, left gives slot numbers 1 to 5,
                // matching the default file names chosen in btnReselectPOSFiles_Click. Unset and
                // "NULL" slots are skipped.
                var cboFiles = new string[] { cboFrontPOSFile.SelectedItem as string, cboRightPOSFile.SelectedItem as string, cboDownPOSFile.SelectedItem as string, cboBackPOSFile.SelectedItem as string, cboLeftPOSFile.SelectedItem as string };

                // Whether Q and Camera are mapped is decided once, from the header mapping, and
                // applies to every slot file.
                bool isNoQ = posParser.GetIndex("Q") == -1;
                bool isNoCamera = posParser.GetIndex("Camera") == -1;
                for (int i = 0; i < cboFiles.Length; i++)
                {
                    var file = cboFiles[i];
                    if (file == null || file == "NULL")
                        continue;

                    string source = Path.Combine(selectedDir, file);
                    posParser.ParseFile(source);
                    if (isNoQ)
                    {
                        posParser.EditContent("Q", "50");
                    }

                    // Only rows whose camera column equals this file's slot number (1 to 5) are
                    // kept, so a file mapped to the front slot contributes only rows marked "1";
                    // without a camera column every row is kept and given the slot number.
                    if (isNoCamera)
                    {
                        posParser.EditContent("Camera", (i + 1).ToString());
                    }
                    var camIndex = posParser.GetIndex("Camera");
                    var lstLine = posParser.Content.Where(o => isNoCamera || (camIndex >= 0 && camIndex < o.Count && o[camIndex] == (i + 1).ToString())).ToList();
                    lstContent.AddRange(lstLine);
                }

                // No rows remain when no slot had a file or when no row's camera value matched its
                // slot.
                if (lstContent.Count == 0)
                {
                    MyMessageBox.Show(this.FindResource("notChooseEachPOSFile") as string, "提示");
                    return;
                }

                // All kept rows go into one combined file with a timestamped "_0001.txt" name,
                // registered as the only POS file.
                posParser.Content = lstContent;
                string sourceTmp = Path.Combine(DeviceManager.VirtualDevice.GPS.Path, string.Format("{0:yyyyMMdd_HHmmss_ffffff}_0001.txt", DateTime.Now));
                posParser.WriteToFile(sourceTmp, true, true);
                Device.GPS.POSFiles.Add(new FileInfo(sourceTmp));
            }
            posParser.AutoParseHead = true;
            // AutoParseHead is back on before generation, which again runs on the UI thread ahead
            // of RefreshFlight.
            Device.FlightManager.GenerateFlight();
            RefreshFlight();
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    tcContent.SelectedItem = tiFlight;
                });
            });
        }

        #region flight panel

        /// <summary>
        /// Root nodes of the flight tree, rebuilt by RefreshFlight and read back through
        /// treeFlight.ItemsSource.
        /// </summary>
        public List<FlightViewModel> ViewModels { get; set; }

        public override void RefreshFlight()
        {
            // Nodes are built only while the device reports Connected; otherwise the tree is
            // emptied. A node for RemainImageFlight comes first when its DicImage lists hold any
            // images. It is followed by a survey root whose children are the device's flights,
            // each pointing back to it. With no flights, the root gets the second caption instead.
            ViewModels = new List<FlightViewModel>();
            if (Device.State == DeviceState.Connected)
            {
                if (Device.RemainImageFlight.DicImage.Values.Sum(x => x.Count) != 0)
                {
                    ViewModels.Add(new FlightViewModel(Device.RemainImageFlight, 0));
                }
                ViewModels.Add(new FlightViewModel(0) { Name = this.FindResource("surveyFlight") as string, Date = null });
                if (Device.Flights.Count() != 0)
                {
                    ViewModels.Last().Children = Device.Flights.Select(x => new FlightViewModel(x, 1) { Parent = ViewModels.Last() }).ToArray();
                }
                else
                {
                    ViewModels.Last().Name = this.FindResource("surveyFlight2") as string;
                }
            }
            //UI更新
            this.Dispatcher.Invoke(() =>
            {
                // Runs through Dispatcher.Invoke so it also works when called from another thread.
                // Every open flight detail tab is closed, because the tree it came from is being
                // rebuilt.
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
            // The check box's DataContext is its tree node, and CheckChanged passes the new state
            // to related nodes.
            var vm = (sender as System.Windows.Controls.CheckBox).DataContext as FlightViewModel;
            CheckChanged(vm, true);
        }

        private void chkFlight_Unchecked(object sender, RoutedEventArgs e)
        {
            var vm = (sender as System.Windows.Controls.CheckBox).DataContext as FlightViewModel;
            CheckChanged(vm, false);
        }

        /// <summary>
        /// 重命名选中的架次
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFlightRename_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Renames every checked flight, using the first one's name to prefill the dialog.
            // Cancelling changes nothing.
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show(this.FindResource("notSelectFlight") as string, "提示");
                return;
            }

            string rename = "";
            string otherName = "";
            string fn = flights.FirstOrDefault().FlightName;
            var names = fn.Split('_');
            // Names of the form "A_B_C" are treated as prefix plus "B_C": renaming to "X" gives
            // "X_B_C", an empty name gives "B_C". The first selected flight sets the default
            // prefix; each flight keeps its own "B_C" part, and other names get "X_" prepended or
            // are left as they are.
            if (names.Length == 3)
            {
                rename = names[0];
                otherName = names[1] + "_" + names[2];
            }
            var rnWin = new RenameWindow(rename);
            if (rnWin.ShowDialog() == true)
            {
                rename = rnWin.Rename;
            }
            else
            {
                return;
            }

            foreach (var fcop in flights)
            {
                var ownNames = fcop.FlightName.Split('_');
                if (ownNames.Length == 3)
                {
                    otherName = ownNames[1] + "_" + ownNames[2];
                    fcop.FlightName = string.IsNullOrEmpty(rename) ? otherName : rename + "_" + otherName;
                }
                else
                {
                    fcop.FlightName = string.IsNullOrEmpty(rename) ? fcop.FlightName : rename + "_" + fcop.FlightName;
                }
                // FlightCustomContent stores the entered prefix on each renamed flight, even when
                // the prefix is empty. The tree is then rebuilt to show the new names.
                fcop.FlightCustomContent = rename;
            }
            RefreshFlight();
        }


        /// <summary>
        /// 进行拷贝照片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblCopy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("拷贝架次");
            // Does nothing unless the device is connected. Otherwise the checked flights go to a
            // copy settings page, which is navigated to; no copying starts here.
            if (Device.State != DeviceState.Connected)
                return;
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show(this.FindResource("notSelectFlight") as string, "提示");
                return;
            }
            var page = new DataCopySettingPage(Device);
            page.ParentPage = this;
            page.Reset(flights);
            NavigationService.Navigate(page);
        }

        /// <summary>
        /// POS写入点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWritePOS_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("架次写POS");
            if (Device.State != DeviceState.Connected)
                return;
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show(this.FindResource("notSelectFlight") as string, "提示");
                return;
            }
            // Flights with FlightIndex -1 are dropped. If only such flights were checked, a second
            // message says so.
            flights = flights.Where(x => x.FlightIndex != -1).ToList();
            if (flights.Count == 0)
            {
                MyMessageBox.Show(this.FindResource("notSelectFlight2") as string, "提示");
                return;
            }
            // The task is attached to the progress page before Init is called through it. The page
            // is then reset, shown and started.
            var task = new DataWritePOSTask(Device);
            task.SelectedFlights = flights;

            var pro = new DataWritePOSProcessPage(Device);
            pro.WriteTask = task;
            pro.WriteTask.Init();
            pro.ParentPage = this;
            pro.Reset();

            NavigationService.Navigate(pro);
            pro.StartProcess();
        }

        private void btnCreateCCBlock_Click(object sender, RoutedEventArgs e)
        {
            if (Device.State != DeviceState.Connected)
                return;
            Log.Info("生成架次CC工程文件");
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show(this.FindResource("notSelectFlight") as string, "提示");
                return;
            }
            flights = flights.Where(x => x.FlightIndex != -1).ToList();
            if (flights.Count == 0)
            {
                MyMessageBox.Show(this.FindResource("notSelectFlight2") as string, "提示");
                return;
            }

            // The default file name embeds the current time. CCExcelMaker builds the workbook for
            // the checked flights with WGS84 coordinates.
            var dialog = new System.Windows.Forms.SaveFileDialog()
            {
                FileName = $"BlockImport_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}.xlsx",
                Title = this.FindResource("selectSavePath") as string,
                Filter = "(*.xlsx)|*.xlsx"
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            string file = dialog.FileName;
            CCExcelMaker.Create(file, Device, flights, EnumHelper.Coordinate.WGS84, true);
        }

        /// <summary>
        /// 强行使checkbox发生点击效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFlightName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Expects the name TextBlock to sit in a StackPanel whose first child is the flight's
            // CheckBox. Toggling IsChecked raises Checked or Unchecked and so CheckChanged.
            // Marking the event handled keeps the click from reaching further handlers.
            var chk = VisualTreeHelper.GetChild(VisualTreeHelper.GetParent(sender as TextBlock) as StackPanel, 0) as CheckBox;
            chk.IsChecked = !(chk.IsChecked == true);
            e.Handled = true;
        }

        /// <summary>
        /// 查看架次详情
        /// </summary>
        private void txtFlightDetail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A node without a Flight opens nothing.
            FlightViewModel flightVM = (sender as TextBlock).DataContext as FlightViewModel;
            if (flightVM.Flight == null)
                return;
            Log.Info("查看架次详情");
            // Underscores are doubled because a string TabItem header treats a single underscore
            // as an access key marker: "A_B" becomes "A__B" and still displays as "A_B". The
            // doubled name is also the key used to find an existing tab.
            string name = flightVM.Name.Replace("_", "__");

            //已经存在的就使用
            if (tabItems.Any(x => (string)x.Header == name))
            {
                // An open tab with the same name is selected again instead of opening a second
                // one.
                TabItem ti0 = tabItems.Last(x => (string)x.Header == name);

                Task.Run(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        tcContent.SelectedItem = ti0;
                    });
                });
                return;
            }

            // Each detail tab hosts its own Frame with navigation UI hidden. The page is given its
            // TabItem so that ReturnEvent can say which tab to close.
            Frame frame = new Frame()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden
            };
            TabItem ti = new TabItem()
            {
                Header = name,
                Content = frame,
                Style = this.Resources["TabItemExWithUnderLineStyle"] as System.Windows.Style
            };
            tabItems.Add(ti);
            tcContent.Items.Add(ti);

            var pageImg = new FlightImageInfoPage();
            pageImg.TabItem = ti;
            pageImg.ReturnEvent += FlightImagePage_ReturnEvent;
            pageImg.Set(flightVM.Flight);
            frame.Navigate(pageImg);

            // The selection is queued through a worker thread and Dispatcher.Invoke, so it takes
            // effect after this handler has finished.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    tcContent.SelectedItem = ti;
                });
            });
        }

        private void FlightImagePage_ReturnEvent(TabItem ti)
        {
            // The tab is removed from both the TabControl and the tracking list, so a later
            // request for the same flight opens a fresh tab.
            tcContent.Items.Remove(ti);
            tabItems.Remove(ti);
        }

        /// <summary>
        /// 选中状态改变时，同时改变树形结构中上下级的状态
        /// </summary>
        /// <param name="flight"></param>
        /// <param name="isChecked"></param>
        private void CheckChanged(FlightViewModel flight, bool isChecked)
        {
            if (flight == null)
                return;

            // A node's new state goes down to all its children. The parent becomes checked when
            // all of its children are checked and unchecked when none are; a mixed set leaves the
            // parent as it was. Only one level up and one level down are handled.
            if (flight.Children != null && flight.Children.Length != 0)
            {
                flight.Children.ToList().ForEach(x => x.IsChecked = isChecked);
            }

            if (flight.Parent != null)
            {
                var parent = flight.Parent;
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

        private List<SollaDex.Flight.IFlight> GetSelectedFlights()
        {
            var flights = new List<Flight.IFlight>();
            var viewModels = treeFlight.ItemsSource as List<FlightViewModel>;
            // Walks two levels, roots and their children, and collects checked nodes that carry a
            // Flight in tree order. The tree source is the list RefreshFlight assigned.
            foreach (var vm in viewModels)
            {
                if (vm.Flight != null && vm.IsChecked)
                {
                    flights.Add(vm.Flight);
                }
                if (vm.Children != null && vm.Children.Length != 0)
                {
                    foreach (var c in vm.Children)
                    {
                        if (c.Flight != null && c.IsChecked)
                        {
                            flights.Add(c.Flight);
                        }
                    }
                }
            }
            return flights;
        }

        #endregion flight panel

        /// <summary>
        /// 生成架次开始时
        /// </summary>
        private void GenerateFlightStarted()
        {
            // Can be raised from the worker thread in btnFastRead_Click, so the label change goes
            // through Dispatcher.Invoke.
            Dispatcher.Invoke(() =>
            {
                txtWait.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// 生成架次结束时
        /// </summary>
        private void GenerateFlightFinished()
        {
            Dispatcher.Invoke(() =>
            {
                txtWait.Visibility = Visibility.Collapsed;
            });
            // After a 200 ms pause on a worker thread, a warning appears when CheckImageMatch
            // fails or when RemainImageFlight still holds images.
            Task.Run(() =>
            {
                Task.Delay(200).Wait();
                string error;
                if (!Device.FlightManager.CheckImageMatch(out error)
                    || Device.RemainImageFlight.GetAllImage().Count != 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        MyMessageBox.Show(this.FindResource("notMatchTip") as string, "提示");
                    });
                }
            });
        }

        private bool CheckDeviceAndDroneSelected()
        {
            // The camera model is checked first, so with both missing only the camera message
            // appears.
            string camera = cboCameraModel.SelectedItem as string;
            string drone = cboDroneModel.SelectedItem as string;
            if (string.IsNullOrEmpty(camera))
            {
                MyMessageBox.Show(this.FindResource("notSelectCameraModel") as string, "提示");
                return false;
            }
            if (string.IsNullOrEmpty(drone))
            {
                MyMessageBox.Show(this.FindResource("notSelectDroneModel") as string, "提示");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 进行拷贝照片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("拷贝架次");
            // Same behavior as lblCopy_MouseDown: it needs a connected device and at least one
            // checked flight, then opens the copy settings page.
            if (Device.State != DeviceState.Connected)
                return;
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show(this.FindResource("notSelectFlight") as string, "提示");
                return;
            }
            var page = new DataCopySettingPage(Device);
            page.ParentPage = this;
            page.Reset(flights);
            NavigationService.Navigate(page);
        }

        private void btnClean_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cboCameraSeries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Lists the models whose series NoteName equals the chosen text. It runs both for a
            // user choice and when the constructor preselects the connected device's series.
            var series = cboCameraSeries.SelectedItem as string;
            var devices = lstDevice.Where(s => s.Series.NoteName == series).Select(s => s.NoteName).ToList();
            cboCameraModel.ItemsSource = devices;
        }

        private void BaseCopyPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The "TTA" and "ATL" version lines show a different fast read hint; other lines keep
            // the XAML text.
            if (Config.VersionLine == "TTA" || Config.VersionLine == "ATL")
            {
                txtFastReadTip.Text = this.FindResource("fastReadTip2") as string;
            }
        }
    }
}
