/*
 * Shows progress for a ClearCameraTask. Reset restores the start state. StartProcess sets
 * Main.Instance.IsWorking, subscribes the task's update, exception and finished events, and starts
 * it. The callbacks make their UI changes inside Dispatcher.Invoke. ParentPage and ClearCameraTask
 * must be set before the page is used. Both terminal callbacks clear IsWorking and unsubscribe,
 * and the exception handler changes the UI at most once per run.
 */
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.DataManagement.LocalManagement;
using SollaDex.UI.RightFrame;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SollaDex.UI.LeftFrame.DataManagement.Process
{
    public partial class DataClearCameraProcessPage : BaseProcessPage
    {
        public LocalManagementPage ParentPage { get; set; }
        public IDevice Device { get; set; }
        public ClearCameraTask ClearCameraTask { get; set; }
        /// <summary>
        /// Guards exceptionFlag, which Reset clears.
        /// </summary>
        private object exceptionLock = new object();
        private bool exceptionFlag = false;

        public DataClearCameraProcessPage(IDevice device)
        {
            InitializeComponent();
            Device = device;
            Image1 = this.image;
        }

        /// <summary>
        /// Call before each run. Besides restoring the initial look, it clears exceptionFlag; if
        /// the flag stayed set, a second run on this page would ignore its exceptions.
        /// </summary>
        public void Reset()
        {
            exceptionFlag = false;
            txtTitle.Text = (string)FindResource("cleaning");
            txtStatus.Text = (string)FindResource("prepareStart");
            btnStop.Visibility = Visibility.Visible;
            btnReturn.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            prgClean.Maximum = 1;
            prgClean.Value = 0;
            prgClean.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));
        }

        /// <summary>
        /// There is no image-count check here, so work starts at once. TotalCount becomes the bar's
        /// maximum, so each update counts one item.
        /// </summary>
        public void StartProcess()
        {
            Log.Info("开始清理");
            Main.Instance.IsWorking = true;
            prgClean.Maximum = ClearCameraTask.TotalCount;
            prgClean.Value = 0;
            txtStatus.Text = $"{FindResource("cleaning")} 0.00%";
            ClearCameraTask.UpdateEvent += ProcessUpdate;
            ClearCameraTask.ExceptionEvent += ProcessException;
            ClearCameraTask.FinishedEvent += ProcessFinished;
            ClearCameraTask.Start();
        }

        private void ProcessUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                prgClean.Value += 1;
                double percent = prgClean.Value / prgClean.Maximum * 100;
                // The last five items show repairPercent. With TotalCount 40, the message switches
                // at CleanedCount 35. Percent comes from the bar, so 10 updates out of 40 shows
                // 25.00.
                if (ClearCameraTask.CleanedCount < ClearCameraTask.TotalCount - 5)
                {
                    txtStatus.Text = string.Format((string)FindResource("cleanPercent"), percent.ToString("F2"));
                }
                else
                {
                    txtStatus.Text = string.Format((string)FindResource("repairPercent"), percent.ToString("F2"));
                }
            });
        }

        private void ProcessException(string msg)
        {
            lock (exceptionLock)
            {
                // Only the first exception of a run gets past this point.
                if (exceptionFlag)
                {
                    return;
                }
                Main.Instance.IsWorking = false;
                exceptionFlag = true;
                Log.Warn("清理发生异常，" + msg);
                // Unsubscribing stops later updates from moving the bar once the failed state is
                // shown.
                ClearCameraTask.UpdateEvent -= ProcessUpdate;
                ClearCameraTask.ExceptionEvent -= ProcessException;
                ClearCameraTask.FinishedEvent -= ProcessFinished;
                Dispatcher.Invoke(() =>
                {
                    // This runs first; the state changes below happen only if it returns normally.
                    CameraPage.Instance.RefreshDiskState();
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prgClean.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                    btnStop.Visibility = Visibility.Hidden;
                    btnReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = (string)FindResource("cleanStop");
                    // A user stop set by btnStop_Click shows the stop text. Any other failure also
                    // raises an error box with the task's message.
                    if (ClearCameraTask.IsManualAbort)
                    {
                        txtStatus.Text = (string)FindResource("cleanStop2");
                    }
                    else
                    {
                        txtStatus.Text = (string)FindResource("cleanException");
                        MyMessageBox.Show($"{FindResource("cleanException")}\r\n{msg}", (string)FindResource("error"));
                    }
                });
            }
        }

        /// <summary>
        /// Runs without the lock, then swaps the working icon for the done icon and shows the
        /// return button.
        /// </summary>
        private void ProcessFinished()
        {
            Main.Instance.IsWorking = false;
            ClearCameraTask.UpdateEvent -= ProcessUpdate;
            ClearCameraTask.ExceptionEvent -= ProcessException;
            ClearCameraTask.FinishedEvent -= ProcessFinished;
            Dispatcher.Invoke(() =>
            {
                CameraPage.Instance.RefreshDiskState();
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                btnStop.Visibility = Visibility.Hidden;
                btnReturn.Visibility = Visibility.Visible;
                txtTitle.Text = (string)FindResource("cleanFinished");
                txtStatus.Text = (string)FindResource("cleanFinished");
            });
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the local management page before navigating back to it.
            ParentPage.Refresh();
            NavigationService.Navigate(ParentPage);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // MResetEvent is not touched here, so nothing in this handler holds the task while the
            // dialog is open. Only a Yes sets the abort flags.
            if (!MyMessageBox.ShowYesNo((string)FindResource("cleanAbortQuestion"), (string)FindResource("tip")))
            {
                return;
            }
            ClearCameraTask.IsManualAbort = true;
            ClearCameraTask.AbortFlag = true;
        }
    }
}
