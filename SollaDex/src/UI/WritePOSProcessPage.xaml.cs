/*
 * Shows the progress of a write-POS task. Reset restores the initial view. StartProcess sizes the
 * progress bar from TotalCount, attaches handlers to the task's update, exception and finished
 * events, sets MainWindow.Instance.IsWorking and starts the task. The exception and finished
 * handlers clear IsWorking, detach all three handlers and switch the page to a failed or completed
 * view with the Return label shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.FlightTask;
using SollaDex.Device;

namespace SollaDex.UI
{
    /// <summary>
    /// 写POS进度界面
    /// </summary>
    public partial class WritePOSProcessPage : Page
    {
        #region 属性
        public IDevice Device { get; set; }             // 设备
        public WritePOSTask WriteTask { get; set; }     // 写POS任务
        #endregion

        #region 字段
        /// <summary>
        /// Set by the first exception event of a run so that later ones are ignored. It is cleared
        /// in StartProcess and guarded by exceptionLock.
        /// </summary>
        private bool exceptionFlag = false;
        private object exceptionLock = new object();
        public DeviceContentPage ParentPage { get; set; }   // 父页面   
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public WritePOSProcessPage(IDevice device)
        {
            InitializeComponent();
            this.Device = device;
        }
        #endregion

        #region 操作
        /// <summary>
        /// 重置界面
        /// </summary>
        public void Reset()
        {
            txtTitle.Text = FindResource("writePOS").ToString();
            txtStatus.Text = FindResource("prepareStart").ToString();
            lblStop.Visibility = Visibility.Visible;
            lblReturn.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            // Maximum 1 with Value 0 shows an empty bar until StartProcess sets the real total.
            prg.Maximum = 1;
            prg.Value = 0;
            prg.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 199, 254));
        }

        /// <summary>
        /// 开始写POS
        /// </summary>
        public void StartProcess()
        {
            //设置写POS任务参数
            prg.Maximum = WriteTask.TotalCount;
            lock (exceptionLock)
            {
                exceptionFlag = false;
            }
            prg.Value = 0;
            txtStatus.Text = FindResource("prepareStart").ToString();

            // Handlers are added on every start and removed by ProcessException or CopyFinished.
            // Without those removals, a later run would call each handler twice.
            WriteTask.UpdateEvent += ProcessUpdate;
            WriteTask.ExceptionEvent += ProcessException;
            WriteTask.FinishedEvent += CopyFinished;
            MainWindow.Instance.IsWorking = true;
            WriteTask.Start();
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 写POS进度更新事件
        /// </summary>
        private void ProcessUpdate()
        {
            // Dispatcher.Invoke runs the body on the page's thread and waits for it, so the
            // handler works whichever thread raises the event.
            this.Dispatcher.Invoke(() =>
            {
                prg.Value = WriteTask.WritedCount;
                // Example: WritedCount 25 of TotalCount 200 gives 12.5, shown as 12.50%. When
                // TotalCount is 0, the double division gives NaN rather than an exception.
                double p = ((double)WriteTask.WritedCount / (double)WriteTask.TotalCount) * 100;
                txtStatus.Text = string.Format("正在写入POS {0:0.00}%", p);
            });
        }

        /// <summary>
        /// 写POS异常事件
        /// </summary>
        private void ProcessException(string msg)
        {
            lock (exceptionLock)
            {
                if (exceptionFlag)
                {
                    return;
                }

                MainWindow.Instance.IsWorking = false;
                exceptionFlag = true;
                WriteTask.UpdateEvent -= ProcessUpdate;
                WriteTask.ExceptionEvent -= ProcessException;
                WriteTask.FinishedEvent -= CopyFinished;
                Log.Info("写POS中断");
                this.Dispatcher.Invoke(() =>
                {
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prg.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 4, 33));
                    lblStop.Visibility = Visibility.Hidden;
                    lblReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = FindResource("writePOSAbort").ToString();
                    // IsManualAbort is set by lblStop_MouseDown. A user stop shows only the abort
                    // text, while any other failure also shows msg in a message box.
                    if (WriteTask.IsManualAbort)
                    {
                        txtStatus.Text = FindResource("writePOSAbort2").ToString();
                    }
                    else
                    {
                        txtStatus.Text = FindResource("exceptionAbort").ToString();
                        MessageBox.Show(string.Format("{0}\r\n{1}", FindResource("exceptionAbort"), msg), FindResource("error").ToString());
                    }
                });
            }
        }

        /// <summary>
        /// 写POS完成事件
        /// </summary>
        private void CopyFinished()
        {
            // Unlike ProcessException, this neither takes exceptionLock nor checks exceptionFlag,
            // and it leaves the progress bar's colour unchanged.
            MainWindow.Instance.IsWorking = false;
            WriteTask.UpdateEvent -= ProcessUpdate;
            WriteTask.ExceptionEvent -= ProcessException;
            WriteTask.FinishedEvent -= CopyFinished;
            this.Dispatcher.Invoke(() =>
            {
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;

                lblStop.Visibility = Visibility.Hidden;
                lblReturn.Visibility = Visibility.Visible;
                txtTitle.Text = FindResource("writePOSComplete").ToString();
                txtStatus.Text = FindResource("writePOSComplete").ToString();

            });
        }
        #endregion

        #region 交互事件
        /// <summary>
        /// 中断按钮 鼠标按下事件
        /// </summary>
        private void lblStop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(MessageBox.Show(FindResource("sureToStop").ToString(), FindResource("tip").ToString(), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // Only flags are set here. The page stays in its running state until the task raises
            // ExceptionEvent or FinishedEvent.
            WriteTask.IsManualAbort = true;
            WriteTask.AbortFlag = true;
            Log.Info("手动中断写POS");
        }

        /// <summary>
        /// 返回按钮 鼠标按下事件
        /// </summary>
        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The page navigates to whatever ParentPage holds; the constructor does not set it.
            NavigationService.Navigate(ParentPage);
        }
        #endregion
    }
}
