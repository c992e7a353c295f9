/*
 * Settings page shown before copying the selected flights off a device. Reset must run first,
 * because it fills the flight names and builds a fresh CopyTask that every handler here uses; it
 * also sets the radio buttons from Config.CopyConfig, sets a default KML margin and loads the
 * track map. The user picks a target folder, whose free space is checked against the task's size
 * estimate, and adds KML regions that are clipped by the margin and drawn on the map. Start writes
 * the choices back into Config.CopyConfig, hands the task to the reused process page, navigates to
 * it and starts the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.FlightTask;
using SollaDex.KML;
using SollaDex.POS;
using SollaDex.UI.Control;
using System.IO;
using SollaDex.Helper;
using System.Text.RegularExpressions;

namespace SollaDex.UI
{
    /// <summary>
    /// CopySettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class CopySettingPage : Page
    {
        /// <summary>
        /// Default KML margin computed in Reset; it stays 0 when no POS carries a relative
        /// altitude, and it replaces unparsable margin text.
        /// </summary>
        double defaultDelta = 0.0;
        public IDevice Device { get; set; }
        public CopyTask CopyTask { get; set; }
        public DeviceContentPage ParentPage { get; set; }
        private CopyProcessPage nextPage;
        public CopySettingPage(IDevice device)
        {
            InitializeComponent();
            Device = device;
            // One process page is built per settings page and reused for every copy; it is given
            // the current task and reset on each start.
            nextPage = new CopyProcessPage(Device,false);
            lblAdvanceOption.Text = (string)FindResource("basicSetting");
            lblKmlOption.Text = (string)FindResource("kmlSetting");
        }
        public void Reset(List<IFlight> selectedFlights)
        {
            //显示飞行名称
            ufgFlight.Children.Clear();
            selectedFlights.Select(o => o.FlightName).ToList().ForEach(o =>
            {
                TextBlock txt = new TextBlock()
                {
                    Text = o.ToString(),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    FontSize = 12,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)),
                    Padding = new Thickness(10, 0, 0, 0),
                };
                ufgFlight.Children.Add(txt);
            });
            // Each Reset starts a new task. The size calculation reports back through
            // UpdateSpaceInfo, which marshals to the UI thread itself.
            CopyTask = new CopyTask(Device);
            CopyTask.SelectedFlights = selectedFlights;
            CopyTask.CalculateTotalSizeFinished += UpdateSpaceInfo;
            CopyTask.Init();
            txtPath.Text = "";
            lblAdvanceOption.IsExpanded = true;
            lblKmlOption.IsExpanded = true;
            if (Config.CopyConfig.WriteMetadata)
                rdoWriteGPSEnable.IsChecked = true;
            else
                rdoWriteGPSDisable.IsChecked = true;
            //RTK模式
            List<CopyRtkLevelModel> rtkLevelOptions = new List<CopyRtkLevelModel>()
            {
                new CopyRtkLevelModel(CopyRtkLevel.CopyAll),
                new CopyRtkLevelModel(CopyRtkLevel.CopyOnlySingleFloatAndFix),
                new CopyRtkLevelModel(CopyRtkLevel.CopyOnlyFloatAndFix),
                new CopyRtkLevelModel(CopyRtkLevel.CopyOnlyFix),
            };
            int rtkLevelIndex = rtkLevelOptions.IndexOf(rtkLevelOptions.First(x => x.Value == Config.CopyConfig.CopyRtkLevel));
            //忽略0m数据
            if (Config.CopyConfig.IgnoreLow)
                rdoIgnoreLowEnable.IsChecked = true;
            else
                rdoIgnoreLowDisable.IsChecked = true;
            //生成qc文件
            if (Config.CopyConfig.GenerateExcel)
                rdoGenerateExcelEnable.IsChecked = true;
            else
                rdoGenerateExcelDisable.IsChecked = true;
            //写入云台角度
            if (Config.CopyConfig.WriteGimbalDegree)
                rdoWriteIMUEnable.IsChecked = true;
            else
                rdoWriteIMUDisable.IsChecked = true;
            //坐标系
            var options = new List<EnumHelper.Coordinate>()
            {
                EnumHelper.Coordinate.WGS84,
                EnumHelper.Coordinate.CGCS2000,
            };
            cboCoordinate.ItemsSource = options;
            // The coordinate choice always starts at CGCS2000, not at the saved value.
            cboCoordinate.SelectedIndex = options.IndexOf(EnumHelper.Coordinate.CGCS2000);
            //默认kml延伸距离
            var pos = CopyTask.SelectedFlights.SelectMany(x => x.GetAllPOS()).Where(x => x.RelativeAltitude.HasValue).ToList();
            // The default margin is 0.34 times the average relative altitude: an average of 100 m
            // gives 34, shown as "34".
            if (pos.Count > 0)
                defaultDelta = pos.Average(x => x.RelativeAltitude.Value) * 0.34;
            txtKMLDelta.Text = defaultDelta.ToString("F0");
            //轨迹图
            map.Device = Device;
            map.POSList.Clear();
            map.ori_POSList.Clear();
            // The map gets one list per flight: the transferred POS of each image and, in
            // parallel, the original POS.
            CopyTask.SelectedFlights.ForEach(x =>
            {
                map.POSList.Add(x.GetAllImage().Select(y => y.TransferedPOS).ToList());
                map.ori_POSList.Add(x.GetAllImage().Select(y => y.POS).ToList());
            });
            // The refresh is delayed by half a second on a worker thread, then run through the
            // dispatcher because the map is a UI element.
            Task.Run(() =>
            {
                Thread.Sleep(500);
                Dispatcher.Invoke(() =>
                {
                    map.RefreshMap();
                });
            });
            //计算转换系统精度
            foreach (var flight in CopyTask.SelectedFlights)
            {
                flight.CalcPrecision();
            }
        }
        /// <summary>
        /// Shows the space estimate. It can be called from the task's event or after a folder is
        /// picked, so all UI work goes through Dispatcher.Invoke.
        /// </summary>
        private void UpdateSpaceInfo()
        {
            Dispatcher.Invoke(() =>
            {
                // A total size of 0 is treated as still being calculated.
                if (CopyTask == null || CopyTask.TotalSize == 0)
                {
                    txtTip.Text = (string)FindResource("calculatingDiskSpace");
                    txtTip.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34));
                }
                else
                {
                    // A 20% margin is added to the total: 10 GB of data shows 12.00 GB required.
                    double requireSize = (CopyTask.TotalSize * 1.2).CapacityUnitConvert(SpaceUnit.Byte, SpaceUnit.GB);
                    txtTip.Text = string.Format((string)FindResource("predictDiskSpace"), requireSize.ToString("F2"));
                    if (string.IsNullOrWhiteSpace(CopyTask.CopyPath))//选择路径之前只显示预估值
                    {
                        txtTip.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34));
                    }
                    else
                    {
                        // The first two characters give the drive, for example "D:" from
                        // "D:\Photos". btnSelect_Click has already checked that this yields a
                        // valid drive.
                        DriveInfo driveInfo = new DriveInfo(CopyTask.CopyPath.Substring(0, 2));
                        double remainSize = driveInfo.AvailableFreeSpace.CapacityUnitConvert(SpaceUnit.Byte, SpaceUnit.GB);
                        txtTip.Text += string.Format((string)FindResource("diskRemainSpace"), remainSize.ToString("F2"));
                        // The tip turns red only when the drive's free space is below the padded
                        // requirement.
                        if (remainSize < requireSize)
                            txtTip.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        else
                            txtTip.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34));
                    }
                }
            });
        }
        private void KMLListChanged()
        {
            map.KMLList = CopyTask.KMLFilter.KMLList;
            map.RefreshMap();
        }
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            FolderSelectDialog openDlg = new FolderSelectDialog();
            openDlg.Title = (string)FindResource("selectSavePath");
            bool? result = openDlg.ShowDialog();
            // Only an explicit false result cancels the selection.
            if (result == false)
            {
                return;
            }
            string targetPath = openDlg.FileName.Trim();
            // Paths with characters in the CJK ideograph range U+4E00–U+9FA5 are rejected before
            // any drive check.
            if (Regex.IsMatch(targetPath, @"[\u4e00-\u9fa5]"))
            {
                MessageBox.Show((string)FindResource("cannotContainChinese"));
                return;
            }
            try
            {
                // The object is built only to see whether the first two characters name a drive. A
                // path that does not start with a drive letter throws here, and the folder is
                // refused.
                DriveInfo driveInfo = new DriveInfo(targetPath.Substring(0, 2));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "请选择本地磁盘！");
                return;
            }
            CopyTask.CopyPath = targetPath;
            txtPath.Text = CopyTask.CopyPath;
            UpdateSpaceInfo();
        }

        private void lblStart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(CopyTask.CopyPath))
            {
                MessageBox.Show((string)FindResource("selectFolderFirst"));
                return;
            }
            // The choices are written into the shared Config.CopyConfig, so they become the next
            // Reset's defaults; the same object is then given to the task.
            Config.CopyConfig.GenerateExcel = rdoGenerateExcelEnable.IsChecked == true ? true : false;
            Config.CopyConfig.IgnoreLow = rdoIgnoreLowEnable.IsChecked == true ? true : false;
            Config.CopyConfig.WriteMetadata = rdoWriteGPSEnable.IsChecked == true ? true : false;
            Config.CopyConfig.Coordinate = (EnumHelper.Coordinate)cboCoordinate.SelectedItem;
            Config.CopyConfig.WriteGimbalDegree = rdoWriteIMUEnable.IsChecked == true ? true : false;
            CopyTask.CopyConfig = Config.CopyConfig;
            // A virtual source device gets a new SupportDevice as its target; otherwise the
            // configured target is used.
            CopyTask.TargetDevice = Device is VirtualDevice ? new SupportDevice() : Config.TargetDevice;
            // The warning is shown only when the images do not match. Any answer other than Yes
            // returns to the parent page without copying.
            if (!Device.FlightManager.CheckImageMatch(out string msg) &&
                TipWindow.Show($"{FindResource("notMatchContinueWarn")}\r\n\r\n{msg}", (string)FindResource("warning"),
                    TipWindowButton.YesNo) != TipWindowResult.Yes)
            {
                lblCancel_MouseDown(null, null);
                return;
            }
            // The task must be assigned before Reset. Navigation happens before StartProcess, so
            // the process page is on screen when the copy begins.
            nextPage.ParentPage = ParentPage;
            nextPage.CopyTask = CopyTask;
            nextPage.Reset();
            this.NavigationService.Navigate(nextPage);
            nextPage.StartProcess();
        }

        private void lblCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.Navigate(ParentPage);
        }
        private void lblAdvanceOption_OnClick(bool b)
        {
            lblAdvanceOption.IsExpanded = b;
        }
        private void lblKmlOption_OnClick(bool b)
        {
            lblKmlOption.IsExpanded = b;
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
        /// Builds one region from the POS of all selected flights, clips it by the margin and adds
        /// it. It refuses a second auto region, recognized by its localized file name, and is
        /// blocked for the DroneModel.DJIM600 model.
        /// </summary>
        private void btnAutoSetKML_Click(object sender, RoutedEventArgs e)
        {
            if (Device.Offset.SelectedDrone.Model == DroneModel.DJIM600)
            {
                MessageBox.Show("BRIREREL M600不支持KML筛选功能");
                return;
            }
            if (CopyTask.KMLFilter.KMLList.Any(x => x.FileName == (string)FindResource("autoRegion")))
            {
                MessageBox.Show((string)FindResource("alreadyAddAutoRegion"));
                return;
            }
            double delta = double.Parse(txtKMLDelta.Text);
            List<POSInfo> pos = CopyTask.SelectedFlights.SelectMany((x => x.GetAllPOS())).ToList();
            KMLRegion region = new KMLRegion();
            if (region.CreateByPOS(pos, out string msg))
            {
                if (region.Clip(delta, out msg))
                {
                    CopyTask.KMLFilter.KMLList.Add(region);
                    // The list holds a plain List with no change notifications, so ItemsSource is
                    // cleared and set again to force the view to rebuild.
                    lvKML.ItemsSource = null;
                    lvKML.ItemsSource = CopyTask.KMLFilter.KMLList;
                    KMLListChanged();
                }
                else
                {
                    MessageBox.Show(msg, (string)FindResource("error"));
                }
            }
            else
            {
                MessageBox.Show(msg, (string)FindResource("error"));
            }
        }
        private void btnAddKML_Click(object sender, RoutedEventArgs e)
        {
            if (Device.Offset.SelectedDrone.Model == DroneModel.DJIM600)
            {
                MessageBox.Show("BRIREREL M600不支持KML筛选功能");
                return;
            }
            // Several files can be chosen. Each one is read and clipped on its own; a failure
            // shows its message and the loop moves on to the next file.
            System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog() { Title = (string)FindResource("selectKmlFile"), Filter = "(*.kml)|*.kml", Multiselect = true };
            if (openDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            double delta = double.Parse(txtKMLDelta.Text);
            foreach (var filename in openDialog.FileNames)
            {
                KMLRegion region = new KMLRegion();
                if (region.ReadFile(filename, out string msg))
                {
                    if (region.Clip(delta, out msg))
                    {
                        CopyTask.KMLFilter.KMLList.Add(region);
                    }
                    else
                    {
                        MessageBox.Show(msg, (string)FindResource("error"));
                    }
                }
                else
                {
                    MessageBox.Show(msg, (string)FindResource("error"));
                }
            }
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = CopyTask.KMLFilter.KMLList;
            KMLListChanged();
        }
        private void lblDeleteKML_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the delete label in a list item, and its DataContext is the region to
            // remove.
            KMLRegion region = (sender as Label).DataContext as KMLRegion;
            CopyTask.KMLFilter.KMLList.Remove(region);
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = CopyTask.KMLFilter.KMLList;
            KMLListChanged();
        }
        /// <summary>
        /// On leaving the box, unparsable text is replaced by the default margin. Every region is
        /// then clipped again with the resulting value, and clip errors are ignored.
        /// </summary>
        private void txtKMLDelta_LostFocus(object sender, RoutedEventArgs e)
        {
            double delta;
            if (!double.TryParse(txtKMLDelta.Text, out delta))
            {
                txtKMLDelta.Text = defaultDelta.ToString("F0");
                delta = defaultDelta;
            }
            CopyTask.KMLFilter.KMLList.ForEach(x => { x.Clip(delta, out string msg); });
            KMLListChanged();
        }

        private void txtKMLDelta_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the add button, so the box loses focus and the handler
                // above reclips the regions.
                btnAddKML.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The coordinate box is enabled only while Excel generation is selected.
        /// </summary>
        private void rdoGenerateExcelEnable_Click(object sender, RoutedEventArgs e)
        {
            cboCoordinate.IsEnabled = rdoGenerateExcelEnable.IsChecked.Value;
        }

        private void rdoGenerateExcelDisable_Click(object sender, RoutedEventArgs e)
        {
            cboCoordinate.IsEnabled = !rdoGenerateExcelDisable.IsChecked.Value;
        }
    }
}
