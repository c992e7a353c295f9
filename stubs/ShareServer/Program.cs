// Stands for the maker's SollaDex server, which can't be had: a console WCF host that answers ShareClient's calls
// from a data folder and stores what is uploaded there.
//   http://<ip>:<portA>/ShareService     IShareService (BasicHttp)
//   net.tcp://<ip>:<portB>/DownloadService IDownloadService (NetTcp, one download per session)
//   http://<ip>:<qxPort>/ShareAPI2       IShareAPI (BasicHttp)
//   http://<ip>:<portA>/yourip/          the public-IP page ShareClient.GetPublicIP reads (Config.xml Server/PublicIP)
// Data folder: a served file lies alone in its folder <DownloadType>/<model or Bits>/<version or SN>/
//   Update/<v>/, Update/32/<v>/   GetLatestVersion; PrepareDownload (Bits "" or "32"): the update zip
//   Software/<v>/                 GetLatestSoftwareVersion (new-version prompt)
//   Software/<model>/<v>/         GetLatestFirmwareByModel; PrepareDownload3: centre board / -PITCH / -YAW firmware
//   Firmware/<model>/<v>/         GetLatestVersionByModel; PrepareDownload3: camera firmware zip (model-<type>)
//   Lense/<model>/<sn>/, 控制箱AD校准参数/<model>/<sn>/   PrepareDownload2: lens / camera info zip
//   Uploads: Log/<sn>/, POS/<sn>/, Feedback/, CameraStatus/<sn>.csv, report.txt
//   devices.xml (DeviceEntity list), users.xml (UserEntity list); CheckBackupDevice refuses every camera
// Usage: mono SollaDex.ShareServer.exe [data=data] [portA=8881] [portB=8883] [qxPort=8882] [ip=127.0.0.1]
using SollaDex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Xml.Serialization;

namespace SollaDex.ShareServer
{
    public static class Program
    {
        public static string Data;

        // Taken around every read-modify-write of users.xml and devices.xml, and every append.
        public static readonly object FileLock = new object();

        public static void Main(string[] args)
        {
            Data = Path.GetFullPath(Arg(args, 0, "data"));
            string ip = Arg(args, 4, "127.0.0.1");
            string portA = Arg(args, 1, "8881");
            Directory.CreateDirectory(Data);
            BasicHttpBinding http = (BasicHttpBinding)ServiceSetting.GetBinding();
            // Only the given address: else Mono listens on every address
            http.HostNameComparisonMode = HostNameComparisonMode.Exact;
            ServiceHost share = new ServiceHost(typeof(ShareService));
            share.AddServiceEndpoint(typeof(IShareService), http, $"http://{ip}:{portA}/ShareService");
            ServiceHost api = new ServiceHost(typeof(ShareService));
            api.AddServiceEndpoint(typeof(IShareAPI), http, $"http://{ip}:{Arg(args, 3, "8882")}/ShareAPI2");
            ServiceHost download = new ServiceHost(typeof(DownloadService));
            download.AddServiceEndpoint(typeof(IDownloadService), ServiceSetting.GetBinding2(), $"net.tcp://{ip}:{Arg(args, 2, "8883")}/DownloadService");
            // The program opens a download channel for each download and never closes it
            download.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = int.MaxValue });
            HttpListener ipPage = new HttpListener();
            ipPage.Prefixes.Add($"http://{ip}:{portA}/yourip/");
            ipPage.Start();
            share.Open();
            api.Open();
            download.Open();
            Console.WriteLine("ready " + Data);
            while (true)
            {
                HttpListenerContext context = ipPage.GetContext();
                byte[] page = Encoding.Default.GetBytes($"<h2>{context.Request.RemoteEndPoint.Address}</h2>");
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }
        }

        private static string Arg(string[] args, int i, string defaultValue)
        {
            if (args.Length > i)
            {
                return args[i];
            }
            return defaultValue;
        }

        public static string PathOf(params string[] parts)
        {
            string path = Data;
            foreach (string part in parts)
            {
                path = Path.Combine(path, part ?? "");
            }
            return path;
        }

        /// <summary>Highest version named by a subfolder of the folder, 0.0 when there is none.</summary>
        public static Version Latest(params string[] parts)
        {
            Version latest = new Version(0, 0);
            string dir = PathOf(parts);
            if (!Directory.Exists(dir))
            {
                return latest;
            }
            foreach (string sub in Directory.GetDirectories(dir))
            {
                Version version;
                if (Version.TryParse(Path.GetFileName(sub), out version) && version > latest)
                {
                    latest = version;
                }
            }
            return latest;
        }

        public static T Load<T>(string name) where T : new()
        {
            string path = PathOf(name);
            if (!File.Exists(path))
            {
                return new T();
            }
            using (FileStream fs = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public static void Save<T>(string name, T value)
        {
            using (FileStream fs = File.Create(PathOf(name)))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, value);
            }
        }

        public static void Append(string file, string line, params string[] folder)
        {
            string dir = PathOf(folder);
            Directory.CreateDirectory(dir);
            lock (FileLock)
            {
                File.AppendAllText(Path.Combine(dir, file), line + Environment.NewLine);
            }
        }
    }

    public class ShareService : IShareService, IShareAPI
    {
        public void Test()
        {
        }

        public Version GetLatestSoftwareVersion()
        {
            return Program.Latest(nameof(DownloadType.Software));
        }

        public Version GetLatestVersion()
        {
            return Program.Latest(nameof(DownloadType.Update));
        }

        public Version GetLatestVersionByModel(string model)
        {
            return Program.Latest(nameof(DownloadType.Firmware), model);
        }

        public Version GetLatestFirmwareByModel(string model)
        {
            return Program.Latest(nameof(DownloadType.Software), model);
        }

        public void Report(string ip, string mac)
        {
            Program.Append("report.txt", $"{DateTime.Now:s}\t{ip}\t{mac}");
        }

        public void UploadLog(UploadParam param)
        {
            Store("Log", param);
        }

        public void UploadPOS(UploadParam param)
        {
            Store("POS", param);
        }

        private static void Store(string kind, UploadParam param)
        {
            string dir = Program.PathOf(kind, param.SerialNumber);
            Directory.CreateDirectory(dir);
            using (FileStream fs = File.Create(Path.Combine(dir, $"{DateTime.Now:yyyyMMddHHmmssfff}_{Path.GetFileName(param.FileName)}")))
            {
                param.Stream.CopyTo(fs);
            }
        }

        public void Feedback(string contact, string msg)
        {
            Directory.CreateDirectory(Program.PathOf("Feedback"));
            File.WriteAllText(Program.PathOf("Feedback", $"{DateTime.Now:yyyyMMddHHmmssfff}.txt"), contact + Environment.NewLine + msg);
        }

        public void UploadCameraStatus(string guid, string sn, string model, int direction, string exposureTime, string ISOSpeedRatings, string contrast,
            string saturation, string sharpness, string whiteBalanceMode, int? shutterCount)
        {
            string file = (string.IsNullOrEmpty(sn) ? "_" : sn) + ".csv";
            string line = string.Join(",", DateTime.Now.ToString("s"), guid, model, direction, exposureTime, ISOSpeedRatings, contrast,
                saturation, sharpness, whiteBalanceMode, shutterCount);
            Program.Append(file, line, "CameraStatus");
        }

        // The maker's register of backup cameras can't be had: every camera is refused.
        public bool CheckBackupDevice(string sn)
        {
            return false;
        }

        public bool InsertUser(UserEntity entity)
        {
            lock (Program.FileLock)
            {
                List<UserEntity> users = Program.Load<List<UserEntity>>("users.xml");
                if (users.Any(u => u.UserName == entity.UserName))
                {
                    return false;
                }
                users.Add(entity);
                Program.Save("users.xml", users);
                return true;
            }
        }

        public UserEntity SelectUser(string username)
        {
            lock (Program.FileLock)
            {
                return Program.Load<List<UserEntity>>("users.xml").FirstOrDefault(u => u.UserName == username);
            }
        }

        public bool UpdateUser(UserEntity entity)
        {
            return Replace("users.xml", u => u.UserName == entity.UserName, entity);
        }

        public DeviceEntity SelectDevice(string sn)
        {
            lock (Program.FileLock)
            {
                return Program.Load<List<DeviceEntity>>("devices.xml").FirstOrDefault(d => d.SN == sn);
            }
        }

        public bool UpdateDevice(DeviceEntity entity)
        {
            return Replace("devices.xml", d => d.SN == entity.SN, entity);
        }

        /// <summary>Puts the entity in place of the first one that matches in the list file; false when none does.</summary>
        private static bool Replace<T>(string name, Predicate<T> match, T entity)
        {
            lock (Program.FileLock)
            {
                List<T> list = Program.Load<List<T>>(name);
                int i = list.FindIndex(match);
                if (i < 0)
                {
                    return false;
                }
                list[i] = entity;
                Program.Save(name, list);
                return true;
            }
        }

        public bool IsSNExist(string sn)
        {
            return SelectDevice(sn) != null;
        }

        // Not called by SollaDex.
        public Version GetLatestFirmware()
        {
            throw new NotSupportedException();
        }

        public DownloadResult DownloadLatestVersion(DownloadParam param)
        {
            throw new NotSupportedException();
        }

        public DownloadResult DownloadLatestFirmware(DownloadParam param)
        {
            throw new NotSupportedException();
        }

        public bool GetTable(ref DataTable dataTable)
        {
            throw new NotSupportedException();
        }

        public bool GetDateTime(string sn, ref DateTime dateTime)
        {
            throw new NotSupportedException();
        }

        public bool InsertDateTime(string sn, DateTime dateTime)
        {
            throw new NotSupportedException();
        }

        public bool UpdateDateTime(string sn, DateTime dateTime)
        {
            throw new NotSupportedException();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class DownloadService : IDownloadService, IDisposable
    {
        private FileStream stream;

        // the callers' NetTcp binding keeps the default MaxArrayLength quota
        private readonly byte[] buffer = new byte[16384];

        private PrepareDownloadResult Prepare(DownloadType type, string folder, string leaf)
        {
            FinishDownload();
            string dir = Program.PathOf(type.ToString(), folder, leaf);
            string file = null;
            if (Directory.Exists(dir))
            {
                file = Directory.GetFiles(dir).OrderBy(f => f).FirstOrDefault();
            }
            if (file == null)
            {
                return new PrepareDownloadResult { Result = false, Message = "no file in " + dir.Substring(Program.Data.Length) };
            }
            stream = File.OpenRead(file);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(stream);
                stream.Position = 0;
                return new PrepareDownloadResult { Result = true, Message = Path.GetFileName(file), Length = stream.Length, Hash = hash };
            }
        }

        public PrepareDownloadResult PrepareDownload(PrepareDownloadParam param)
        {
            return Prepare(param.Type, param.Bits, param.Version?.ToString());
        }

        public PrepareDownloadResult PrepareDownload2(PrepareDownloadParam2 param)
        {
            return Prepare(param.Type, param.Model, param.SN);
        }

        public PrepareDownloadResult PrepareDownload3(PrepareDownloadParam3 param)
        {
            return Prepare(param.Type, param.Model, param.Version?.ToString());
        }

        public DownloadBlock Download()
        {
            int n = 0;
            if (stream != null)
            {
                n = stream.Read(buffer, 0, buffer.Length);
            }
            if (n == 0)
            {
                FinishDownload();
                return new DownloadBlock { IsEnd = true, Content = new byte[0] };
            }
            byte[] content = new byte[n];
            Array.Copy(buffer, content, n);
            return new DownloadBlock { Length = n, Content = content };
        }

        public void FinishDownload()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        public void Dispose()
        {
            FinishDownload();
        }

        // Not called by SollaDex.
        public PrepareDownloadResult PrepareDownload4(PrepareDownloadParam4 param)
        {
            throw new NotSupportedException();
        }

        public PrepareDownloadResult PrepareDownload5(PrepareDownloadParam5 param)
        {
            throw new NotSupportedException();
        }
    }
}
