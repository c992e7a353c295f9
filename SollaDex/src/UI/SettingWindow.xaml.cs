/*
 * Settings dialog for choosing a camera model, its drone and the UI language. On construction it
 * looks for a drive whose volume label contains "GPS", reads a camera model through ShareInfo and
 * preselects the matching supported device. Language picks are applied to Config at once and the
 * device area is rebuilt, so localized text refreshes live. OK writes the device and drone to
 * Config.TargetDevice only when they differ from the current ones. Close and Cancel restore the
 * language captured at startup.
 */
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.UI
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// 是否有改变
        /// </summary>
        public bool Changed { get; set; }
        public string CameraName { get; set; }
        /// <summary>
        /// The device combo shows only NoteName strings, so handlers map a selected string back to
        /// its entry in this list.
        /// </summary>
        public List<SupportDevice> lstDevice { get; set; } = SupportDevice.GetSupportDeviceList();
        /// <summary>
        /// Captured before any live language switch, so Cancel can revert it and OK can tell
        /// whether it changed.
        /// </summary>
        private Language originalLanguage;
        public SettingWindow()
        {
            Log.Info("进行软件设置");
            InitializeComponent();
            // Runs before ResetDevice so that CameraName is already filled when the preselection
            // is computed.
            AutoGetCamera();
            cboLanguage.ItemsSource = new List<Language>() { SollaDex.Language.Chinese, SollaDex.Language.English };
            originalLanguage = Config.Language;
            cboLanguage.SelectedItem = Config.Language;

            ResetDevice();
        }

        /// <summary>
        /// 重新装配机型
        /// </summary>
        public void ResetDevice()
        {
            cboDevice.ItemsSource = lstDevice.Select(x => x.NoteName);
            SupportDevice supportDevice = null;
            //根据相机名称初始化Combobox
            if (!string.IsNullOrEmpty(CameraName))
            {
                // The enum name is normalized by removing spaces and turning underscores into
                // hyphens. For example, PSDK102S_O2 becomes PSDK102S-O2. The result must equal
                // CameraName exactly, and no match gives null.
                supportDevice = lstDevice.Where(o => o.Model.ToString().Replace(" ", "").Replace("_", "-") == CameraName).FirstOrDefault();
            }
            //显示识别相机信息
            if (supportDevice != null)
            {
                this.txtTip.Text = (string)FindResource("CurrentCameraModel") + ":" + supportDevice.NoteName;
            }
            if (supportDevice != null)
            {
                cboDevice.SelectedItem = supportDevice.NoteName;
                // With a recognized camera, the combined camera-and-drone prompt is swapped for
                // the drone-only prompt.
                txtCameraAnDdrone.Visibility = Visibility.Collapsed;
                txtDrone.Visibility = Visibility.Visible;
                // The saved drone is cleared when it is unknown or not offered for this camera, so
                // the user must choose one again.
                if (Config.TargetDevice.SelectedDrone.Model == DroneModel.Unknown || !supportDevice.Drones.Contains(Config.TargetDevice.SelectedDrone))
                {
                    cboDrone.SelectedIndex = -1;
                }
                else
                {
                    // Single matches by Model and throws if zero or several drones of this camera
                    // share that model.
                    var pro = supportDevice.Drones.Single(x => x.Model == Config.TargetDevice.SelectedDrone.Model);
                    cboDrone.SelectedItem = pro;
                }
            }
            else
            {
                // With no detected camera, nothing is preselected, and OK later reports that no
                // camera model was chosen.
                cboDevice.SelectedIndex = -1;
            }
        }


        private void cboCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var noteName = cboDevice.SelectedItem as string;
            var supportDevice = lstDevice.Where(o => o.NoteName == noteName).FirstOrDefault();
            if (supportDevice == null)
            {
                // With no matching device, the drone list empties, so OK cannot find a selected
                // drone.
                cboDrone.ItemsSource = null;
            }
            else
            {
                cboDrone.ItemsSource = supportDevice.Drones;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var noteName = cboDevice.SelectedItem as string;
            var supportDevice = lstDevice.Where(o => o.NoteName == noteName).FirstOrDefault();
            if (supportDevice == null)
            {
                this.txtTip.Text = (string)FindResource("notSelectCameraModel");
                return;
            }
            var pro = cboDrone.SelectedItem as SupportDrone;
            if (pro == null)
            {
                this.txtTip.Text = (string)FindResource("notSelectDroneModel");
                return;
            }
            // Only the device model and the drone model are compared. Reselecting the same pair
            // leaves Config.TargetDevice untouched.
            Changed = Config.TargetDevice.Model != supportDevice.Model || !(Config.TargetDevice.SelectedDrone.Model == pro.Model);
            if (Changed)
            {
                // The drone is stored on the shared list entry itself, and that entry then becomes
                // the configured target device.
                supportDevice.SelectedDrone = pro;
                Config.TargetDevice = supportDevice;
            }
            var language = (Language)cboLanguage.SelectedItem;
            // Config.Language already holds the live choice, so the change is detected against
            // originalLanguage.
            Changed = Changed || originalLanguage != language;
            Config.Language = language;
            Log.Info($"设置:{supportDevice.Model},{pro.Model},{language}");
            DialogResult = true;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Both the stored value and the applied language resources are reverted, undoing any
            // live switch.
            Config.Language = originalLanguage;
            Config.SetLanguage(originalLanguage);
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //还原本机语言环境
            Config.Language = originalLanguage;
            Config.SetLanguage(originalLanguage);
            DialogResult = false;
        }

        private void cboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var language = (Language)cboLanguage.SelectedItem;
            // Applying the language before ResetDevice lets FindResource return text in the new
            // language for txtTip.
            Config.Language = language;
            Config.SetLanguage(language);
            ResetDevice();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is called only while the left button is down, because WPF throws otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// 自动获取相机型号
        /// </summary>
        private void AutoGetCamera()
        {
            Log.Info("自动识别相机基本信息");
            // When no GPS drive is found, an empty path is passed.
            ShareInfo shareInfo = new ShareInfo(GetGpsDisk());
            CameraName = shareInfo.CameraModel;
        }

        /// <summary>
        /// 获取GPS盘符
        /// </summary>
        /// <returns></returns>
        private string GetGpsDisk()
        {
            string GpsDisk = "";//相机GPS磁盘的盘符 如 D:\
            try
            {
                System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();
                for (int i = 0; i < allDrives.Length; i++)
                {
                    // Drives that are not ready are skipped before VolumeLabel is read, because
                    // reading the label of such a drive throws.
                    if (allDrives[i] != null && allDrives[i].IsReady == true)
                    {
                        if (allDrives[i].VolumeLabel.Contains("GPS"))
                        {
                            // The first matching drive wins, and its root name, such as "D:\", is
                            // returned.
                            GpsDisk = allDrives[i].Name;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during the scan leaves GpsDisk empty, because the assignment is
                // immediately followed by break.
                Log.Warn("GPS盘不存在");
            }
            return GpsDisk;
        }
    }
}
