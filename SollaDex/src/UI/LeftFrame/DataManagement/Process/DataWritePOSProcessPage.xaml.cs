/*
 * Shows the progress of a POS write task and lets the user stop it or return to the parent page.
 * StartProcess subscribes to the task's update, exception and finished events, then starts it. The
 * handlers move each UI change onto the dispatcher thread. When a run ends by exception or
 * completion, the handlers unsubscribe and clear Main.Instance.IsWorking. Reset restores the
 * controls to their starting look.
 */
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.DataManagement.LocalManagement;
using System.Windows;
using System.Windows.Controls;


namespace SollaDex.UI.LeftFrame.DataManagement.Process
{
    /// <summary>
    /// DataWritePOSProcessPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataWritePOSProcessPage : BaseProcessPage

    {
        public IDevice Device { get; set; }

        public DataWritePOSTask WriteTask { get; set; }

        public BaseCopyPage ParentPage { get; set; }

        /// <summary>
        /// Guarded by exceptionLock. It is set by the first exception of a run, so later exception
        /// events in that run are ignored.
        /// </summary>
        private bool exceptionFlag = false;

        private object exceptionLock = new object();

        public DataWritePOSProcessPage(IDevice device)
        {
            InitializeComponent();

            this.Device = device;
            Image1 = image;

            // For these four version lines the bdAd element is collapsed.
            if (Config.VersionLine == "TTA" || Config.VersionLine == "ATL" || Config.VersionLine == "BRIREREL" || Config.VersionLine == "Mivalia")
            {
                bdAd.Visibility = Visibility.Collapsed;
            }
        }

        public void Reset()
        {
            txtTitle.Text = (string)this.FindResource("writePOS");
            txtStatus.Text = (string)this.FindResource("prepareStart");
            btnStop.Visibility = Visibility.Visible;
            btnReturn.Visibility = Visibility.Collapsed;
            imgDoing.Visibility = Visibility.Visible;
            imgDone.Visibility = Visibility.Hidden;
            imgFail.Visibility = Visibility.Hidden;
            prg.Maximum = 1;
            prg.Value = 0;
            // The blue brush is restored here because ProcessException replaces it with a red one.
            prg.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 199, 254));
        }

        public void StartProcess()
        {
            // WriteTask must be assigned before this call. The bar's maximum is the task's total
            // count.
            prg.Maximum = WriteTask.TotalCount;
            prg.Value = 0;

            txtStatus.Text = (string)this.FindResource("prepareStart");

            // Clearing the flag lets a new run report its own first exception.
            lock (exceptionLock)
            {
                exceptionFlag = false;
            }

            // The handlers are added on every start and removed in both ProcessException and
            // CopyFinished, so they do not pile up when the page is reused.
            WriteTask.UpdateEvent += ProcessUpdate;
            WriteTask.ExceptionEvent += ProcessException;
            WriteTask.FinishedEvent += CopyFinished;

            //IsWorking要放在Start之前，因为是异步线程，IsWorking要及时变化
            Main.Instance.IsWorking = true;
            WriteTask.Start();
        }

        private void ProcessUpdate()
        {
            // The task events can arrive off the UI thread, so controls are only touched through
            // Dispatcher.Invoke.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                prg.Value = WriteTask.WritedCount;

                // The cast to double avoids integer division. For example, 3 written of 8 gives
                // 0.375, then 37.50%.
                double percent = (double)WriteTask.WritedCount / WriteTask.TotalCount;
                percent *= 100;

                txtStatus.Text = string.Format("{0} {1:0.00}%", (string)this.FindResource("writePOS"), percent);
            }));
        }

        private void ProcessException(string msg)
        {
            lock (exceptionLock)
            {
                // Only the first exception of a run updates the UI.
                if (exceptionFlag)
                {
                    return;
                }

                Main.Instance.IsWorking = false;
                exceptionFlag = true;

                WriteTask.UpdateEvent -= ProcessUpdate;
                WriteTask.ExceptionEvent -= ProcessException;
                WriteTask.FinishedEvent -= CopyFinished;

                Log.Info("写POS中断");

                // This runs inside the lock, so the lock is held until the UI thread has finished
                // this block, including any message box.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    imgDoing.Visibility = Visibility.Hidden;
                    imgFail.Visibility = Visibility.Visible;
                    prg.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 4, 33));
                    btnStop.Visibility = Visibility.Collapsed;
                    btnReturn.Visibility = Visibility.Visible;
                    txtTitle.Text = (string)this.FindResource("writePOSAbort");

                    // A user-requested stop shows only the abort text; any other cause also opens
                    // an error dialog with the message.
                    if (WriteTask.IsManualAbort)
                    {
                        txtStatus.Text = (string)this.FindResource("writePOSAbort2");
                        return;
                    }
                    else
                    {
                        txtStatus.Text = (string)this.FindResource("exceptionAbort");
                        MyMessageBox.Show(string.Format("{0}\r\n{1}", this.FindResource("exceptionAbort"), msg), (string)this.FindResource("error"));
                    }
                }));
            }
        }

        /// <summary>
        /// Unlike ProcessException, this handler takes no lock and does not check exceptionFlag.
        /// </summary>
        private void CopyFinished()
        {
            Main.Instance.IsWorking = false;

            WriteTask.UpdateEvent -= ProcessUpdate;
            WriteTask.ExceptionEvent -= ProcessException;
            WriteTask.FinishedEvent -= CopyFinished;

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                imgDoing.Visibility = Visibility.Hidden;
                imgDone.Visibility = Visibility.Visible;
                btnStop.Visibility = Visibility.Collapsed;
                btnReturn.Visibility = Visibility.Visible;
                txtTitle.Text = (string)this.FindResource("writePOSComplete");
                txtStatus.Text = (string)this.FindResource("writePOSComplete");
            }));
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // The stop happens only if the user confirms.
            if (!MyMessageBox.ShowYesNo((string)this.FindResource("sureToStop"), (string)this.FindResource("tip")))
            {
                return;
            }
            // ProcessException reads IsManualAbort to decide whether to show the error dialog.
            WriteTask.IsManualAbort = true;
            WriteTask.AbortFlag = true;
            Log.Info("手动中断写POS");
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // ParentPage must be set before this button is shown.
            NavigationService.Navigate(ParentPage);
        }
    }
}
