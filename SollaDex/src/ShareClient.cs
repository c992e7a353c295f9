/*
 * Keeps one process-wide connection to a remote service host in static state. TryConnect walks the
 * configured IP list in order and builds channel factories for three endpoints on each host. It
 * keeps the first host whose share and API services both answer Test, then reports this machine's
 * public IP and MAC. The New*Service methods create channels from those stored factories, so they
 * need a prior TryConnect. The update checks and the log and POS uploads return early when no host
 * is available, and the uploads also need a device from MainWindow or Main.
 */
using SollaDex.Common;
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace SollaDex
{
    public class ShareClient
    {
        // 检查可用
        static bool available = false;

        // 可用的端点ip
        static List<string> lstEndpointIP;
        /// <summary>
        /// Holds the host being tried or the one chosen. After a pass with no success it holds the
        /// last host in the list, so read it together with Available.
        /// </summary>
        static string endpointIP;
        public static string EndpointIP { get { return endpointIP; } }

        // 是否可用
        public static bool Available { get { return available; } }

        /// <summary>
        /// The factories are rebuilt for each candidate host and left pointing at the last one
        /// tried. They stay null until TryConnect's task runs its first iteration.
        /// </summary>
        static ChannelFactory<IShareService> factory;

        static ChannelFactory<IDownloadService> factory2;

        static ChannelFactory<IShareAPI> factory3;

        /// <summary>
        /// These are shared channel instances, and NewService and NewAPIService overwrite them on
        /// every call.
        /// </summary>
        static IShareService service;

        static IShareAPI service3;

        /// <summary>
        /// Set by GetPublicIP and GetMac, and sent both in the Report call and in every
        /// UploadParam.
        /// </summary>
        static string publicIP = "";

        static string mac = "";

        static string QXTestPort = "8880";

        /// <summary>
        /// This port is used for the ShareAPI2 endpoint on each candidate host.
        /// </summary>
        static string QXPort = "8882";

        public static Task TryConnect()
        {
            Log.Info("尝试连接到服务器");
            lstEndpointIP = Config.LstIP;
            // Cleared before the task starts, so callers see Available as false until a host
            // passes the test.
            available = false;

            return Task.Run(() =>
            {
                // With an empty list the loop does nothing and available stays false.
                for (int i = 0; i < lstEndpointIP.Count; i++)
                {
                    endpointIP = lstEndpointIP[i];
                    string endPointAddr = string.Format("http://{0}:{1}/ShareService", endpointIP, Config.portA);
                    string endPointAddr2 = string.Format("net.tcp://{0}:{1}/DownloadService", endpointIP, Config.portB);
                    string endPointAddr3 = "http://" + endpointIP + ":" + QXPort + "/ShareAPI2";
                    factory = new ChannelFactory<IShareService>(ServiceSetting.GetBinding(), new EndpointAddress(endPointAddr));
                    factory2 = new ChannelFactory<IDownloadService>(ServiceSetting.GetBinding2(), new EndpointAddress(endPointAddr2));
                    factory3 = new ChannelFactory<IShareAPI>(ServiceSetting.GetBinding(), new EndpointAddress(endPointAddr3));
                    service = factory.CreateChannel();
                    service3 = factory3.CreateChannel();
                    // Both services must answer. A failure in either one logs a warning and the
                    // loop moves on to the next host.
                    try
                    {
                        service.Test();
                        service3.Test();
                        available = true;
                    }
                    catch (Exception e)
                    {
                        Log.Warn(endpointIP + " connect fail");
                        Log.Warn("exception: " + e.Message);
                    }
                    if (available)
                    {
                        break;
                    }
                }
                // Report runs outside the try, so an exception there faults the returned Task
                // rather than being logged here.
                if (available)
                {
                    GetPublicIP();
                    GetMac();
                    // 向服务器报告本机的公网IP和Mac
                    service.Report(publicIP, mac);
                }
            });
        }

        public static IShareService NewService()
        {
            // Each call replaces the shared service field, and it needs factory to have been
            // created by TryConnect.
            service = factory.CreateChannel();
            return service;
        }

        public static IShareAPI NewAPIService()
        {
            service3 = factory3.CreateChannel();
            return service3;
        }

        public static IDownloadService NewDownloadService()
        {
            // Unlike the other two methods, the download channel is not stored in a field.
            return factory2.CreateChannel();
        }

        /// <summary>
        /// 查询是否有新的软件版本更新
        /// </summary>
        /// <returns></returns>
        public static bool CanUpdateSoftware()
        {
            try
            {
                if (!available)
                {
                    Log.Info("无法连接服务器");
                    return false;
                }
                var service = NewService();
                // 查询软件最新版本
                var serverVersion = service.GetLatestSoftwareVersion();
                var localVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return serverVersion > localVersion;
            }
            catch (Exception e)
            {
                Log.Error("CanUpdateSoftware error, " + e.Message + "\n" + e.StackTrace);
            }
            return false;
        }

        public static bool CheckUpdate(out Version version)
        {
            Log.Info("检查更新");
            version = new Version();
            // If the connection is not ready, the method waits one 2-second period and checks once
            // more. When it returns false, version stays at 0.0.
            if (!available)
            {
                // 等待连接服务器
                Thread.Sleep(2000);
                if (!available)
                {
                    Log.Info("无法连接服务器，更新服务不可用");
                    return false;
                }
            }

            // 查询最新版本
            var service = NewService();
            // Service errors here are not caught and reach the caller.
            version = service.GetLatestVersion();
            var localVersion = Assembly.GetExecutingAssembly().GetName().Version;

            return version > localVersion;
        }

        /// <summary>
        /// 上传日志
        /// </summary>
        public static void UpdateLog()
        {
            string path = "other\\error_log";
            // The folder is created on every call, before any of the early returns.
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            // An upload happens only when Log reports an error, a connection exists and a device
            // can be found.
            if (!Log.HasError)
            {
                return;
            }
            if (!available)
            {
                return;
            }
            var service = NewService();
            IDevice device;
            if (MainWindow.Device == null && Main.Instance == null)
            {
                return;
            }
            // MainWindow.Device takes priority, and Main.Instance.Device is used only when it is
            // null.
            device = MainWindow.Device == null? Main.Instance.Device : MainWindow.Device;
            if (device == null)
            {
                return;
            }
            UploadParam param = new UploadParam
            {
                IP = publicIP,
                MAC = mac,
                DeviceModel = device.BasicInfo.HasRead ? device.BasicInfo.Name : "",
                SerialNumber = device.BasicInfo.HasRead ? device.BasicInfo.SerialNumber : "",
                FileName = Path.GetFileName(Log.LogPath)
            };
            // The whole log is copied into memory and the file is closed. Position is reset to 0
            // so the upload reads from the start, and FileSize is the copied length.
            MemoryStream stream = new MemoryStream();
            FileStream fileStream = new FileStream(Log.LogPath, FileMode.Open, FileAccess.Read);
            fileStream.CopyTo(stream);
            fileStream.Close();
            stream.Position = 0;
            param.Stream = stream;
            param.FileSize = stream.Length;
            service.UploadLog(param);
        }

        /// <summary>
        /// 上传程序信息
        /// </summary>
        public static void UpdatePOS()
        {
            string path = "other\\copied_pos";
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            if (!available)
            {
                return;
            }

            Log.Info("上传程序信息");
            var service = NewService();
            DirectoryInfo root = new DirectoryInfo(path);
            // The files are listed before the device check, so with no device nothing is uploaded
            // or deleted.
            FileInfo[] files = root.GetFiles();
            IDevice device;
            if (MainWindow.Device == null && Main.Instance == null)
            {
                return;
            }
            device = MainWindow.Device == null ? Main.Instance.Device : MainWindow.Device;
            if (device == null)
            {
                return;
            }
            foreach (var file in files)
            {
                // Only names containing "pos" are sent, and all other files are left in place.
                if (file.Name.Contains("pos"))
                {
                    UploadParam param = new UploadParam
                    {
                        IP = publicIP,
                        MAC = mac,
                        DeviceModel = device.BasicInfo.HasRead ? device.BasicInfo.Name : "",
                        SerialNumber = device.BasicInfo.HasRead ? device.BasicInfo.SerialNumber : "",
                        FileName = file.Name
                    };

                    MemoryStream stream = new MemoryStream();
                    FileStream fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
                    fileStream.CopyTo(stream);
                    fileStream.Close();
                    stream.Position = 0;
                    param.Stream = stream;
                    param.FileSize = stream.Length;
                    service.UploadPOS(param);

                    // The local file is deleted only after UploadPOS returns. If the upload
                    // throws, this file and the remaining ones stay for the next call.
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// 获取公网IP
        /// </summary>
        private static void GetPublicIP()
        {
            publicIP = "";
            try
            {
                WebClient webClient = new WebClient();
                webClient.Credentials = CredentialCache.DefaultCredentials;//获取或设置用于向Internet资源的请求进行身份验证的网络凭据
                Byte[] pageData = webClient.DownloadData(Config.PublicIPUrl); //从指定网站下载数据  
                string pageHtml = System.Text.Encoding.Default.GetString(pageData);  //如果获取网站页面采用的是GB2312，则使用这句  
                // Takes the text between the first "<h2>" and the first "</h2>". For a page
                // "<h2>abc</h2>", start is 4 and end is 7, giving "abc". Any network or parse
                // failure is logged, and publicIP stays empty.
                int start = pageHtml.IndexOf("<h2>") + 4;
                int end = pageHtml.IndexOf("</h2>");
                publicIP = pageHtml.Substring(start, end - start);
                Log.Info("公网IP" + publicIP);
            }
            catch (Exception e)
            {
                Log.Warn("获取公网IP失败");
                Log.Warn(e.ToString());
            }
        }

        private static void GetMac()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Takes the MAC of the first adapter whose IPEnabled is true. If none matches,
                    // mac keeps its previous value.
                    if (Convert.ToBoolean(mo["IPEnabled"]))
                    {
                        mac = mo["MacAddress"].ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("获取MAC地址失败");
                Log.Exception(e);
            }
        }
       
    }
}
