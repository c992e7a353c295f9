/*
 * Checks for and installs newer device firmware. Reset restores the page's initial look and asks
 * the connected device whether an upgrade is available, showing the current and latest versions.
 * Starting the upgrade puts the device into its upgrade state and downloads the firmware block by
 * block into a local file on a pool thread, updating the progress bar. It then compares the file's
 * MD5 with the server's hash and copies it onto the device drive. UpgradeFail and UpgradeSuccess
 * update the status through the Dispatcher, and the finally block returns the device state to
 * Connected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Controls;
using SollaDex.Device;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Media;
using SollaDex.Common;
using System.Threading;

namespace SollaDex.UI {
    /// <summary>
    /// UpgradeFirmwarePage.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeFirmwarePage : Page {
        /// <summary>
        /// Filled by CheckUpgrade in Reset and sent as the requested version when downloading, so
        /// Reset has to run before the upgrade starts.
        /// </summary>
        private Version latestVersion;

        public UpgradeFirmwarePage() {
            InitializeComponent();
        }

        public void Reset() {
            txtTitle.Text = this.FindResource("firmwareUpgrade") as string;
            txtStatus.Text = this.FindResource("prepareStart") as string;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            prgUpgrade.Maximum = 1;
            prgUpgrade.Value = 0;
            prgUpgrade.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));
            txtTip.Visibility = Visibility.Collapsed;
            grdPrepare.Visibility = Visibility.Collapsed;
            grdProgress.Visibility = Visibility.Collapsed;

            // When no upgrade is possible the message is shown and the start label hidden;
            // latestVersion is still read below either way, so CheckUpgrade is expected to set it
            // even when it returns false.
            if (!MainWindow.Device.CheckUpgrade(out latestVersion, out string msg)) {
                txtTip.Text = msg;
                txtTip.Visibility = Visibility.Visible;
                grdPrepare.Visibility = Visibility.Visible;
                lblStartUpgrade.Visibility = Visibility.Collapsed;
            } else {
                lblStartUpgrade.Visibility = Visibility.Visible;
            }
            txtCurrent.Text = MainWindow.Device.CenterVersion.ToString();
            txtLatest.Text = latestVersion.ToString();
            grdPrepare.Visibility = Visibility.Visible;
        }

        private void lblStartUpgrade_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Log.Info("开始升级固件");
            // The device is marked as upgrading before any work starts; the finally block below
            // sets it back to Connected.
            MainWindow.Device.State = DeviceState.Upgrade;
            grdPrepare.Visibility = Visibility.Collapsed;
            imgDoing.Visibility = Visibility.Visible;
            imgFail.Visibility = Visibility.Collapsed;
            imgDone.Visibility = Visibility.Collapsed;
            txtStatus.Text = this.FindResource("prepareStart") as string;
            prgUpgrade.Maximum = 1;
            prgUpgrade.Value = 0;
            grdProgress.Visibility = Visibility.Visible;
            // The download goes to the other folder under the working directory and is then copied
            // to SYSTEM\SHARE.bin; the drive name is joined directly, so it has to end with a
            // separator, e.g. E:\ gives E:\SYSTEM\SHARE.bin.
            string localFile = Path.Combine(Directory.GetCurrentDirectory(), "other", "SHARE.bin");
            string targetFile = MainWindow.Device.GPS.DriveInfo.Name + "SYSTEM\\SHARE.bin";

            Task.Run(() => {
                try {
                    var service = ShareClient.NewDownloadService();
                    string model;
                    // Both PSDK102S variants request firmware under one model name; other models
                    // use their enum name with underscores turned into hyphens and upper-cased,
                    // e.g. ab_c1 becomes AB-C1.
                    if (MainWindow.Device.BasicInfo.Model == DeviceModel.PSDK102S单卡口 || MainWindow.Device.BasicInfo.Model == DeviceModel.PSDK102S双卡口) {
                        model = "PSDK102S";
                    } else {
                        model = MainWindow.Device.BasicInfo.Model.ToString().Replace('_', '-').ToUpper();
                    }
                    PrepareDownloadParam3 param = new PrepareDownloadParam3 {
                        Type = DownloadType.Firmware,
                        Model = model,
                        Version = latestVersion
                    };

                    var result = service.PrepareDownload3(param);
                    if (!result.Result) {
                        Log.Error("下载固件失败");
                        Log.Error(result.Message);
                        UpgradeFail($"{this.FindResource("downloadFirmwareFailed")}, {result.Message}");
                        MainWindow.Device.State = DeviceState.Connected;
                        return;
                    }
                    // The progress maximum becomes the announced byte length and the value tracks
                    // bytes written, so the bar fills as blocks arrive.
                    this.Dispatcher.Invoke(() => prgUpgrade.Maximum = result.Length);
                    if (File.Exists(localFile)) {
                        File.Delete(localFile);
                    }
                    byte[] localMD5;
                    using (var file = new FileStream(localFile, FileMode.Create, FileAccess.ReadWrite)) {
                        // Blocks are written until one is flagged IsEnd; only block.Length bytes
                        // of each Content buffer are written, and the end block itself is not
                        // written.
                        while (true) {
                            DownloadBlock block = service.Download();
                            if (block.IsEnd) break;
                            file.Write(block.Content, 0, block.Length);
                            this.Dispatcher.Invoke(() => prgUpgrade.Value = file.Length);
                        }
                        file.Flush();
                        // Rewinding lets the same open stream be hashed after writing without
                        // reopening the file.
                        file.Seek(0, SeekOrigin.Begin);

                        var md5 = MD5.Create();
                        localMD5 = md5.ComputeHash(file);
                    }
                    // On a hash mismatch the local file is deleted and nothing is copied to the
                    // device.
                    if (!localMD5.SequenceEqual(result.Hash)) {
                        File.Delete(localFile);
                        Log.Error("下载固件失败");
                        Log.Error("哈希校验错误");
                        UpgradeFail(this.FindResource("downloadFirmwareFailed") as string);
                        MainWindow.Device.State = DeviceState.Connected;
                        return;
                    }

                    // Overwrites any existing firmware file on the device, then pauses briefly
                    // before reporting success.
                    File.Copy(localFile, targetFile, true);
                    Thread.Sleep(500);
                    UpgradeSuccess();
                } catch (Exception ex) {
                    // Any exception removes both the local and device copies, each deletion
                    // wrapped so a failure there is logged instead of escaping the handler.
                    Log.Exception(ex);
                    if (File.Exists(localFile)) {
                        try {
                            File.Delete(localFile);
                        } catch (Exception e1) {
                            Log.Exception(e1);
                        }
                    }
                    if (File.Exists(targetFile)) {
                        try {
                            File.Delete(targetFile);
                        } catch (Exception e2) {
                            Log.Exception(e2);
                        }
                    }
                    this.Dispatcher.Invoke(() => imgDone.Visibility = Visibility.Collapsed);
                    UpgradeFail(this.FindResource("upgradeException") as string);
                } finally {
                    MainWindow.Device.State = DeviceState.Connected;
                }
            });
        }

        /// <summary>
        /// Switches the page to its failed look and turns the progress bar red; it goes through the
        /// Dispatcher so the background task can call it.
        /// </summary>
        private void UpgradeFail(string msg) {
            this.Dispatcher.Invoke(() => {
                imgDoing.Visibility = Visibility.Collapsed;
                imgFail.Visibility = Visibility.Visible;
                prgUpgrade.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x04, 0x21));
                txtStatus.Text = msg;
            });
            Log.Info("升级固件失败");
        }

        /// <summary>
        /// Dispatcher.Invoke waits until the message box is closed, so the success log line is
        /// written only after the user dismisses it.
        /// </summary>
        private void UpgradeSuccess() {
            this.Dispatcher.Invoke(() => {
                imgDoing.Visibility = Visibility.Collapsed;
                imgDone.Visibility = Visibility.Visible;
                txtStatus.Text = this.FindResource("upgradeFinished") as string;
                MessageBox.Show(this.FindResource("checkUpgradeTip5") as string);
            });
            Log.Info("升级固件完成");
        }
    }
}
