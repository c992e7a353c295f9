/*
 * Shows the progress of a ClearCameraTask. The caller sets ClearCameraTask and ParentPage, then
 * calls Reset and StartProcess, which subscribes to the task's update, exception and finished
 * events and starts the task. The handlers move their UI work onto the page's thread with
 * Dispatcher.Invoke. The exception and finished handlers unsubscribe, clear MainWindow.IsWorking,
 * refresh the disk state and swap the Stop button for Return. exceptionLock and exceptionFlag let
 * only the first exception report change the page, and Reset clears the flag so the page can be
 * reused.
 */
using SollaDex.Device;
using SollaDex.FlightTask;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.UI
{
    /// <summary>
    /// ClearCameraProcessPage.xaml 的交互逻辑
    /// </summary>
    public partial class ClearCameraProcessPage : Page
    {
        public ClearCameraProcessPage(IDevice device)
        {
            InitializeComponent();
            Device = device;
        }

        public DeviceContentPage ParentPage { get; set; }

        public IDevice Device { get; set; }

        public ClearCameraTask ClearCameraTask { get; set; }

        /// <summary>
        /// Guards exceptionFlag, because several exception events may arrive at once; only the
        /// first one to take the lock updates the page.
        /// </summary>
        private object exceptionLock = new object();
        private bool exceptionFlag = false;

        public void Reset()
        {
            exceptionFlag = false;
            txtTitle.Text = (string)FindResource("cleaning");
            txtStatus.Text = (string)FindResource("prepareStart");
            lblStop.Visibility = Visibility.Visible;
            lblReturn.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            // Maximum is a placeholder of 1 until StartProcess sets it to the task's TotalCount.
            prgClean.Maximum = 1;
            prgClean.Value = 0;
            prgClean.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));
        }

        public void StartProcess()
        {
            Log.Info("开始清理");
            MainWindow.Instance.IsWorking = true;
            prgClean.Maximum = ClearCameraTask.TotalCount;
            prgClean.Value = 0;
            txtStatus.Text = $"{FindResource("cleaning")} 0.00%";
            // The handlers are attached before Start, so events raised as soon as the task begins
            // are not missed.
            ClearCameraTask.UpdateEvent += ProcessUpdate;
            ClearCameraTask.ExceptionEvent += ProcessException;
            ClearCameraTask.FinishedEvent += ProcessFinished;
            ClearCameraTask.Start();
        }

        private void ProcessUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                // Progress counts update events rather than reading CleanedCount: each event adds
                // one, so the 50th update of 200 shows 25.00%.
                prgClean.Value += 1;
                double percent = prgClean.Value / prgClean.Maximum * 100;
                // The last five items get the repair text instead of the clean text: with
                // TotalCount 100, a CleanedCount of 94 still shows clean, while 95 and above show
                // repair.
                if (ClearCameraTask.CleanedCount < ClearCameraTask.TotalCount - 5)
                    txtStatus.Text = string.Format((string)FindResource("cleanPercent"), percent.ToString("F2"));
                else
                    txtStatus.Text = string.Format((string)FindResource("repairPercent"), percent.ToString("F2"));
            });
        }

        private void ProcessException(string msg)
        {
            lock (exceptionLock)
            {
                if (exceptionFlag)
                    return;
                MainWindow.Instance.IsWorking = false;
                exceptionFlag = true;
                Log.Warn("清理发生异常，" + msg);
                // Unsubscribing inside the lock keeps later events from this task off the page
                // once it shows the failure view.
                ClearCameraTask.UpdateEvent -= ProcessUpdate;
                ClearCameraTask.ExceptionEvent -= ProcessException;
                ClearCameraTask.FinishedEvent -= ProcessFinished;
                Dispatcher.Invoke(() =>
                {
                    MainWindow.Instance.RefreshDiskState();
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prgClean.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                    lblStop.Visibility = Visibility.Hidden;
                    lblReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = (string)FindResource("cleanStop");
                    // IsManualAbort is set by the Stop button; a user stop shows only a status
                    // line, while any other failure also pops up the message.
                    if (ClearCameraTask.IsManualAbort)
                        txtStatus.Text = (string)FindResource("cleanStop2");
                    else
                    {
                        txtStatus.Text = (string)FindResource("cleanException");
                        MessageBox.Show($"{FindResource("cleanException")}\r\n{msg}", (string)FindResource("error"));
                    }
                });
            }
        }

        private void ProcessFinished()
        {
            MainWindow.Instance.IsWorking = false;
            ClearCameraTask.UpdateEvent -= ProcessUpdate;
            ClearCameraTask.ExceptionEvent -= ProcessException;
            ClearCameraTask.FinishedEvent -= ProcessFinished;
            Dispatcher.Invoke(() =>
            {
                MainWindow.Instance.RefreshDiskState();
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                lblStop.Visibility = Visibility.Hidden;
                lblReturn.Visibility = Visibility.Visible;
                txtTitle.Text = (string)FindResource("cleanFinished");
                txtStatus.Text = (string)FindResource("cleanFinished");
            });
        }

        private void lblStop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show((string)FindResource("cleanAbortQuestion"), (string)FindResource("tip"), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            // This only sets flags on the task; the page's view changes later, through the task's
            // events.
            ClearCameraTask.IsManualAbort = true;
            ClearCameraTask.AbortFlag = true;
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The parent page is refreshed before navigating back so it shows the state after
            // cleaning.
            ParentPage.Refresh();
            NavigationService.Navigate(ParentPage);
        }
    }
}
