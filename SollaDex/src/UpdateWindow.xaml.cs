/*
 * Downloads an update package on a background thread, checks its MD5 against the hash the server
 * reports, extracts it into other\d and starts a separate replacement program. StartUpdate runs
 * Update inside a thread whose finally block calls Exit. Update runs off the UI thread, so it
 * sends status and progress to the window through the Dispatcher. The close label sets IsAbort and
 * aborts the thread. Exit then hides this window, shows the main window between ShareDB.Init and
 * Disconnect, and closes this window afterwards.
 */
using Ionic.Zip;
using SollaDex.Common;
using SollaDex.Util;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace SollaDex
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigned by StartUpdate; lblClose_MouseDown aborts it, so StartUpdate must run before
        /// the close label can be used.
        /// </summary>
        Thread t;
        /// <summary>
        /// 目标版本
        /// </summary>
        public Version TargetVersion { get; set; }

        /// <summary>
        /// Win7及之前版本
        /// </summary>
        public bool IsWinSix { get; set; }

        /// <summary>
        /// 是否立即终止更新，终止更新后启动程序
        /// </summary>
        public bool IsAbort { get; set; }

        /// <summary>
        /// 开始更新
        /// </summary>
        public void StartUpdate()
        {
            // The runtime raises ThreadAbortException again at the end of its catch block, but the
            // finally block still runs Exit, so the window closes or hands over on every path.
            ThreadStart ts = delegate
            {
                try
                {
                    Update();
                }
                catch (ThreadAbortException)
                {
                    Log.Info("更新程序被中止");
                    return;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    MessageBox.Show(ex.Message, (string)this.FindResource("exception"));
                }
                finally
                {
                    Exit();
                }
            };
            t = new Thread(ts);
            // Reset before the thread starts, so that only a later click on the close label makes
            // Exit open the main window.
            IsAbort = false;
            t.Start();
        }

        private void Update()
        {
            Log.Info("下载更新");
            Log.Info("更新版本：" + TargetVersion.ToString());

            //创建文件夹
            string dir = Path.Combine(Directory.GetCurrentDirectory(), "other");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            Thread.Sleep(1000);

            ShowStatus((string)this.FindResource("downloadUpdateFile"));
            IDownloadService service = ShareClient.NewDownloadService();
            PrepareDownloadParam prp = new PrepareDownloadParam()
            {
                Type = DownloadType.Update,
                Version = TargetVersion,
                Bits = IsWinSix ? "" : "32",
            };
            PrepareDownloadResult pdresult = service.PrepareDownload(prp);
            if (pdresult.Result == false)
            {
                throw new Exception(pdresult.Message);
            }
            // The bar's maximum is the total length, and UpdateProgress adds each block's length,
            // so the bar is full once every byte has arrived.
            SetProgressMax(pdresult.Length);
            string filePath = Path.Combine(dir, "temp.zip");
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
            // Reads blocks until the service marks the end; the end block's content is not
            // written.
            while (true)
            {
                DownloadBlock block = service.Download();
                if (block.IsEnd)
                {
                    break;
                }
                fileStream.Write(block.Content, 0, block.Length);
                UpdateProgress(block.Length);
            }
            fileStream.Flush();
            // Rewinds so the MD5 covers the whole file. A mismatch throws, StartUpdate's handler
            // shows the message, and Exit follows.
            fileStream.Seek(0, SeekOrigin.Begin);
            byte[] hash = MD5.Create().ComputeHash(fileStream);
            fileStream.Close();
            if (!hash.SequenceEqual(pdresult.Hash))
            {
                throw new Exception((string)this.FindResource("fileHashError"));
            }

            //解压文件，删除file文件
            ShowStatus("解压更新文件...");
            string updateDir = Path.Combine(dir, "d");
            // Removes a previous extraction folder so that no leftover files mix with the new
            // package.
            if (Directory.Exists(updateDir))
            {
                new DirectoryInfo(updateDir).ForceDelete();
            }
            using (ZipFile z = ZipFile.Read(filePath))
            {
                // Reads entry names as UTF-8 so that non-ASCII file names extract correctly.
                z.AlternateEncoding = Encoding.UTF8;
                z.ExtractAll(updateDir, ExtractExistingFileAction.OverwriteSilently);
            }
            File.Delete(filePath);

            ShowStatus((string)this.FindResource("startUpdate"));
            Thread.Sleep(1000);

            // If the package contains a new replacement program, it overwrites the copy in the
            // working directory before launch; File.Move fails if the target exists, hence the
            // delete first.
            string replaceFilePath = Path.Combine(updateDir, "SollaDex.Replace.exe");
            if (File.Exists(replaceFilePath))
            {
                string from = Path.Combine(Directory.GetCurrentDirectory(), "SollaDex.Replace.exe");
                if (File.Exists(from))
                {
                    File.Delete(from);
                }
                File.Move(replaceFilePath, from);
            }
            // The process is started without waiting for it, so Update returns at once and the
            // finally block's Exit closes this window.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "SollaDex.Replace.exe";
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.Start();
        }

        /// <summary>
        /// 显示状态
        /// </summary>
        /// <param name="msg"></param>
        private void ShowStatus(string msg)
        {
            // Dispatcher.Invoke blocks the worker until the UI thread has applied the change.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.txtStatus.Text = msg;
            }));
        }

        private void SetProgressMax(long max)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.prgUpdate.Maximum = max;
            }));
        }

        private void UpdateProgress(long value)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Adds to the current value rather than setting it, accumulating each block's
                // length.
                this.prgUpdate.Value += value;
            }));
        }

        /// <summary>
        /// 退出更新，终止更新后启动程序
        /// </summary>
        private void Exit()
        {
            // Without an abort it only closes. After an abort it brackets the modal main window
            // with ShareDB.Init and Disconnect, so the database stays connected until that window
            // closes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (IsAbort)
                {
                    Hide();
                    ShareDB.Init();
                    Main m = new Main();
                    m.ShowDialog();
                    ShareDB.Disconnect();
                }
                Close();
            }));
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void lblClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsAbort = true;
            t.Abort();
        }
    }
}
