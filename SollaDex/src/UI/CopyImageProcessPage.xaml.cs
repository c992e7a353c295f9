/*
 * Shows the progress of a CopyImageTask, with the same lifecycle as the cleaning page: set
 * CopyTask and ParentPage, call Reset and then StartProcess, and let the three task events drive
 * the view. A background task also estimates the remaining time once per second from the average
 * copy rate so far. The open-folder label gets the labelButton1 style only after a successful
 * copy; clicking it opens CopyPath in Explorer.
 */
using SollaDex.Device;
using SollaDex.FlightTask;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.UI
{
    /// <summary>
    /// CopyImageProcessPage.xaml 的交互逻辑
    /// </summary>
    public partial class CopyImageProcessPage : Page
    {
        public IDevice Device { get; set; }

        public CopyImageTask CopyTask { get; set; }

        public DeviceContentPage ParentPage { get; set; }

        private object exceptionLock = new object();
        private bool exceptionFlag = false;

        public CopyImageProcessPage(IDevice device)
        {
            InitializeComponent();
            Device = device;
        }

        public void Reset()
        {
            exceptionFlag = false;
            txtTitle.Text = "正在拷贝";
            txtStatus.Text = "准备开始...";
            // Reset puts the open-folder label back to labelButton2; only CopyFinished switches it
            // to labelButton1.
            lblOpenDir.Style = (Style)App.Current.Resources["labelButton2"];
            lblStop.Visibility = Visibility.Visible;
            lblReturn.Visibility = Visibility.Hidden;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            prgCopy.Maximum = 1;
            prgCopy.Value = 0;
            prgCopy.Foreground = new SolidColorBrush(Color.FromRgb(0, 199, 254));
        }

        public void StartProcess()
        {
            prgCopy.Maximum = CopyTask.TotalCount;
            prgCopy.Value = 0;
            txtStatus.Text = "准备开始...";
            CopyTask.UpdateEvent += ProcessUpdate;
            CopyTask.ExceptionEvent += ProcessException;
            CopyTask.FinishedEvent += CopyFinished;
            MainWindow.Instance.IsWorking = true;
            CopyTask.Start();
            // The remaining-time loop starts after the copy itself and stops on its own when the
            // task ends or is aborted.
            Task task = new Task(UpdateRemainTime);
            task.Start();
        }

        private void ProcessUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                // The bar is set from CopiedCount rather than incremented, so a missed or repeated
                // event cannot make it drift. The cast avoids integer division: 37 of 50 shows
                // 74.00%.
                prgCopy.Value = CopyTask.CopiedCount;
                double percent = (double)CopyTask.CopiedCount / CopyTask.TotalCount * 100;
                txtStatus.Text = string.Format("正在拷贝 {0:0.00}%", percent);
            });
        }

        private void ProcessException(string msg)
        {
            lock (exceptionLock)
            {
                // Only the first exception report is acted on, until Reset clears the flag.
                if (exceptionFlag)
                    return;
                MainWindow.Instance.IsWorking = false;
                exceptionFlag = true;
                CopyTask.UpdateEvent -= ProcessUpdate;
                CopyTask.ExceptionEvent -= ProcessException;
                CopyTask.FinishedEvent -= CopyFinished;
                Log.Info("拷贝中断");
                Dispatcher.Invoke(() =>
                {
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prgCopy.Foreground = new SolidColorBrush(Color.FromRgb(255, 4, 33));
                    lblStop.Visibility = Visibility.Hidden;
                    lblReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = "拷贝中止";
                    if (CopyTask.IsManualAbort)
                        txtStatus.Text = "已停止拷贝";
                    else
                    {
                        txtStatus.Text = "拷贝意外中断";
                        MessageBox.Show("拷贝意外中断！\r\n" + msg, "错误");
                    }
                });
            }
        }

        private void CopyFinished()
        {
            MainWindow.Instance.IsWorking = false;
            CopyTask.UpdateEvent -= ProcessUpdate;
            CopyTask.ExceptionEvent -= ProcessException;
            CopyTask.FinishedEvent -= CopyFinished;
            Dispatcher.Invoke(() =>
            {
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                lblStop.Visibility = Visibility.Hidden;
                lblReturn.Visibility = Visibility.Visible;
                lblOpenDir.Style = (Style)App.Current.Resources["labelButton1"];
                txtTitle.Text = "拷贝成功";
                txtStatus.Text = "拷贝成功！";
            });
        }

        private void UpdateRemainTime()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                // Each check happens after a one-second sleep, so the remaining-time text clears
                // up to a second after the task stops.
                if (CopyTask.AbortFlag || CopyTask.State == CopyState.Finished || CopyTask.State == CopyState.Abort || CopyTask.State == CopyState.Abandoned)
                {
                    Dispatcher.Invoke(() => txtRemain.Text = "");
                    break;
                }
                // No estimate is shown until 20 items are copied, or while TotalSize is not
                // positive, because early averages are unsteady.
                if (CopyTask.CopiedCount < 20 || CopyTask.TotalSize <= 0)
                    Dispatcher.Invoke(() => txtRemain.Text = "剩余时间 --:--:--");
                else
                {
                    // The rate is the average since StartTime. For example, 500 units copied in
                    // 100 s gives 5 per second; with TotalSize 2000, the remaining 1500 units take
                    // 300 s, shown as 00:05:00.
                    double rate = CopyTask.CopiedSize / (DateTime.Now - CopyTask.StartTime).TotalSeconds;
                    long remainSize = CopyTask.TotalSize - CopyTask.CopiedSize;
                    // The cast to int drops the fraction of a second before building the TimeSpan.
                    TimeSpan rt = new TimeSpan(0, 0, (int)(remainSize / rate));
                    Dispatcher.Invoke(() => txtRemain.Text = string.Format("剩余时间 {0:c}", rt));
                }
            }
        }

        private void lblStop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show("确定要中止拷贝吗？", "提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            // IsManualAbort tells ProcessException to show a plain stopped status instead of an
            // error box.
            CopyTask.IsManualAbort = true;
            CopyTask.AbortFlag = true;
            Log.Info("手动中断拷贝");
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(ParentPage);
        }

        private void lblOpenDir_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo()
            {
                FileName = "explorer.exe",
                Arguments = "\"" + CopyTask.CopyPath + "\""
            };
            process.Start();
        }
    }
}
