/*
 * Shows the progress of a CopyImageTask on a WPF page and ends it in a success or failure state.
 * StartProcess subscribes to the task's update, exception and finished events, starts the task,
 * and launches a background loop that updates the remaining-time text. The handlers run off the UI
 * thread, so they make every control change through Dispatcher.Invoke. Whichever of the exception
 * or finished handlers runs detaches all three handlers and clears Main.Instance.IsWorking. The
 * caller sets Device, CopyTask and ParentPage, and CopyTask must be assigned before StartProcess;
 * Reset puts the controls back in their in-progress look for the next run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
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
    /// DataCopyImageProcessPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataCopyImageProcessPage : BaseProcessPage
    {
        public IDevice Device { get; set; }        

        /// <summary>
        /// Task being watched; the event handlers, the remaining-time loop and the stop and
        /// open-folder buttons all read it, so it must be set before any of them run.
        /// </summary>
        public CopyImageTask CopyTask { get; set; }

        /// <summary>
        /// Page the Return button navigates back to.
        /// </summary>
        public LocalManagement.LocalManagementPage ParentPage { get; set; }

        /// <summary>
        /// Guards exceptionFlag so that only the first ProcessException call of a run handles the
        /// failure.
        /// </summary>
        private object exceptionLock = new object();

        /// <summary>
        /// True once a failure has been handled in this run; Reset clears it for the next one.
        /// </summary>
        private bool exceptionFlag = false;

        public DataCopyImageProcessPage(IDevice device)
        {
            InitializeComponent();

            Device = device;

            //拷贝的Image
            Image1 = image;
        }

        /// <summary>
        /// 重置控件
        /// </summary>
        public void Reset()
        {
            this.txtTitle.Text = "正在拷贝";           
            lock (exceptionLock)
            {
                exceptionFlag = false;
            }
            this.txtStatus.Text = "准备开始...";           

            // Gives the open-folder button its dimmer background; CopyFinished switches it to the
            // bright colour once the copy succeeds.
            btnOpenDir.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#384663"));
            this.btnStop.Visibility = System.Windows.Visibility.Visible;
            this.btnReturn.Visibility = System.Windows.Visibility.Hidden;
            this.imgDoing.Visibility = System.Windows.Visibility.Visible;
            this.imgDone.Visibility = System.Windows.Visibility.Hidden;
            this.imgFail.Visibility = System.Windows.Visibility.Hidden;

            // Maximum 1 and Value 0 show an empty bar until StartProcess sets the real file count;
            // the blue foreground replaces the red set by ProcessException after an earlier
            // failure.
            this.prgCopy.Maximum = 1;
            this.prgCopy.Value = 0;
            this.prgCopy.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));            
        }

        /// <summary>  
        /// 开始拷贝  
        /// </summary>  
        public void StartProcess()
        {
            // The bar counts files: Maximum is the task's TotalCount, and ProcessUpdate sets Value
            // to CopiedCount.
            this.prgCopy.Maximum = CopyTask.TotalCount;
            this.prgCopy.Value = 0;
            this.txtStatus.Text = "准备开始...";
                       
            // Handlers are attached before Start so that no event raised while the task begins is
            // missed; ProcessException or CopyFinished removes them again.
            CopyTask.UpdateEvent += ProcessUpdate;
            CopyTask.ExceptionEvent += ProcessException;
            CopyTask.FinishedEvent += CopyFinished;

            // IsWorking stays true until ProcessException or CopyFinished clears it.
            Main.Instance.IsWorking = true;
            CopyTask.Start();

            //剩余时间
            Task task = new Task(UpdateRemainTime);
            // The remaining-time loop runs on a thread-pool task and ends by itself when the copy
            // stops or finishes.
            task.Start();
        }

        /// <summary>
        /// 进度条更新-单文件拷贝
        /// </summary>
        private void ProcessUpdate()
        {
            // Invoke blocks the calling copy thread until the UI has applied the update. Example:
            // CopiedCount 30 of TotalCount 120 gives 30 / 120 * 100 = 25.00%.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.prgCopy.Value = CopyTask.CopiedCount;

                double num = ((double)CopyTask.CopiedCount / (double)CopyTask.TotalCount) * 100;
                this.txtStatus.Text = string.Format("正在拷贝 {0:0.00}%", num);
            }));
        }

        /// <summary>
        /// 拷贝中断或异常
        /// </summary>
        private void ProcessException(string msg)
        {
            lock (exceptionLock)
            {
                // Later failure reports in the same run return here, so the failed state and the
                // error box are applied only once.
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
                    this.txtTitle.Text = "拷贝中止";

                    // btnStop_Click sets IsManualAbort, so a user stop shows only a status text,
                    // while any other cause also shows a message box that includes msg.
                    if (CopyTask.IsManualAbort)     //手动停止
                    {

                        this.txtStatus.Text = "已停止拷贝";

                    }
                    else
                    {
                        this.txtStatus.Text = "拷贝意外中断";
                        MyMessageBox.Show($"拷贝意外中断！\r\n{msg}", "错误");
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
                btnOpenDir.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#01C8FF"));
                this.txtTitle.Text = "拷贝成功";
                this.txtStatus.Text = "拷贝成功！";
            }));
        }

        /// <summary>
        /// 计算剩余时间
        /// </summary>
        private void UpdateRemainTime()
        {
            // Polls once a second, sleeping before each check, until AbortFlag is set or State is
            // Finished, Abort or Abandoned; it then blanks the text and exits.
            while (true)
            {
                Thread.Sleep(1000);
                if (CopyTask.AbortFlag || CopyTask.State == CopyState.Finished || CopyTask.State == CopyState.Abort || CopyTask.State == CopyState.Abandoned)  //停止或拷贝完成
                {
                    //显示-
                    this.Dispatcher.Invoke(() =>
                    {
                        this.txtRemain.Text = "";                        
                    });
                    return;
                }

                // A placeholder is shown instead of an estimate until 20 files have been copied,
                // and for as long as TotalSize is not positive.
                if (CopyTask.CopiedCount < 20 || CopyTask.TotalSize <= 0)
                {
                    //显示-
                    this.Dispatcher.Invoke(() =>
                    {                        
                        this.txtRemain.Text = "剩余时间 --:--:--";                       
                    });
                    continue;
                }

                // Uses the average speed since StartTime. Example: 600 MB copied in 60 s gives 10
                // MB/s; with 1200 MB left, remain / speed is 120 s, which the "c" format shows as
                // 00:02:00.
                double speed = CopyTask.CopiedSize / (DateTime.Now - CopyTask.StartTime).TotalSeconds;
                long remain = CopyTask.TotalSize - CopyTask.CopiedSize;
                // The int cast drops fractional seconds before the TimeSpan is built.
                TimeSpan time = new TimeSpan(0, 0, (int)(remain / speed));
                //显示
                this.Dispatcher.Invoke(() =>
                {                    
                    this.txtRemain.Text = string.Format("剩余时间 {0:c}", time);                   
                });
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (!MyMessageBox.ShowYesNo("确定要中止拷贝吗？", "提示"))
            {
                return;
            }
            // IsManualAbort is set before AbortFlag; ProcessException reads it to show the
            // "stopped" status instead of the error message. If the user declines the prompt, the
            // copy keeps running.
            CopyTask.IsManualAbort = true;  //手动停止
            CopyTask.AbortFlag = true;

            Log.Info("手动中断拷贝");
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(ParentPage);
        }

        private void btnOpenDir_Click(object sender, RoutedEventArgs e)
        {

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            // The path is wrapped in quotes so that a folder path containing spaces reaches
            // explorer as one argument.
            p.StartInfo.FileName = "explorer.exe";  //explorer.exe特殊性,若直接打开某个文件，式location用具体文件
            p.StartInfo.Arguments = "\"" + CopyTask.CopyPath + "\"";

            p.Start();          
        }
    }
}
