/*
 * Tracks a CopyTask on a WPF page, with an optional resume of an earlier copy, per-camera speed
 * readouts and a remaining-time estimate. StartProcess passes ContinueCopy to the task, subscribes
 * to its update, exception and finished events, and starts it. It then runs UpdateRemainTime on a
 * background task that polls GetCopySpeed each second. The event handlers are called off the UI
 * thread and change controls through Dispatcher.Invoke; the exception and finished handlers each
 * detach all three handlers and clear Main.Instance.IsWorking. Stop, return and open-folder each
 * exist as both a label mouse handler and a button click handler with the same body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using SollaDex.UI.Control;
using SollaDex.Device;
using System.Security.Permissions;
using System.Windows.Threading;
using SollaDex.FlightTask;

namespace SollaDex.UI.LeftFrame.DataManagement.Process
{
    /// <summary>
    /// DataCopyProcessPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataCopyProcessPage : BaseProcessPage
    {
        public IDevice Device { get; set; }        

        /// <summary>
        /// Must be set before StartProcess; the handlers, the speed loop and every stop, return and
        /// open-folder handler read it.
        /// </summary>
        public CopyTask CopyTask { get; set; }

        /// <summary>
        /// Page the return handlers navigate back to; before navigating, they may generate a flight
        /// and call RefreshFlight on it.
        /// </summary>
        public BaseCopyPage ParentPage { get; set; }

        /// <summary>
        /// StartProcess copies this value into CopyTask.ContinueCopy.
        /// </summary>
        public bool ContinueCopy { get; set; }

        private object exceptionLock = new object();

        /// <summary>
        /// Set by the first failure that is handled; Reset clears it, and here it does so without
        /// taking exceptionLock.
        /// </summary>
        private bool exceptionFlag = false;

        public DataCopyProcessPage(IDevice device, bool continueCopy = false)
        {
            InitializeComponent();

            ContinueCopy = continueCopy;  //续拷

            Device = device;

            //拷贝的Image
            Image1 = image;

            // For the four VersionLine values listed, the bdAd element is hidden; any other value
            // leaves it as the XAML defines it.
            if (Config.VersionLine == "TTA" || Config.VersionLine == "ATL" || Config.VersionLine == "BRIREREL" || Config.VersionLine == "Mivalia")
            {
                bdAd.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 重置控件
        /// </summary>
        public void Reset()
        {
            exceptionFlag = false;
            this.txtTitle.Text = (string)this.FindResource("copying");
            this.txtStatus.Text = (string)this.FindResource("prepareStart");
            
            this.btnStop.Visibility = System.Windows.Visibility.Visible;
            this.btnReturn.Visibility = System.Windows.Visibility.Hidden;
            this.imgDoing.Visibility = System.Windows.Visibility.Visible;
            this.imgDone.Visibility = System.Windows.Visibility.Hidden;
            this.imgFail.Visibility = System.Windows.Visibility.Hidden;

            // Shows an empty bar until StartProcess sets the real Maximum; the blue foreground
            // replaces the red left by an earlier failure.
            this.prgCopy.Maximum = 1;
            this.prgCopy.Value = 0;
            this.prgCopy.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));

            // Subscribes ShowEachCameraSpeed, so the per-camera speed panel appears when Main
            // raises CopyDataSpeed_S.
            Main.Instance.CopyDataSpeed_S += ShowEachCameraSpeed;
        }

        /// <summary>  
        /// 开始拷贝  
        /// </summary>  
        public void StartProcess()
        {
            // Maximum is the file count; ProcessUpdate adds 1 to Value per event rather than
            // reading CopiedCount.
            this.prgCopy.Maximum = CopyTask.TotalCount;
            this.prgCopy.Value = 0;
            this.txtStatus.Text = (string)this.FindResource("prepareStart");

            Main.Instance.IsWorking = true;
            // Set before Start so the task already has the resume setting when it begins.
            CopyTask.ContinueCopy = this.ContinueCopy;  //设置是否续拷过 一个拷贝任务只能设定一次

            // Handlers are attached before Start so that events raised as the task begins are not
            // lost.
            CopyTask.UpdateEvent += ProcessUpdate;
            CopyTask.ExceptionEvent += ProcessException;
            CopyTask.FinishedEvent += CopyFinished;            

            CopyTask.Start();

            //剩余时间
            Task task = new Task(UpdateRemainTime);
            // Runs the speed and remaining-time loop off the UI thread.
            task.Start();
        }

        /// <summary>
        /// 进度条更新-单文件拷贝
        /// </summary>
        private void ProcessUpdate()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The percentage comes from the bar itself. Example: Maximum 200 after 50 updates
                // gives 50 / 200 * 100 = 25.00, formatted with F2 into the copyPercent resource
                // string.
                this.prgCopy.Value += 1;

                double num = this.prgCopy.Value / this.prgCopy.Maximum * 100;
                this.txtStatus.Text = string.Format((string)this.FindResource("copyPercent"), num.ToString("F2"));
            }));
        }

        /// <summary>
        /// 拷贝中断或异常
        /// </summary>
        private void ProcessException(string msg)
        {
            lock (exceptionLock)
            {
                // Only the first failure report of a run is handled; later calls return here, so
                // the error box appears once.
                if (exceptionFlag)  //第一次才处理
                {
                    return;
                }

                Main.Instance.IsWorking = false;

                exceptionFlag = true;

                // Detaching the handlers keeps later progress or finish events from overwriting
                // the failed state.
                CopyTask.UpdateEvent -= ProcessUpdate;
                CopyTask.ExceptionEvent -= ProcessException;
                CopyTask.FinishedEvent -= CopyFinished;

                Log.Info("拷贝中断");
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.imgDoing.Visibility = System.Windows.Visibility.Hidden;
                    this.imgFail.Visibility = System.Windows.Visibility.Visible;

                    this.prgCopy.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                    this.btnStop.Visibility = System.Windows.Visibility.Hidden;
                    this.btnReturn.Visibility = System.Windows.Visibility.Visible;
                    this.txtTitle.Text = (string)this.FindResource("copyStopped");

                    if (CopyTask.IsManualAbort)     //手动停止
                    {

                        this.txtStatus.Text = (string)this.FindResource("copyStopped2");

                    }
                    else
                    {
                        // When the stop was not manual, the status text depends on the device
                        // type: copyException2 for a NormalDevice and copyException3 for any other
                        // device. The message box then joins the copyException text with msg.
                        if (this.Device is NormalDevice)
                        {
                            this.txtStatus.Text = (string)this.FindResource("copyException2");
                        }
                        else
                        {
                            this.txtStatus.Text = (string)this.FindResource("copyException3");
                        }
                        MyMessageBox.Show(string.Format("{0}\r\n{1}", this.FindResource("copyException"), msg), (string)this.FindResource("error"));
                    }
                }));
            }
        }

        /// <summary>
        /// 拷贝完成的回调
        /// </summary>
        private void CopyFinished()
        {
            // Same teardown as in ProcessException, but without the lock and without touching
            // exceptionFlag.
            Main.Instance.IsWorking = false;
            CopyTask.UpdateEvent -= ProcessUpdate;
            CopyTask.ExceptionEvent -= ProcessException;
            CopyTask.FinishedEvent -= CopyFinished;

            this.Dispatcher.Invoke(new Action(() =>
            {
                this.imgDoing.Visibility = System.Windows.Visibility.Hidden;
                this.imgDone.Visibility = System.Windows.Visibility.Visible;
                this.btnStop.Visibility = System.Windows.Visibility.Hidden;
                this.btnReturn.Visibility = System.Windows.Visibility.Visible;
                this.txtTitle.Text = (string)this.FindResource("copyFinished");
                this.txtStatus.Text = (string)this.FindResource("copyFinished");
            }));
        }

        /// <summary>
        /// 计算剩余时间
        /// </summary>
        private void UpdateRemainTime()
        {
            // Before polling starts, the remaining-time fields are made visible, and the speed
            // fields only when CopyConfig.ShowCopySpeed is true.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (CopyTask.CopyConfig.ShowCopySpeed)
                {
                    this.txtSpeedTitle.Visibility = Visibility.Visible;
                    this.txtSpeed.Visibility = Visibility.Visible;
                }
                this.txtRemainTitle.Visibility = Visibility.Visible;
                this.txtRemain.Visibility = Visibility.Visible;
            }));

            while (true)
            {                                
                // The check comes at the top of each pass, so once the task has aborted or ended,
                // all speed and remaining-time fields are hidden and reset to "-" and the loop
                // exits without a further wait.
                if (CopyTask.AbortFlag || CopyTask.State == CopyState.Finished || CopyTask.State == CopyState.Abort || CopyTask.State == CopyState.Abandoned)  //停止或拷贝完成
                {
                    //显示-
                    this.Dispatcher.Invoke(() =>
                    {
                        this.txtSpeedTitle.Visibility = Visibility.Hidden;
                        this.txtSpeed.Visibility = Visibility.Hidden;
                        this.txtSpeed.Text = "-";
                        this.txtRemainTitle.Visibility = Visibility.Hidden;
                        this.txtRemain.Visibility = Visibility.Hidden;
                        this.txtRemain.Text = "-";
                    });
                    break;
                }

                Dictionary<CameraDirection, double> dicSpeed;
                double total;
                // When GetCopySpeed returns false, the else branch shows dashes in every speed
                // field and in the remaining time.
                if (CopyTask.GetCopySpeed(out total, out dicSpeed))
                {
                    long remain = CopyTask.TotalSize - CopyTask.CopiedSize;
                    // Uses total as GetCopySpeed returned it, before total is overwritten below.
                    // Example: remain 1,200,000,000 with total 10,000,000 gives 120 s, which the
                    // "c" format shows as 00:02:00.
                    TimeSpan time = new TimeSpan(0, 0, (int)(remain / total));

                    // Each direction's speed is divided by 1024 twice; for example, 2,097,152
                    // becomes 2.0 and is shown as "2.0MB/s".
                    Camera.Directions.ForEach(x =>
                    {
                        dicSpeed[x] = dicSpeed[x] / 1024 / 1024;
                    });

                    // total is rebuilt as the sum of the converted values, so txtSpeed and
                    // txtTotal always show the same number.
                    total = dicSpeed.Values.Sum();


                    //显示
                    this.Dispatcher.Invoke(() =>
                    {
                        this.txtSpeed.Text = string.Format("{0:F1}MB/s", total);
                        this.txtTotal.Text = string.Format("{0:F1}MB/s", total);
                        // Reads the Front, Back, Left, Right and Down entries by key, so
                        // GetCopySpeed must fill all five of them.
                        this.txtFront.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Front]);
                        this.txtBack.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Back]);
                        this.txtLeft.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Left]);
                        this.txtRight.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Right]);
                        this.txtDown.Text = string.Format("{0:F1}MB/s", dicSpeed[CameraDirection.Down]);

                        this.txtRemain.Text = time.ToString("c");
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.txtSpeed.Text = "-MB/s";
                        this.txtTotal.Text = "-MB/s";
                        this.txtFront.Text = "-MB/s";
                        this.txtBack.Text = "-MB/s";
                        this.txtLeft.Text = "-MB/s";
                        this.txtRight.Text = "-MB/s";
                        this.txtDown.Text = "-MB/s";
                        this.txtRemain.Text = "--:--:--";
                    });
                }

                // The sleep comes at the end of the loop, so the first readout appears as soon as
                // the loop starts.
                Thread.Sleep(1000);
            }
        }

        private void ShowEachCameraSpeed()
        {
            // Changes the panel without Dispatcher.Invoke, so it works only when CopyDataSpeed_S
            // is raised on the UI thread.
            this.pnlSpeed.Visibility = System.Windows.Visibility.Visible;
        }

        private void lblStop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!MyMessageBox.ShowYesNo((string)this.FindResource("stopQuestion"), (string)this.FindResource("tip")))
            {
                return;
            }

            // IsManualAbort is set before AbortFlag; ProcessException reads it to show the
            // "stopped" status instead of an error. If the user declines the prompt, the copy
            // keeps running.
            CopyTask.IsManualAbort = true;  //手动停止
            CopyTask.AbortFlag = true;

            Log.Info("手动中断拷贝");
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (ParentPage is CameraManagement.FlightManagementPage)
            {
                ParentPage = ParentPage as CameraManagement.FlightManagementPage;
            }
            else
            {
                ParentPage = ParentPage as LocalManagement.LocalManagementPage;
            }

            // If the device has no flights after the copy, one is generated and the parent page is
            // refreshed before navigating back.
            if (Device.Flights.Count == 0)
            {
                Device.FlightManager.GenerateFlight();
                ParentPage.RefreshFlight();
            }
            
            NavigationService.Navigate(ParentPage);
        }

        private void lblOpenDir_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "explorer.exe";  //explorer.exe特殊性,若直接打开某个文件，式location用具体文件
            // The quotes keep a path that contains spaces as a single explorer argument.
            p.StartInfo.Arguments = "\"" + CopyTask.CopyPath + "\"";

            p.Start();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (!MyMessageBox.ShowYesNo((string)this.FindResource("stopQuestion"), (string)this.FindResource("tip")))
            {
                return;
            }
            // Same effect as lblStop_MouseDown: a confirmed prompt marks the stop as manual before
            // setting AbortFlag.
            CopyTask.IsManualAbort = true;  //手动停止
            CopyTask.AbortFlag = true;

            Log.Info("手动中断拷贝");
        }

        private void btnOpenDir_Click(object sender, RoutedEventArgs e)
        {

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "explorer.exe";  //explorer.exe特殊性,若直接打开某个文件，式location用具体文件
            // The quotes keep a path that contains spaces as a single explorer argument.
            p.StartInfo.Arguments = "\"" + CopyTask.CopyPath + "\"";

            p.Start();
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {

            if (ParentPage is CameraManagement.FlightManagementPage)
            {
                ParentPage = ParentPage as CameraManagement.FlightManagementPage;
            }
            else
            {
                ParentPage = ParentPage as LocalManagement.LocalManagementPage;
            }

            // Same as lblReturn_MouseDown: a device with no flights gets one generated and the
            // parent refreshed before navigating back.
            if (Device.Flights.Count == 0)
            {
                Device.FlightManager.GenerateFlight();
                ParentPage.RefreshFlight();
            }

            NavigationService.Navigate(ParentPage);
        }
    }
}
