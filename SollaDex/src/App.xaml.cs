/*
 * Runs the whole application lifetime inside the WPF Startup handler. It sets the culture, hooks
 * assembly resolution, prepares a per-run log file, loads configuration, optionally connects to
 * the server, seeds a local database file and starts a separate registration process. It then
 * shows the UI with ShowDialog, so the handler blocks until the windows close, and only afterwards
 * writes configuration back. The finally block always logs exit, calls ShareClient.UpdateLog and
 * UpdatePOS, and shuts the application down, even when startup threw.
 */
using SollaDex.GIS.Source;
using SollaDex.UI;
using SollaDex.UI.Control;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;

namespace SollaDex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
        }

        /// <summary>
        /// Sets Config.NetworkAvailabled from one ping with a 500 ms timeout. Any exception is
        /// logged and treated as no network instead of propagating.
        /// </summary>
        private void PingBaidu()
        {
            using (Ping p = new Ping())
            {
                try
                {
                    // A timeout returns a reply with a non-success status rather than throwing, so
                    // a slow host also yields false.
                    Config.NetworkAvailabled = p.Send("www.baidu.com", 500).Status == IPStatus.Success;
                }
                catch (Exception ex)
                {
                    Log.Error("PingBaidu error, " + ex.Message + "\n" + ex.StackTrace);
                    Config.NetworkAvailabled = false;
                }
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Set first, so everything that runs afterwards formats with the zh-CN culture.
                System.Globalization.CultureInfo.CurrentCulture =
                    System.Globalization.CultureInfo.CreateSpecificCulture("zh-CN");
                // Registered before any window is built, so CefSharp assemblies can be located
                // when they are first requested.
                AppDomain.CurrentDomain.AssemblyResolve += Resolver;
                ServicePointManager.DefaultConnectionLimit = 1000;

                // Runs before the first Log call, so LogPath is already set when logging starts.
                SetLogPath();
                Config.ReadConfig();
                Log.Info("程序启动");
                Log.Info("程序版本：" + Assembly.GetExecutingAssembly().GetName().Version?.ToString());

                if (Config.ConnectServer)
                {
                    // Wait blocks startup until the connection attempt ends. A failure surfaces as
                    // an AggregateException and is caught below.
                    ShareClient.TryConnect().Wait();
                }

                InitProjectManageDb();
                Register();
                // Blocks until the dialogs close. If it throws, WriteConfig is skipped and the
                // changed configuration is not saved.
                RunAppNew(e);
                Config.WriteConfig();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            finally
            {
                Log.Info("程序退出");
                try
                {
                    ShareClient.UpdateLog();
                    ShareClient.UpdatePOS();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                // Guarded because Application.Current can be null, and Shutdown is only called
                // when an application object exists.
                if (Application.Current != null)
                {
                    Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Handles only names starting with CefSharp. It keeps the text before the first comma, so
        /// "CefSharp.Core, Version=…" becomes "CefSharp.Core.dll", and looks in the x64 or x86
        /// folder under the application base to match process bitness. Returning null lets the
        /// runtime fail as usual.
        /// </summary>
        private static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("CefSharp"))
            {
                string assemblyName = args.Name.Split(new[] { ',' }, 2)[0] + ".dll";
                string archSpecificPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    Environment.Is64BitProcess ? "x64" : "x86",
                    assemblyName);

                return File.Exists(archSpecificPath)
                    ? Assembly.LoadFile(archSpecificPath)
                    : null;
            }

            return null;
        }

        private void SetLogPath()
        {
            // A relative path, so it is resolved against the current working directory.
            var logFolder = "log";
            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            var now = DateTime.Now;
            // The stamp goes down to milliseconds, so two starts within the same second still get
            // separate files.
            Log.LogPath = Path.Combine(logFolder, $"log_{now:yyyyMMdd-HHmmss-fff}.txt");

            var logPaths = Directory.GetFiles(logFolder);
            foreach (var path in logPaths)
            {
                // Age is measured by last access time. Files not accessed for more than 7 days are
                // deleted. The new log has not been created yet, so it is never in this list.
                if ((now - File.GetLastAccessTime(path)).TotalDays > 7)
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Copies the template database only when no copy exists yet, so an existing user database
        /// is never overwritten. Errors are logged and startup continues.
        /// </summary>
        private void InitProjectManageDb()
        {
            try
            {
                var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "SDM");
                if (!Directory.Exists(appData))
                {
                    Directory.CreateDirectory(appData);
                }

                if (!Directory.Exists(ShareMapTaskManager.TaskPath))
                {
                    Directory.CreateDirectory(ShareMapTaskManager.TaskPath);
                }

                var dbPath = Path.Combine(appData, "ShareManage.db");
                if (!File.Exists(dbPath))
                {
                    File.Copy(Path.Combine(Environment.CurrentDirectory, "other", "ShareManage.db"), dbPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error("InitShareDb error, " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void Register()
        {
            try
            {
                Log.Info("注册信息");
                var pro = new Process();
                // VersionLine "ATL" or "TTA" selects one executable; every other value selects the
                // other.
                if (Config.VersionLine == "ATL" || Config.VersionLine == "TTA")
                {
                    pro.StartInfo.FileName = "Administrator.exe";
                }
                else
                {
                    pro.StartInfo.FileName = "Share.Administrator.exe";
                }

                pro.StartInfo.CreateNoWindow = false;
                // The process is started with shell execution from the current directory and is
                // not awaited, so it runs alongside the app.
                pro.StartInfo.UseShellExecute = true;
                pro.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                pro.Start();
            }
            catch (Exception ex)
            {
                Log.Error("Register error, " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows SettingWindow before MainWindow, and opens the main window only when the settings
        /// dialog returns true. A null result counts as false.
        /// </summary>
        private void RunApp(StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Length > 0)
            {
                foreach (var arg in e.Args)
                {
                    Log.Info("接收参数：" + arg);
                }
            }

            // When an update is found, the update window replaces the normal UI entirely and no
            // database is opened.
            if (Config.AutoUpdate && ShareClient.CheckUpdate(out var targetVersion))
            {
                var updateWindow = new UpdateWindow
                {
                    TargetVersion = targetVersion,
                    IsWinSix = true
                };
                updateWindow.StartUpdate();
                updateWindow.ShowDialog();
            }
            else
            {
                ShareDB.Init();
                var mainWindow = new MainWindow();
                var setWindow = new SettingWindow();
                if (setWindow.ShowDialog() ?? false)
                {
                    mainWindow.ShowDialog();
                    ShareDB.Disconnect();
                }
                else
                {
                    setWindow.Close();
                }
            }
        }
        
        /// <summary>
        /// Same update gate as RunApp, but it goes straight to the Main window with no settings
        /// dialog first.
        /// </summary>
        private void RunAppNew(StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Length > 0)
            {
                foreach (var arg in e.Args)
                {
                    Log.Info("接收参数：" + arg);
                }
            }

            if (Config.AutoUpdate && ShareClient.CheckUpdate(out var targetVersion))
            {
                var updateWindow = new UpdateWindow
                {
                    TargetVersion = targetVersion,
                    IsWinSix = true
                };
                updateWindow.StartUpdate();
                updateWindow.ShowDialog();
            }
            else
            {
                ShareDB.Init();

                var mainWindow = new Main();

                // This is a separate check from the auto-update above. Declining the prompt, or a
                // failure opening the browser, still opens the main window.
                if (ShareClient.CanUpdateSoftware())
                {
                    var message = "It is detected that there is a new version of Data Manager, whether to open the browser to download?";
                    if (Config.Language == Language.Chinese)
                    {
                        message = "检测到新版本航测管家，是否打开浏览器下载？";
                    }
                    if (MyMessageBox.ShowYesNo(message, "提示"))
                    {
                        try
                        {

                            // Opens the download page in the default browser, with the address
                            // chosen by the configured language.
                            if (Config.Language == Language.Chinese)
                            {
                                Process.Start("https://download.example/Content/1901561.html");
                            }
                            else
                            {
                                Process.Start("https://www.download.example/Content/1901561.html");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message + "\n" + ex.StackTrace);
                        }
                    }
                }

                mainWindow.ShowDialog();
                // Runs only after the main window has closed, so the database stays connected for
                // the whole session.
                ShareDB.Disconnect();
            }
        }
    }
}
