/*
 * Runs a clean task on a flight-control device and shows its progress on this page. StartProcess
 * checks that the images of the first selected flight match, and asks the user whether to go on if
 * they don't. It then sizes the progress bar to the task's total count, subscribes the update,
 * exception and finished handlers, and starts the task. The handlers do all their UI work through
 * the Dispatcher. The exception and finished handlers detach all three subscriptions and clear the
 * main window's working flag. Reset restores the in-progress look before the page is reused.
 */
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.UI.Control;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.UI
{
    /// <summary>
    /// 清理进度页面
    /// </summary>
    public partial class CleanProcessPage : Page
    {
        /// <summary>
        /// 发生异常
        /// </summary>
        private bool exceptionFlag = false;

        /// <summary>
        /// 发生异常的同步锁
        /// </summary>
        private object exceptionLock = new object();

        /// <summary>
        /// 设备内容页面
        /// </summary>
        public DeviceContentPage ParentPage { get; set; }

        /// <summary>
        /// 飞控
        /// </summary>
        public SollaDex.Device.IDevice Device { get; set; }

        /// <summary>
        /// 清理任务
        /// </summary>
        public CleanTask CleanTask { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="device">飞控</param>
        public CleanProcessPage(SollaDex.Device.IDevice device)
        {
            this.InitializeComponent();
            this.Device = device;
            
        }

        /// <summary>
        /// 重置软件状态
        /// </summary>
        public void Reset()
        {
            // Clearing the flag lets ProcessException handle the first failure of the next run; if
            // it stayed set, that failure would be ignored and the page would never show it.
            exceptionFlag = false;
            txtTitle.Text = FindResource("cleaning") as string;
            txtStatus.Text = FindResource("prepareStart") as string;
            lblStop.Visibility = Visibility.Visible;
            lblReturn.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            // A maximum of 1 with a value of 0 keeps the bar empty until StartProcess sets the
            // real total.
            prgClean.Maximum = 1;
            prgClean.Value = 0;
            prgClean.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));
        }

        /// <summary>
        /// 开始清理过程
        /// </summary>
        public void StartProcess()
        {
            Log.Info("开始清理");
            string key;
            // SelectedFlights must hold at least one flight, because First throws on an empty
            // sequence. Only the first flight's manager is checked, and key receives the text
            // shown under the warning.
            if (!CleanTask.SelectedFlights.First().Manager.CheckImageMatch(out key))
            {
                if (TipWindow.Show(string.Format("{0}\r\n\r\n{1}",
                    this.FindResource("notMatchContinueWarn") as string, key),
                    this.FindResource("warning") as string, TipWindowButton.YesNo)
                    != TipWindowResult.Yes)
                {
                    // Declining reuses the return handler, which ignores its arguments, to refresh
                    // the parent page and navigate back without starting the task.
                    this.lblReturn_MouseDown(null, null);
                    return;
                }
            }

            // Set before the task starts; ProcessException or ProcessFinished clears it again.
            MainWindow.Instance.IsWorking = true;
            prgClean.Maximum = CleanTask.TotalCount;
            prgClean.Value = 0;
            txtStatus.Text = string.Format("{0} 0.00%", this.FindResource("cleaning") as string);
            // The handlers are attached before Start so that no event raised early in the run is
            // missed.
            CleanTask.UpdateEvent += this.ProcessUpdate;
            CleanTask.ExceptionEvent += this.ProcessException;
            CleanTask.FinishedEvent += this.ProcessFinished;
            CleanTask.Start();
        }

        /// <summary>
        /// 进度更新
        /// </summary>
        private void ProcessUpdate()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Each update event adds one unit. With Maximum set to TotalCount, the 37th update
                // of 200 gives 37 / 200 * 100 = 18.50%.
                prgClean.Value += 1;
                double per = prgClean.Value / prgClean.Maximum * 100;
                // The text switches to the repair wording once CleanedCount reaches TotalCount -
                // 5. For example, with TotalCount 200, counts up to 194 show the clean text and
                // 195 onward show the repair text.
                if (CleanTask.CleanedCount < CleanTask.TotalCount - 5)
                {
                    txtStatus.Text = string.Format(FindResource("cleanPercent") as string, per.ToString("F2"));
                }
                else
                {
                    txtStatus.Text = string.Format(FindResource("repairPercent") as string, per.ToString("F2"));
                }
            });
        }

        /// <summary>
        /// 进度异常
        /// </summary>
        private void ProcessException(string msg)
        {
            // The lock and the flag together make sure only the first exception report is handled,
            // even when reports come from several threads; every later call returns at once.
            lock (exceptionLock)
            {
                if (exceptionFlag)
                {
                    return;
                }
                MainWindow.Instance.IsWorking = false;
                exceptionFlag = true;
                Log.Warn(string.Format("删除发生异常，{0}", msg));
                // Detaching here stops any later update or finished event from overwriting the
                // failure state shown below.
                CleanTask.UpdateEvent -= this.ProcessUpdate;
                CleanTask.ExceptionEvent -= this.ProcessException;
                CleanTask.FinishedEvent -= this.ProcessFinished;
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // A failure to refresh the disk state is only logged, so the failure UI
                        // below is still shown.
                        MainWindow.Instance.RefreshDiskState();
                    }
                    catch (Exception)
                    {
                        Log.Error(string.Format("清理架次掉盘"));
                    }
                    //文字描述
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prgClean.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                    lblStop.Visibility = Visibility.Hidden;
                    lblReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = FindResource("cleanStop") as string;
                    // A stop the user asked for, flagged by lblStop_MouseDown, shows only the stop
                    // text. Any other failure also shows the task's message in a message box.
                    if (CleanTask.IsManualAbort)
                    {
                        txtStatus.Text = this.FindResource("cleanStop2") as string;
                    }
                    else
                    {
                        txtStatus.Text = this.FindResource("cleanException") as string;
                        string sMessageBoxText = string.Format("{0}\r\n{1}", this.FindResource("cleanException") as string, msg);
                        string sCaption = this.FindResource("error") as string;
                        MessageBox.Show(sMessageBoxText, sCaption);
                    }
                });
            }
        }

        /// <summary>
        /// 清理完成
        /// </summary>
        private void ProcessFinished()
        {
            // Follows the same cleanup as the exception path, but shows the done icon and leaves
            // the progress bar's color unchanged.
            MainWindow.Instance.IsWorking = false;
            CleanTask.UpdateEvent -= this.ProcessUpdate;
            CleanTask.ExceptionEvent -= this.ProcessException;
            CleanTask.FinishedEvent -= this.ProcessFinished;
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    MainWindow.Instance.RefreshDiskState();
                }
                catch (Exception)
                {
                    Log.Error(string.Format("清理架次掉盘"));
                }

                //文字描述
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                lblStop.Visibility = Visibility.Hidden;
                lblReturn.Visibility = Visibility.Visible;
                txtTitle.Text = this.FindResource("cleanFinished") as string;
                txtStatus.Text = this.FindResource("cleanFinished") as string;
            });
        }

        /// <summary>
        /// 停止删除
        /// </summary>
        private void lblStop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The task's MResetEvent is reset while the question is open and set again on either
            // answer, so it is always signaled after the dialog. Anything waiting on it is held
            // only while the user decides.
            CleanTask.MResetEvent.Reset();
            if (MessageBox.Show(this.FindResource("cleanAbortQuestion") as string,
                this.FindResource("tip") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                CleanTask.MResetEvent.Set();
                return;
            }
            CleanTask.MResetEvent.Set();
            // Only flags are set here. The page changes later through the task's events, where
            // ProcessException reads IsManualAbort to show the stop text instead of an error box.
            CleanTask.IsManualAbort = true;
            CleanTask.AbortFlag = true;
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The parent page is refreshed before navigating so it reflects the device state after
            // cleaning.
            ParentPage.Refresh();
            NavigationService.Navigate(ParentPage);
        }
    }
}
