/*
 * Runs a copy task from a flight-control device and shows its progress, speed and remaining time.
 * StartProcess sizes the progress bar to the task's total count, passes the ContinueCopy choice to
 * the task, subscribes the update, exception and finished handlers, and starts the task. It also
 * starts a background loop that polls the task's speed once a second. The handlers and the loop
 * reach the controls only through the Dispatcher. The exception and finished handlers detach all
 * three subscriptions and clear the main window's working flag, while the loop ends by itself once
 * the task aborts, finishes or is abandoned. Reset restores the in-progress look before the page
 * is reused.
 */
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Resources;

namespace SollaDex.UI
{
    /// <summary>
    /// 拷贝进度页面
    /// </summary>
    public partial class CopyProcessPage : Page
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
        /// 飞控
        /// </summary>
        public SollaDex.Device.IDevice Device { get; set; }

        /// <summary>
        /// 拷贝任务
        /// </summary>
        public CopyTask CopyTask { get; set; }

        /// <summary>
        /// 设备内容页面
        /// </summary>
        public DeviceContentPage ParentPage { get; set; }

        /// <summary>
        /// 继续拷贝
        /// </summary>
        public bool ContinueCopy { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="device">飞控</param>
        /// <param name="continueCopy">继续拷贝</param>
        public CopyProcessPage(SollaDex.Device.IDevice device, bool continueCopy = false)
        {
            this.InitializeComponent();
            this.ContinueCopy = continueCopy;
            this.Device = device;
            // The main window's ActionKeyS event reveals the per-camera speed panel on this page.
            MainWindow.Instance.ActionKeyS += this.ShowEachCameraSpeed;
        }

        /// <summary>
        /// 重置软件状态
        /// </summary>
        public void Reset()
        {
            // Clearing the flag lets ProcessException handle the first failure of the next run; if
            // it stayed set, that failure would be ignored.
            exceptionFlag = false;
            txtTitle.Text = FindResource("copying") as string;
            txtStatus.Text = FindResource("prepareStart") as string;
            // The open-folder label keeps the labelButton2 style until CopyFinished switches it to
            // labelButton1.
            lblOpenDir.Style = Application.Current.Resources["labelButton2"] as Style;
            lblStop.Visibility = Visibility.Visible;
            lblReturn.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            // A maximum of 1 with a value of 0 keeps the bar empty until StartProcess sets the
            // real total.
            prgCopy.Maximum = 1;
            prgCopy.Value = 0;
            prgCopy.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));
        }

        /// <summary>
        /// 开始拷贝过程
        /// </summary>
        public void StartProcess()
        {
            prgCopy.Maximum = CopyTask.TotalCount;
            prgCopy.Value = 0;
            txtStatus.Text = this.FindResource("prepareStart") as string;
            MainWindow.Instance.IsWorking = true;
            // The choice made in the constructor has to reach the task before Start is called.
            CopyTask.ContinueCopy = this.ContinueCopy;
            CopyTask.UpdateEvent += this.ProcessUpdate;
            CopyTask.ExceptionEvent += this.ProcessException;
            CopyTask.FinishedEvent += this.CopyFinished;
            CopyTask.Start();
            // UpdateRemainTime loops with a one-second sleep, so it runs on its own task rather
            // than on the UI thread, and returns by itself once the copy ends.
            Task task = new Task(this.UpdateRemainTime);
            task.Start();
        }

        /// <summary>
        /// 进度更新
        /// </summary>
        private void ProcessUpdate()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Each update event adds one unit. With Maximum set to TotalCount, the 50th update
                // of 400 gives 50 / 400 * 100 = 12.50%.
                prgCopy.Value += 1;
                double per = prgCopy.Value / prgCopy.Maximum * 100;
                txtStatus.Text = string.Format(FindResource("copyPercent") as string, per.ToString("F2"));
            });
        }

        /// <summary>
        /// 进度异常
        /// </summary>
        private void ProcessException(string msg)
        {
            // The lock and the flag together make sure only the first exception report is handled;
            // later calls return without touching the UI or the subscriptions.
            lock (exceptionLock)
            {
                if (exceptionFlag)
                {
                    return;
                }
                MainWindow.Instance.IsWorking = false;
                exceptionFlag = true;
                // Detaching here stops any later update or finished event from overwriting the
                // failure state.
                CopyTask.UpdateEvent -= this.ProcessUpdate;
                CopyTask.ExceptionEvent -= this.ProcessException;
                CopyTask.FinishedEvent -= this.CopyFinished;
                Log.Info("拷贝中断");
                this.Dispatcher.Invoke(() =>
                {
                    //文字描述
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prgCopy.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                    lblStop.Visibility = Visibility.Hidden;
                    lblReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = FindResource("copyStopped") as string;
                    // A stop the user asked for shows only the stop text. Any other failure shows
                    // a status text that depends on the device kind: NormalDevice gets one text
                    // and every other device another. Both cases then show the task's message in a
                    // message box.
                    if (CopyTask.IsManualAbort)
                    {
                        this.txtStatus.Text = this.FindResource("copyStopped2") as string;
                    }
                    else
                    {
                        if (this.Device is NormalDevice)
                        {
                            this.txtStatus.Text = this.FindResource("copyException2") as string;
                        }
                        else
                        {
                            this.txtStatus.Text = this.FindResource("copyException3") as string;
                        }
                        string sMessageBoxText = string.Format("{0}\r\n{1}", this.FindResource("copyException") as string, msg);
                        string sCaption = this.FindResource("error") as string;
                        MessageBox.Show(sMessageBoxText, sCaption);
                    }
                });
            }
        }

        /// <summary>
        /// 拷贝完成
        /// </summary>
        private void CopyFinished()
        {
            MainWindow.Instance.IsWorking = false;
            CopyTask.UpdateEvent -= this.ProcessUpdate;
            CopyTask.ExceptionEvent -= this.ProcessException;
            CopyTask.FinishedEvent -= this.CopyFinished;
            this.Dispatcher.Invoke(() =>
            {
                //文字描述
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                lblStop.Visibility = Visibility.Hidden;
                lblReturn.Visibility = Visibility.Visible;
                // The open-folder label takes the labelButton1 style only after a successful copy.
                lblOpenDir.Style = Application.Current.Resources["labelButton1"] as Style;
                txtTitle.Text = this.FindResource("copyFinished") as string;
                txtStatus.Text = this.FindResource("copyFinished") as string;
            });
        }

        /// <summary>
        /// 实时更新剩余时间
        /// </summary>
        private void UpdateRemainTime()
        {
            this.Dispatcher.Invoke(() =>
            {
                // The speed fields appear only when CopyConfig.ShowCopySpeed is set; the
                // remaining-time fields always appear.
                if (this.CopyTask.CopyConfig.ShowCopySpeed)
                {
                    txtSpeedTitle.Visibility = Visibility.Visible;
                    txtSpeed.Visibility = Visibility.Visible;
                }
                txtRemainTitle.Visibility = Visibility.Visible;
                txtRemain.Visibility = Visibility.Visible;
                
            });
            while (true)
            {
                // When the run ends by abort flag or by a final state, the texts are hidden and
                // reset to "-" so a reused page doesn't show stale values. This is the loop's only
                // exit.
                if (CopyTask.AbortFlag
                    || CopyTask.State == CopyState.Finished
                    || CopyTask.State == CopyState.Abort
                    || CopyTask.State == CopyState.Abandoned)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        txtSpeedTitle.Visibility = Visibility.Collapsed;
                        txtSpeed.Visibility = Visibility.Collapsed;
                        txtSpeed.Text = "-";
                        txtRemainTitle.Visibility = Visibility.Collapsed;
                        txtRemain.Visibility = Visibility.Collapsed;
                        txtRemain.Text = "-";
                    });
                    return;
                }
                double total;
                Dictionary<CameraDirection, double> dicSpeed;
                // When GetCopySpeed returns false, every field shows a placeholder instead of a
                // number.
                if (CopyTask.GetCopySpeed(out total, out dicSpeed))
                {
                    // Remaining seconds are the remaining size divided by the raw total, before
                    // any unit conversion, and the int cast drops fractions. For example,
                    // 629,145,600 remaining at a total of 10,485,760 per second gives 60 seconds.
                    long remainSize = CopyTask.TotalSize - CopyTask.CopiedSize;
                    TimeSpan timeSpan = new TimeSpan(0, 0, (int)(remainSize / total));
                    // Every direction in Camera.Directions must be a key of dicSpeed, or the
                    // indexer throws. Each value is divided by 1024 twice for the MB/s text, so
                    // 5,242,880 becomes 5.0.
                    Camera.Directions.ForEach(x =>
                    {
                        dicSpeed[x] = dicSpeed[x] / 1024 / 1024;
                    });
                    // The total is re-summed from the converted per-camera values, so the shown
                    // total equals the sum of the five camera figures rather than GetCopySpeed's
                    // own total.
                    total = dicSpeed.Values.Sum();

                    this.Dispatcher.Invoke(() =>
                    {
                        txtSpeed.Text = string.Format("{0:F1}MB/s", total);
                        txtTotal.Text = string.Format("{0:F1}MB/s", total);
                        // The five directions are read directly, so dicSpeed must hold each of
                        // them.
                        txtFront.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Front]);
                        txtBack.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Back]);
                        txtLeft.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Left]);
                        txtRight.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Right]);
                        txtDown.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Down]);
                        // The "c" format shows hh:mm:ss, for example 00:01:00 for 60 seconds, with
                        // a day prefix once the span passes 24 hours.
                        txtRemain.Text = timeSpan.ToString("c");
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        txtSpeed.Text = "-MB/s";
                        txtTotal.Text = "-MB/s";
                        txtFront.Text = "-MB/s";
                        txtBack.Text = "-MB/s";
                        txtLeft.Text = "-MB/s";
                        txtRight.Text = "-MB/s";
                        txtDown.Text = "-MB/s";
                        txtRemain.Text = "--:--:--";
                    });
                }
                // Polls once a second, so the loop notices an abort or a final state within about
                // a second.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 显示每个摄像机的速度
        /// </summary>
        private void ShowEachCameraSpeed()
        {
            this.pnlSpeed.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 停止拷贝
        /// </summary>
        private void lblStop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show(this.FindResource("stopQuestion") as string, 
                this.FindResource("tip") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // Only flags are set here. The polling loop sees AbortFlag on its next pass, and
            // ProcessException reads IsManualAbort to show the stop text instead of an error box.
            CopyTask.IsManualAbort = true;
            CopyTask.AbortFlag = true;
            Log.Info("手动中断拷贝");
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // When the device has no flights left, flights are generated and the parent's flight
            // list is refreshed before navigating back.
            if (this.Device.Flights.Count == 0)
            {
                this.Device.FlightManager.GenerateFlight();
                ParentPage.RefreshFlight();
            }

            NavigationService.Navigate(ParentPage);
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        private void lblOpenDir_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The copy path is wrapped in quotes so that a path containing spaces reaches
            // explorer.exe as a single argument.
            Process process = new Process() { StartInfo = { FileName = "explorer.exe", Arguments = "\"" + CopyTask.CopyPath + "\"" } };
            process.Start();
        }
    }
}
