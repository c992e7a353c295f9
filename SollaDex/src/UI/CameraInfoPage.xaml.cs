/*
 * Lets the user view camera dewarp data and the shutter count of the connected device, and
 * download its camera info from the server. Set reads MainWindow.Device to fill the fields, maps
 * the shutter count onto a 600-unit bar split into three 200-unit bands, and shows a tip for some
 * counts. Clicking the download label validates the model and SN, then runs Download on a
 * background task. Download fetches a zip, checks its MD5, extracts it, and copies the files to
 * the device drive. On success the handler calls Set again on the UI thread to refresh the page.
 */
namespace SollaDex.UI
{
    using Device;
    using SollaDex.Common;
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class CameraInfoPage : Page
    {
        public CameraInfoPage()
        {
            InitializeComponent();
            // Set reads the selected index from this list and casts ItemsSource back to
            // List<SupportDevice>, so it must stay a List.
            cboModel.ItemsSource = SupportDevice.GetSupportDeviceList();
        }

        /// <summary>
        /// Refreshes every control from MainWindow.Device and can be called again; the download
        /// handler does this after a successful download.
        /// </summary>
        public void Set()
        {
            string msg;
            // When the camera info check fails, the download grid is shown with its input controls
            // unlocked and the label reset.
            if (!MainWindow.Device.CheckCameraInfo(out msg))
            {
                txtInputSN.IsEnabled = true;
                cboModel.IsEnabled = true;
                lblDownload.Content = FindResource("download") as string;
                lblDownload.Background = new SolidColorBrush(Color.FromRgb(1, 200, 255));
                lblDownload.IsEnabled = true;
                grdNeedDownload.Visibility = Visibility.Visible;
            }
            else
            {
                grdNeedDownload.Visibility = Visibility.Collapsed;
            }

            if (MainWindow.Device.BasicInfo.HasRead)
            {
                txtModel.Text = MainWindow.Device.BasicInfo.Model.ToName();
                txtSN.Text = MainWindow.Device.BasicInfo.SerialNumber;
                txtInputSN.Text = MainWindow.Device.BasicInfo.SerialNumber;
                // Selects the combo entry whose Model matches the device. If there is no match,
                // the selection is left as it was.
                var list = cboModel.ItemsSource as System.Collections.Generic.List<SupportDevice>;
                if (list.Any(x => x.Model == MainWindow.Device.BasicInfo.Model))
                {
                    cboModel.SelectedIndex = list.IndexOf(list.First(x => x.Model == MainWindow.Device.BasicInfo.Model));
                }
            }
            ciFront.Set(MainWindow.Device.FrontCamera.DewarpInfo, false);
            ciBack.Set(MainWindow.Device.BackCamera.DewarpInfo, false);
            ciLeft.Set(MainWindow.Device.LeftCamera.DewarpInfo, false);
            ciRight.Set(MainWindow.Device.RightCamera.DewarpInfo, false);
            ciDown.Set(MainWindow.Device.DownCamera.DewarpInfo, false);

            // All three status labels are hidden first, so after ShowStatus only the one for the
            // current band is visible.
            txtStatus1.Visibility = Visibility.Hidden;
            txtShutterG.Visibility = Visibility.Hidden;
            txtStatus2.Visibility = Visibility.Hidden;
            txtShutterY.Visibility = Visibility.Hidden;
            txtStatus3.Visibility = Visibility.Hidden;
            txtShutterR.Visibility = Visibility.Hidden;
            pnlCover.Width = 600;
            txtAttention.Text = string.Empty;

            // Stays 0 for device types not listed below, which ShowStatus puts in the first band.
            int shutterValue = 0;
            switch (MainWindow.Device.Offset.Type)
            {
                case DeviceType.ThreeCamera:
                case DeviceType.TowCamera:
                    // A ShutterDic entry under CameraDirection.None takes precedence over the down
                    // camera's own shutter status.
                    if (MainWindow.Device.ShutterDic != null
                        && (MainWindow.Device.ShutterDic.Count > 0)
                        && MainWindow.Device.ShutterDic.Keys.Contains(CameraDirection.None))
                    {
                        shutterValue = MainWindow.Device.ShutterDic[CameraDirection.None];
                    }
                    else if (MainWindow.Device.DownCamera.Status.shutter != null)
                    {
                        shutterValue = (int)MainWindow.Device.DownCamera.Status.shutter;
                    }
                    break;
                case DeviceType.SingleCamera:
                    // Only the down camera is used on single-camera devices, so the other four
                    // dewarp tabs are hidden. Nothing in this method shows them again.
                    tiFrontDewarp.Visibility = Visibility.Collapsed;
                    tiBackDewarp.Visibility = Visibility.Collapsed;
                    tiLeftDewarp.Visibility = Visibility.Collapsed;
                    tiRightDewarp.Visibility = Visibility.Collapsed;
                    if (MainWindow.Device.DownCamera.Status.shutter.HasValue)
                    {
                        shutterValue = (int)MainWindow.Device.DownCamera.Status.shutter;
                    }
                    break;
            }

            // Positions run from 0 to 600, one 200-unit band per status. A model in neither list
            // keeps 600, so its cover width is 0 and the third status is shown.
            int normalStatusStart = 600;
            int warnStatusStart = 600;
            switch (MainWindow.Device.Offset.Model)
            {
                case DeviceModel.SHARE102SPROV2:
                case DeviceModel.PSDK102SV3:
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
                    // Counts map piecewise with integer division: 0–100000 to 0–200, up to 200000
                    // to 200–400, and up to 250000 to 400–600. For example, 150000 gives 200 +
                    // 200*50000/100000 = 300, which is the second band.
                    warnStatusStart = 250000;
                    if (shutterValue <= 100000)
                    {
                        normalStatusStart = 200 * shutterValue / 100000;
                    }
                    else if (shutterValue > 100000 && shutterValue <= 200000)
                    {
                        normalStatusStart = 200 + 200 * (shutterValue - 100000) / 100000;
                    }
                    else if (shutterValue > 200000
                        && shutterValue < warnStatusStart)
                    {
                        normalStatusStart = 400 + 200 * (shutterValue - 200000) / (warnStatusStart - 200000);
                    }
                    else
                    {
                        normalStatusStart = 600;
                    }

                    // Tips only cover these windows. Counts between 120000 and 150000, or between
                    // 170000 and 200000, show no tip.
                    if (shutterValue >= 100000 && shutterValue <= 120000)
                    {
                        txtAttention.Text = string.Format(FindResource("shutterAttention") as string, "10", "1.2");
                    }
                    else if (shutterValue >= 150000 && shutterValue <= 170000)
                    {
                        txtAttention.Text = string.Format(FindResource("shutterAttention") as string, "15", "1.3");
                    }
                    else if (shutterValue >= 200000)
                    {
                        txtAttention.Text = string.Format(FindResource("shutterAttention2") as string, "20", "1.5");
                    }
                    break;
                case DeviceModel.SHARE100MPRO:
                case DeviceModel.PSDK103S:
                case DeviceModel.SHARE202SPRO:
                case DeviceModel.SHARE202SPROV2:
                case DeviceModel.SHARE303SPRO:
                case DeviceModel.SHARE4200:
                case DeviceModel.SHARE6100:
                case DeviceModel.SHARE6100X_PORT:
                case DeviceModel.SHARE6100PLUS:
                case DeviceModel.SHARE6100PRO:
                    // Here the steps are 50000 and 100000, with 120000 as the top. For example,
                    // 110000 gives 400 + 200*10000/20000 = 500, which is the third band. Any count
                    // of 120000 or more gives 600.
                    warnStatusStart = 120000;
                    if (shutterValue <= 50000)
                    {
                        normalStatusStart = 200 * shutterValue / 50000;
                    }
                    else if (shutterValue > 50000 && shutterValue <= 100000)
                    {
                        normalStatusStart = 200 + 200 * (shutterValue - 50000) / 50000;
                    }
                    else if (shutterValue > 100000
                        && shutterValue < warnStatusStart)
                    {
                        normalStatusStart = 400 + 200 * (shutterValue - 100000) / (warnStatusStart - 100000);
                    }
                    else
                    {
                        normalStatusStart = 600;
                    }

                    // Counts between 70000 and 100000 show no tip for these models.
                    if (shutterValue >= 50000 && shutterValue <= 70000)
                    {
                        txtAttention.Text = string.Format(FindResource("shutterAttention") as string, "5", "1.3");
                    }
                    else if (shutterValue >= 100000)
                    {
                        txtAttention.Text = string.Format(FindResource("shutterAttention2") as string, "10", "1.8");
                    }
                    // For PSDK103S the same windows are checked again, and the second tip's factor
                    // changes from "1.8" to "1.5".
                    if (MainWindow.Device.Offset.Model == DeviceModel.PSDK103S )
                    {
                        if (shutterValue >= 50000 && shutterValue <= 70000)
                        {
                            txtAttention.Text = string.Format(FindResource("shutterAttention") as string, "5", "1.3");
                        }
                        else if (shutterValue >= 100000)
                        {
                            txtAttention.Text = string.Format(FindResource("shutterAttention2") as string, "10", "1.5");
                        }
                    }
                    break;
            }

            // The tip group is shown only when one of the branches above set attention text.
            if (string.IsNullOrEmpty(txtAttention.Text))
            {
                gbTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                gbTip.Visibility = Visibility.Visible;
            }

            // The cover fills the part of the bar past the position. A position of 300 leaves a
            // cover width of 300.
            pnlCover.Width = 600 - normalStatusStart;
            ShowStatus(normalStatusStart, shutterValue.ToString());
        }

        /// <summary>
        /// Picks the band by position: 200 or less is the first, over 200 up to 400 the second, and
        /// above 400 the third. It shows that band's status label and count text.
        /// </summary>
        private void ShowStatus(double width, string shutterCount)
        {
            if (width <= 200)
            {
                txtStatus1.Visibility = Visibility.Visible;
                txtShutterG.Text = shutterCount;
                txtShutterG.Visibility = Visibility.Visible;
            }
            else if (width > 200 && width <= 400)
            {
                txtStatus2.Visibility = Visibility.Visible;
                txtShutterY.Text = shutterCount;
                txtShutterY.Visibility = Visibility.Visible;
            }
            else
            {
                txtStatus3.Visibility = Visibility.Visible;
                txtShutterR.Text = shutterCount;
                txtShutterR.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        private void lblDownload_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A connection is attempted only when Config.ConnectServer is set. If it is not set,
            // the download proceeds even when the client is unavailable.
            if (!ShareClient.Available && Config.ConnectServer)
            {
                ShareClient.TryConnect();
                if (!ShareClient.Available)
                {
	                MessageBox.Show(FindResource("unableConnectServer") as string);
                    return;
                }
            }
            if (cboModel.SelectedIndex == -1)
            {
                MessageBox.Show(FindResource("notSelectCameraModel") as string);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtInputSN.Text))
            {
                MessageBox.Show(FindResource("needSN") as string);
                return;
            }
            string model = (cboModel.SelectedItem as SupportDevice).Name;
            // Both PSDK102S variant entries are sent to the server as plain PSDK102S.
            if (model == DeviceModel.PSDK102S单卡口.ToName() || model == DeviceModel.PSDK102S双卡口.ToName())
            {
                model = DeviceModel.PSDK102S.ToName();
            }
            // Spaces are removed and the text upper-cased, so a name such as "Share 102S" becomes
            // "SHARE102S".
            model = model.Replace(" ", "").ToUpper();
            string sn = txtInputSN.Text;

            // The inputs stay locked while the task runs, which stops a second download from
            // starting. The finally block below unlocks them on every outcome.
            cboModel.IsEnabled = false;
            txtInputSN.IsEnabled = false;
            lblDownload.IsEnabled = false;
            lblDownload.Background = new SolidColorBrush(Color.FromRgb(119, 119, 119));
            lblDownload.Content = FindResource("downloading") as string;
            Task.Run(() =>
            {
                try
                {
                    // Download runs on the worker thread. Every control access and message box is
                    // marshalled back through Dispatcher.Invoke.
                    if (Download(model, sn, out string msg))
                    {
                        Dispatcher.Invoke
                        (
	                        () =>
                            {
                                // Set runs before the finally block re-enables the controls, so
                                // those controls end up enabled even when Set has just hidden the
                                // download grid.
                                Set();
                                MainWindow.Device.FlightManager.GenerateFlight();
                                MessageBox.Show(FindResource("downloadComplete") as string);
                                MainWindow.Instance.lblInfoTip.Visibility = Visibility.Hidden;
                            }
                        );
                    }
                    else
                    {
                        Dispatcher.Invoke
                        (
	                        () =>
                            {
                                MessageBox.Show($"{FindResource("downloadFail")}\r\n{msg}");
                            }
                        );
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by Download, such as I/O or zip errors, are logged and
                    // shown here instead of escaping the task.
                    Log.Exception(ex); 
                    Dispatcher.Invoke(() => MessageBox.Show($"{FindResource("downloadException")}\r\n{ex.Message}"));
                }
                finally
                {
                    Dispatcher.Invoke(() =>
                    {
                        txtInputSN.IsEnabled = true;
                        cboModel.IsEnabled = true;
                        lblDownload.Content = FindResource("download") as string;
                        lblDownload.Background = new SolidColorBrush(Color.FromRgb(1, 200, 255));
                        lblDownload.IsEnabled = true;
                    });
                }

            });
        }

        /// <summary>
        /// Returns false with a message when the server refuses, when the SN would leave the temp
        /// folder, when the hash does not match, or when a zip entry points outside the folder.
        /// Other failures throw to the caller.
        /// </summary>
        private bool Download(string model, string sn, out string msg)
        {
            // PrepareDownload2 must be called before the Download calls below, which return blocks
            // until one has IsEnd set.
            var service = ShareClient.NewDownloadService();
            var param = new PrepareDownloadParam2
            {
                Type = DownloadType.控制箱AD校准参数,
                Model = model,
                SN = sn
            };
            var prepare = service.PrepareDownload2(param);
            if (!prepare.Result)
            {
                msg = prepare.Message;
                return false;
            }

            // The path is resolved against the current working directory, not the executable's
            // folder.
            string tempFolder = Path.Combine(Directory.GetCurrentDirectory(), "other\\download_info");
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            string tempFile = Path.Combine(tempFolder, sn + ".zip");
            string folder = Path.Combine(tempFolder, sn);
            // The SN comes from user text and is used in paths. An SN like "..\x" resolves the zip
            // to other\x.zip, outside the root, so the method rejects it and returns the needSN
            // message.
            if (!IsWithinFolder(tempFolder, tempFile) || !IsWithinFolder(tempFolder, folder))
            {
                msg = FindResource("needSN") as string;
                return false;
            }

            // FileMode.Create truncates any zip left from an earlier download of the same SN.
            using (FileStream stream = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
            {
                while (true)
                {
                    var block = service.Download();
                    if (block.IsEnd)
                    {
                        break;
                    }
                    stream.Write(block.Content, 0, block.Length);
                }
                stream.Flush();
                // The stream must be rewound after writing, or ComputeHash would read nothing from
                // the current position.
                stream.Seek(0, SeekOrigin.Begin);
                var hash = MD5.Create().ComputeHash(stream);
                stream.Close();
                // On a mismatch the zip is deleted, so a corrupt file is not kept under the SN's
                // name.
                if (!hash.SequenceEqual(prepare.Hash))
                {
                    msg = FindResource("downloadFileError") as string;
                    File.Delete(tempFile);
                    return false;
                }
            }

            var zipFile = Ionic.Zip.ZipFile.Read(tempFile);
            zipFile.AlternateEncoding = System.Text.Encoding.UTF8;
            // All entries are checked before ExtractAll, so a single entry resolving outside the
            // folder aborts before anything is extracted.
            foreach (var entry in zipFile.Entries)
            {
                if (!IsWithinFolder(folder, Path.Combine(folder, entry.FileName)))
                {
                    zipFile.Dispose();
                    msg = FindResource("downloadFileError") as string;
                    return false;
                }
            }
            zipFile.ExtractAll(folder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

            // The target folder is cameraInfo under the root named by the GPS DriveInfo, and it is
            // created if missing.
            string info = Path.Combine(MainWindow.Device.GPS.DriveInfo.Name, "cameraInfo");
            if (!Directory.Exists(info))
            {
                Directory.CreateDirectory(info);
            }
            DirectoryInfo folderInfo = new DirectoryInfo(folder);

            foreach (FileInfo fileInfo in folderInfo.GetFiles())
            {
                // Each name's bytes under code page 437 are read back with Encoding.Default to
                // form the target name. If copying under that name throws, the copy is retried
                // under the name as extracted.
                byte[] bytes = System.Text.Encoding.GetEncoding("CP437").GetBytes(fileInfo.Name);
                string str = "";
                str = System.Text.Encoding.Default.GetString(bytes);
                string dest = Path.Combine(info, str);
                try
                {
                    fileInfo.CopyTo(dest, true);
                }
                catch (Exception)
                {
                    dest = Path.Combine(info, fileInfo.Name);
                    fileInfo.CopyTo(dest, true);
                }
            }

            // Called only after all files are copied, so the device detail is read with the new
            // camera info in place.
            MainWindow.Device.GetDeviceDetail();
            // FindResource is called through the dispatcher here because this method runs on the
            // worker thread.
            msg = Dispatcher.Invoke(() => FindResource("downloadComplete") as string);
            return true;
        }

        /// <summary>
        /// Appending a separator to the normalized base stops a sibling such as "download_info2"
        /// from matching the prefix "download_info". The comparison ignores case.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
