/*
 * Runs the settings step before flight data is copied from a device. The constructor builds the
 * progress page once. Reset then fills the flight list, a new CopyTask, the option radio buttons,
 * the KML margin and the map from the chosen flights. btnStart_Click saves the chosen options into
 * Config.CopyConfig, gives the task to the progress page and starts it. The disk-space tip, the
 * KML handlers and the map all read CopyTask, so Reset must run before the path, start and KML
 * handlers. Its KMLFilter.KMLList is the one list the list view and map show, and each add, remove
 * or re-clip ends with KMLListChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using SollaDex.Device;
using SollaDex.Flight;
using System.IO;
using System.Windows;
using SollaDex.FlightTask;
using static SollaDex.Helper.EnumHelper;
using System.Windows.Media;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.DataManagement.Process;
using System.Windows.Input;
using SollaDex.POS;
using SollaDex.Imaging;
using System.Threading;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Server;
using SollaDex.GIS.UI.CommonWindows;
using SollaDex.KML;

namespace SollaDex.UI.LeftFrame.DataManagement
{
    /// <summary>
    /// DataCopySettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataCopySettingPage : Page
    {
        /// <summary>
        /// Margin used when building KML regions. Reset sets it to 34% of the mean relative
        /// altitude. It stays unchanged when no POS has a relative altitude, and it is the fallback
        /// when the margin box holds no number.
        /// </summary>
        double defaultDelta;
        /// <summary>
        /// Progress page created once in the constructor and reused; btnStart_Click gives it the
        /// parent and task before navigating to it.
        /// </summary>
        DataCopyProcessPage nextPage;
        public IDevice Device { get; set; }
        public CopyTask CopyTask { get; set; }
        /// <summary>
        /// Page navigated back to on cancel or when a model mismatch is refused; the constructor
        /// starts it as a new BaseCopyPage, and callers may replace it.
        /// </summary>
        public BaseCopyPage ParentPage { get; set; }

        /// <summary>
        /// Toggles the MRK option by version line, creates the next page and sets the localized
        /// expander headers.
        /// </summary>
        public DataCopySettingPage(IDevice device)
        {
            InitializeComponent();

            // Only the version line compared here shows the MRK option; every other line hides its
            // label and both radio buttons.
            if (Config.VersionLine != "Mivalia")
            {
                tbCreateMrk.Visibility = Visibility.Collapsed;
                rdoGenerateMrkFileEnable.Visibility = Visibility.Collapsed;
                rdoGenerateMrkFileDisable.Visibility = Visibility.Collapsed;
            }
            this.Device = device;
            nextPage = new DataCopyProcessPage(this.Device, false);
            this.ParentPage = new BaseCopyPage();
            lblAdvanceOption.Text = (string)FindResource("basicSetting");
            lblKmlOption.Text = (string)FindResource("kmlSetting");

            // On that same line MRK generation starts enabled; on other lines these radios are
            // left untouched here.
            if (Config.VersionLine == "Mivalia")
            {
                rdoGenerateMrkFileDisable.IsChecked = false;
                rdoGenerateMrkFileEnable.IsChecked = true;
            }
            
        }
        /// <summary>
        /// Loads a new selection of flights: builds the task, restores saved options, applies
        /// device overrides, computes the KML margin and feeds the map.
        /// </summary>
        public void Reset(List<IFlight> selectedFlights)
        {         
            // Appends one left-aligned, padded text row per selected flight name to the flight
            // panel.
            selectedFlights.Select(o => o.FlightName).ToList().ForEach(o =>
            {
                TextBlock txt = new TextBlock()
                {
                    Text = o.ToString(),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    FontSize = 14,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#73737c")),
                    Padding = new Thickness(10, 0, 0, 0)
                };
                this.ufgFlight.Children.Add(txt);
            });

            // UpdateSpaceInfo marshals to the dispatcher, so the size-finished event may be raised
            // on any thread.
            this.CopyTask = new CopyTask(this.Device);
            this.CopyTask.SelectedFlights = selectedFlights;
            this.CopyTask.CalculateTotalSizeFinished += new Action(UpdateSpaceInfo);
            this.CopyTask.Init();

            txtPath.Text = "";

            lblAdvanceOption.IsExpanded = true;
            lblKmlOption.IsExpanded = true;

            // The write-GPS radios start from the saved setting; the device checks below run
            // afterwards and force Disable, so they win.
            if (Config.CopyConfig.WriteMetadata)
                rdoWriteGPSEnable.IsChecked = true;
            else
                rdoWriteGPSDisable.IsChecked = true;

            // The name is compared with spaces and hyphens removed and in upper case, so
            // "psdk-102s v3" becomes "PSDK102SV3" and matches.
            if (Device.BasicInfo.Name.Replace(" ", "").Replace("-", "").ToUpper().Equals("PSDK102SV3"))
            {
                rdoWriteGPSDisable.IsChecked = true;
            }

            //CE新老设备不一样  两种外置GPS
            if (Device.Offset.Model == DeviceModel.QX1PRO ||Device.Offset.Model == DeviceModel.ATL102SV3)
            {
                rdoWriteGPSDisable.IsChecked = true;
            }

            // Candidate RTK copy levels; First throws if the saved level is none of these four.
            List<CopyRtkLevelModel> rtklevelModels = new List<CopyRtkLevelModel>
            {
                new CopyRtkLevelModel(CopyRtkLevel.CopyAll),
                new CopyRtkLevelModel(CopyRtkLevel.CopyOnlySingleFloatAndFix),
                new CopyRtkLevelModel(CopyRtkLevel.CopyOnlyFloatAndFix),
                new CopyRtkLevelModel(CopyRtkLevel.CopyOnlyFix),
            };
            var selectedRtkLevelModel = rtklevelModels.IndexOf(rtklevelModels.First((x) => x.Value == Config.CopyConfig.CopyRtkLevel));
            // IgnoreRemove is set back to false on every Reset, whatever was saved.
            Config.CopyConfig.IgnoreRemove = false;
         

            // Newer models also force GPS writing off, after the saved value was applied.
            if (SupportDevice.IsNewerModel(Device.Offset.Model))
            {
                rdoWriteGPSDisable.IsChecked = true;
            }
            // These radio pairs mirror the saved settings one to one; btnStart_Click writes them
            // back.
            if (Config.CopyConfig.IgnoreLow)
                rdoIgnoreLowEnable.IsChecked = true;
            else
                rdoIgnoreLowDisable.IsChecked = true;
            if (Config.CopyConfig.GenerateExcel)
                rdoGenerateExcelEnable.IsChecked = true;
            else
                rdoGenerateExcelDisable.IsChecked = true;//CSV
            if (Config.CopyConfig.WriteGimbalDegree)
                rdoWriteIMUEnable.IsChecked = true;
            else
                rdoWriteIMUDisable.IsChecked = true;

            // Only two coordinate systems are offered, and CGCS2000 is preselected regardless of
            // the saved coordinate.
            List<Coordinate> lstCoordinate = new List<Coordinate>
            {
                Coordinate.WGS84,
                Coordinate.CGCS2000,
            };
            cboCoordinate.ItemsSource = lstCoordinate;
            cboCoordinate.SelectedIndex = lstCoordinate.IndexOf(Coordinate.CGCS2000);

            //自动标准KML，根据相对高度的34%进行
            var selectPOSList = CopyTask.SelectedFlights.SelectMany(x => x.GetAllPOS()).Where(x => x.RelativeAltitude != null).ToList();
            // Example: relative altitudes 100 and 120 average 110, times 0.34 gives 37.4, shown as
            // "37" by F0. POS without a relative altitude are left out of the average.
            if (selectPOSList.Count != 0)
                defaultDelta = selectPOSList.Average(x => x.RelativeAltitude.Value) * 0.34;
            txtKMLDelta.Text = defaultDelta.ToString("F0");

            // The map gets one list per flight for the transferred POS and one for the original
            // POS, both in flight order.
            map.Device = Device;
            //操作地图和航线定位
            CopyTask.SelectedFlights.ForEach(x=>map.POSList.Add(x.GetAllImage().Select(y=> y.TransferedPOS).ToList()));
            CopyTask.SelectedFlights.ForEach(x => map.ori_POSList.Add(x.GetAllImage().Select(y => y.POS).ToList()));

            // The map refresh waits half a second on a pool thread and then runs on the UI thread
            // through the dispatcher; Reset returns without waiting.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(500);
               
                this.Dispatcher.Invoke(new Action(() =>
                {
                    map.RefreshMap();
                }));
            });

            //进入页面时就开始计算精度,防止没计算完精度就跳下一页了
            foreach (var flight in CopyTask.SelectedFlights)
            {
                flight.CalcPrecision();
            }

        }
        /// <summary>
        /// Builds the disk tip on the UI thread. It first shows the estimated need, then, once a
        /// path is set, the free space on that path's drive, and turns red when free space is below
        /// the need.
        /// </summary>
        private void UpdateSpaceInfo()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                //在我的飞行中 加载时还没有值
                if (CopyTask == null||CopyTask.TotalSize==0)
                {
                    this.txtTip.Text = (string)FindResource("calculatingDiskSpace");
                    this.txtTip.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#73737c"));
                    return;
                }
                //获取拷贝的大小
                var totalGB = ExpandMethod.CapacityUnitConvert(CopyTask.TotalSize * 1.2, SpaceUnit.Byte, SpaceUnit.GB);
                this.txtTip.Text = string.Format((string)FindResource("predictDiskSpace"), totalGB.ToString("F2"));
                
                if (string.IsNullOrWhiteSpace(CopyTask.CopyPath))
                {
                    this.txtTip.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#73737c"));
                    return;
                }
                //获取选择拷贝的磁盘大小
                var driveData = new DriveInfo(CopyTask.CopyPath.Substring(0, 2));
                var availableFreeSpaceGB = ExpandMethod.CapacityUnitConvert(driveData.AvailableFreeSpace, SpaceUnit.Byte, SpaceUnit.GB);
                this.txtTip.Text += string.Format((string)FindResource("diskRemainSpace"), availableFreeSpaceGB.ToString("F2"));

                // Both values are compared unrounded, not as the two-decimal text shown.
                if (availableFreeSpaceGB < totalGB)
                {
                    this.txtTip.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Red"));
                }
                else
                {
                    this.txtTip.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#73737c"));
                }
            }));
          
        }

        /// <summary>
        /// Hands the task's KML list itself to the map and redraws it.
        /// </summary>
        private void KMLListChanged()
        {
            this.map.KMLList = CopyTask.KMLFilter.KMLList;
            this.map.RefreshMap();
        }

        #region Event

        /// <summary>
        /// Checks the chosen folder before storing it in CopyTask and refreshing the tip; a failed
        /// check returns with CopyPath unchanged.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            //文件窗口的选择
            FolderSelectDialog dialog = new FolderSelectDialog();
            dialog.Title = (string)FindResource("selectSavePath");
            if (dialog.ShowDialog() == false)
                return;
            //选择文件保存的文件夹，写入配置文件
            var copyPath = dialog.FileName.Trim();
            //不能包含中文
            if (System.Text.RegularExpressions.Regex.IsMatch(copyPath, "[\u4e00-\u9fa5]"))
            {
                MyMessageBox.Show((string)FindResource("cannotContainChinese"), "提示");
                return;
            }
            //确保是 本地磁盘  例如 "C:\" "D:\"
            try
            {
                // The DriveInfo constructor is the only check; it throws when the two-character
                // prefix is not a drive, such as "\\" at the start of a network path.
                var driveInfo = new DriveInfo(copyPath.Substring(0, 2));
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message + "请选择本地磁盘！", "提示");
                return;
            }

            CopyTask.CopyPath = copyPath;
            //显示
            txtPath.Text = CopyTask.CopyPath;
            this.UpdateSpaceInfo();
        }

        /// <summary>
        /// Needs a path first, then saves the options, checks the image match and hands off to the
        /// progress page.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            //没有选择复制的路径弹出提示，不允许下一步
            if (string.IsNullOrWhiteSpace(CopyTask.CopyPath))
            {
                MyMessageBox.Show((string)FindResource("selectFolderFirst"), "提示");
                return;
            }

            // The options go into the shared Config.CopyConfig, which the next Reset reads back to
            // set the radios.
            Config.CopyConfig.GenerateExcel = rdoGenerateExcelEnable.IsChecked == true;
            Config.CopyConfig.IgnoreLow = rdoIgnoreLowEnable.IsChecked == true;
            Config.CopyConfig.WriteMetadata = rdoWriteGPSEnable.IsChecked == true;
            Config.CopyConfig.Coordinate = (Coordinate)cboCoordinate.SelectedItem;
            Config.CopyConfig.WriteGimbalDegree = rdoWriteIMUEnable.IsChecked == true;
            Config.CopyConfig.CreateMrkFile = rdoGenerateMrkFileEnable.IsChecked == true;

            this.CopyTask.CopyConfig = Config.CopyConfig;
            // A virtual device is copied against a new SupportDevice; a real device uses the
            // configured target.
            this.CopyTask.TargetDevice = this.Device is VirtualDevice ? new SupportDevice() : Config.TargetDevice;

            //判断机型和拷贝的相片是否匹配
            string excuteResult;
            // On a mismatch the user sees the detail and can go on; refusing goes back to
            // ParentPage and nothing is copied.
            if (!this.Device.FlightManager.CheckImageMatch(out excuteResult))
            {
                
                if (new TintWindow().ShowDialog(string.Format("{0}\r\n\r\n{1}",this.FindResource("notMatchContinueWarn"),excuteResult), true) != true)
                {
                    this.btnCancel_Click(null, null);
                    return;
                }
            }

            if (this.ParentPage is DataManagement.CameraManagement.FlightManagementPage)
            {
                this.ParentPage = this.ParentPage as DataManagement.CameraManagement.FlightManagementPage;
            }

            else
            {
                this.ParentPage = this.ParentPage as DataManagement.LocalManagement.LocalManagementPage;
            }
            // Parent and task are set, the page is reset, shown and only then started, so
            // StartProcess runs with the task assigned.
            this.nextPage.ParentPage = this.ParentPage;
            this.nextPage.CopyTask = CopyTask;
            this.nextPage.Reset();
            NavigationService.Navigate(nextPage);
            this.nextPage.StartProcess();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(this.ParentPage);
        }
        #endregion

        /// <summary>
        /// Header clicks set the expander state; the OnExpand handlers below then show or collapse
        /// the matching options grid.
        /// </summary>
        private void lblAdvanceOption_OnClick(bool b)
        {
            this.lblAdvanceOption.IsExpanded = b;
        }

        private void lblKmlOption_OnClick(bool b)
        {
            this.lblKmlOption.IsExpanded = b;
        }

        private void lblAdvanceOption_OnExpand(bool b)
        {
            grdAdvancedOption.Visibility = b ? Visibility.Visible : Visibility.Collapsed;
        }

        private void lblKmlOption_OnExpand(bool b)
        {
            grdKmlOption.Visibility = b ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Builds one region from every POS of the selected flights and clips it by the margin. It
        /// is refused when an entry whose FileName equals the localized autoRegion text is already
        /// listed.
        /// </summary>
        private void btnAutoSetKML_Click(object sender, RoutedEventArgs e)
        {
            //自动KML
            if (this.Device.Offset.SelectedDrone.Model == DroneModel.DJIM600)
            {
                MyMessageBox.Show("BRIREREL M600不支持KML筛选功能", "提示");
                return;
            }


            if (CopyTask.KMLFilter.KMLList.Any(x => x.FileName == (string)FindResource("autoRegion")))
            {
                MyMessageBox.Show((string)FindResource("alreadyAddAutoRegion"), "提示");
                return;
            }
            var delta = double.Parse(txtKMLDelta.Text);

            var allPOS = CopyTask.SelectedFlights.SelectMany(x => x.GetAllPOS()).ToList();
            var kml = new KMLRegion();
            string err;
            // Either step's failure shows its error text and adds nothing.
            if (kml.CreateByPOS(allPOS, out err))//传入相片的经纬度
            {
                if (kml.Clip(delta, out err))
                {
                    CopyTask.KMLFilter.KMLList.Add(kml);
                    // ItemsSource is set to null first so the list view rebinds, since the list
                    // instance itself does not change.
                    lvKML.ItemsSource = null;
                    lvKML.ItemsSource = CopyTask.KMLFilter.KMLList;
                    this.KMLListChanged();
                }
                else
                {
                    MyMessageBox.Show(err, (string)FindResource("error"));
                }
            }
            else
            {
                MyMessageBox.Show(err, (string)FindResource("error"));
            }
        }

        /// <summary>
        /// Each chosen file is read and clipped with the same margin on its own. A failure shows
        /// its error and skips only that file, and the list is rebound once at the end.
        /// </summary>
        private void btnAddKML_Click(object sender, RoutedEventArgs e)
        {
            if (this.Device.Offset.SelectedDrone.Model == DroneModel.DJIM600)
            {
                MyMessageBox.Show("BRIREREL M600不支持KML筛选功能", "提示");
                return;
            }

            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = (string)FindResource("selectKmlFile");
            dialog.Filter = "(*.kml)|*.kml";
            dialog.Multiselect = true;
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            var delta = double.Parse(txtKMLDelta.Text);
            foreach (var file in dialog.FileNames)
            {
                var kml = new KMLRegion();
                string err;
                //读文件
                if (kml.ReadFile(file, out err))
                {
                    if (kml.Clip(delta, out err))
                    {
                        CopyTask.KMLFilter.KMLList.Add(kml);
                    }
                    else
                    {
                        //KML 和航线没有交集
                        MyMessageBox.Show(err, (string)FindResource("error"));
                    }
                }
                else
                {
                    MyMessageBox.Show(err, (string)FindResource("error"));
                }
            }
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = CopyTask.KMLFilter.KMLList;
            this.KMLListChanged();
        }

        private void lblDeleteKML_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked label's DataContext is its row's KMLRegion, which is removed from the
            // list by reference.
            var kml = (sender as Label).DataContext as KMLRegion;
            CopyTask.KMLFilter.KMLList.Remove(kml);
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = CopyTask.KMLFilter.KMLList;
            this.KMLListChanged();
        }

        /// <summary>
        /// Text that is not a number is reset to defaultDelta. Every listed region is then
        /// re-clipped with the margin, and clip errors are not shown.
        /// </summary>
        private void txtKMLDelta_LostFocus(object sender, RoutedEventArgs e)
        {
            double delta;
            if (double.TryParse(txtKMLDelta.Text, out delta) == false)
            {
                txtKMLDelta.Text = defaultDelta.ToString("F0");
                delta = defaultDelta;
            }
            CopyTask.KMLFilter.KMLList.ForEach(x =>
            {
                string err;
                x.Clip(delta, out err);
            });
            this.KMLListChanged();
        }

        private void txtKMLDelta_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the add-KML button, which raises txtKMLDelta_LostFocus and its
            // re-clip, and the key is marked handled.
            if (e.Key == Key.Return)
            {
                this.btnAddKML.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The coordinate choice is enabled only while Excel output is selected.
        /// </summary>
        private void rdoGenerateExcelEnable_Click(object sender, RoutedEventArgs e)
        {
            this.cboCoordinate.IsEnabled = this.rdoGenerateExcelEnable.IsChecked.Value;
        }

        private void rdoGenerateExcelDisable_Click(object sender, RoutedEventArgs e)
        {
            this.cboCoordinate.IsEnabled = !this.rdoGenerateExcelDisable.IsChecked.Value;
        }

        private void rdoIgnoreLowEnable_Click(object sender, RoutedEventArgs e)
        {
        }

        private void rdoIgnoreLowDisable_Click(object sender, RoutedEventArgs e)
        {
        }

    }
}
