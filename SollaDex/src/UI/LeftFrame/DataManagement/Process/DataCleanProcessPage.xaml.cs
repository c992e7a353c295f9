/*
 * Drives the progress screen for cleaning selected flights, wiring a CleanTask's events to a
 * progress bar, status text and result icons. The caller sets ParentPage and CleanTask, calls
 * Reset, then StartProcess. StartProcess may ask the user to confirm a local image-count mismatch,
 * then sets Main.Instance.IsWorking, subscribes the three task events and starts the task. Every
 * callback changes controls only inside Dispatcher.Invoke. The exception and finished paths both
 * clear IsWorking and unsubscribe, so a reused page does not receive events twice.
 */
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.FlightTask;
using SollaDex.GIS.UI.CommonWindows;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.DataManagement.CameraManagement;
using SollaDex.UI.RightFrame;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SollaDex.UI.LeftFrame.DataManagement.Process
{
    public partial class DataCleanProcessPage : BaseProcessPage
    {
        public FlightManagementPage ParentPage { get; set; }
        public IDevice Device { get; set; }
        public CleanTask CleanTask { get; set; }
        /// <summary>
        /// Guards exceptionFlag so that only the first ProcessException of a run updates the UI;
        /// Reset clears the flag for the next run.
        /// </summary>
        private object exceptionLock = new object();
        private bool exceptionFlag = false;

        public DataCleanProcessPage(IDevice device)
        {
            InitializeComponent();
            Device = device;
            // Hands the XAML image to the base class, whose rotation starts when the page loads.
            Image1 = this.image;
        }

        /// <summary>
        /// Restores the starting look. The bar's Maximum is 1 rather than 0 until StartProcess sets
        /// the real total.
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

        public void StartProcess()
        {
            Log.Info("开始清理");
            #region 本地图数量比较
            string msg;
            // Only the first selected flight is checked, and First throws if SelectedFlights is
            // empty.
            IFlight flight = CleanTask.SelectedFlights.First();
            if (!flight.Manager.CheckImageMatch(out msg))
            {
                TintWindow tw = new TintWindow();
                bool? result = tw.ShowDialog($"{FindResource("notMatchContinueWarn")}\r\n\r\n{msg}", true);
                // If the user declines, the page returns before IsWorking is set or any event is
                // subscribed, so nothing needs undoing.
                if (!result.GetValueOrDefault())
                {
                    btnReturn_Click(null, null);
                    return;
                }
            }
            #endregion

            // Set before Start so that the IsWorking checks on other pages block navigation while
            // the task runs.
            Main.Instance.IsWorking = true;
            prgClean.Maximum = CleanTask.TotalCount;
            prgClean.Value = 0;
            txtStatus.Text = $"{FindResource("cleaning")} 0.00%";
            // Subscribed before Start so that no early callback is missed.
            CleanTask.UpdateEvent += ProcessUpdate;
            CleanTask.ExceptionEvent += ProcessException;
            CleanTask.FinishedEvent += ProcessFinished;
            CleanTask.Start();
        }

        private void ProcessUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                // Each update counts one item. Example: with TotalCount 200, the 50th update gives
                // 50 / 200 * 100, shown as 25.00.
                prgClean.Value += 1;
                double percent = prgClean.Value / prgClean.Maximum * 100;
                // The last five items show repairPercent instead. With TotalCount 200, this
                // happens once CleanedCount reaches 195.
                if (CleanTask.CleanedCount < CleanTask.TotalCount - 5)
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
            // The lock and flag let this handler act once per run, even if the task raises the
            // event repeatedly or from several threads.
            lock (exceptionLock)
            {
                if (exceptionFlag)
                {
                    return;
                }
                Main.Instance.IsWorking = false;
                exceptionFlag = true;
                Log.Warn("删除发生异常，" + msg);
                CleanTask.UpdateEvent -= ProcessUpdate;
                CleanTask.ExceptionEvent -= ProcessException;
                CleanTask.FinishedEvent -= ProcessFinished;
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // A failure here is only logged, so the failed state below is still shown.
                        CameraPage.Instance.RefreshDiskState();
                    }
                    catch (Exception)
                    {
                        Log.Error("清理架次掉盘");
                    }
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prgClean.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                    btnStop.Visibility = Visibility.Hidden;
                    btnReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = (string)FindResource("cleanStop");
                    // A user stop arrives through this same path. IsManualAbort, set by
                    // btnStop_Click, selects a quiet status text instead of an error box.
                    if (CleanTask.IsManualAbort)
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
        /// Not guarded by exceptionLock or exceptionFlag. It swaps the working icon for the done
        /// icon and shows the return button.
        /// </summary>
        private void ProcessFinished()
        {
            Main.Instance.IsWorking = false;
            CleanTask.UpdateEvent -= ProcessUpdate;
            CleanTask.ExceptionEvent -= ProcessException;
            CleanTask.FinishedEvent -= ProcessFinished;
            Dispatcher.Invoke(() =>
            {
                try
                {
                    CameraPage.Instance.RefreshDiskState();
                }
                catch (Exception)
                {
                    Log.Error("清理架次掉盘");
                }
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                btnStop.Visibility = Visibility.Hidden;
                btnReturn.Visibility = Visibility.Visible;
                txtTitle.Text = (string)FindResource("cleanFinished");
                txtStatus.Text = (string)FindResource("cleanFinished");
            });
        }

        /// <summary>
        /// Also called by StartProcess when the user declines. It refreshes the flight page before
        /// navigating back to it.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            ParentPage.Refresh();
            NavigationService.Navigate(ParentPage);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // MResetEvent is reset before the question and set again on either answer, bracketing
            // the dialog. Whether the task pauses meanwhile depends on it waiting on this event.
            CleanTask.MResetEvent.Reset();
            if (!MyMessageBox.ShowYesNo((string)FindResource("cleanAbortQuestion"), (string)FindResource("tip")))
            {
                CleanTask.MResetEvent.Set();
                return;
            }
            CleanTask.MResetEvent.Set();
            // AbortFlag asks the task to stop. IsManualAbort makes ProcessException show the stop
            // text rather than an error dialog.
            CleanTask.IsManualAbort = true;
            CleanTask.AbortFlag = true;
        }
    }
}
