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
        static readonly object fileLock = new object();

        public static void Main(string[] args)
        {
            string Arg(int i, string d) => args.Length > i ? args[i] : d;
            Data = Path.GetFullPath(Arg(0, "data"));
            string ip = Arg(4, "127.0.0.1");
            Directory.CreateDirectory(Data);
            var http = (BasicHttpBinding)ServiceSetting.GetBinding();
            http.HostNameComparisonMode = HostNameComparisonMode.Exact; // else Mono listens on every address
            var share = new ServiceHost(typeof(ShareService));
            share.AddServiceEndpoint(typeof(IShareService), http, $"http://{ip}:{Arg(1, "8881")}/ShareService");
            var api = new ServiceHost(typeof(ShareService));
            api.AddServiceEndpoint(typeof(IShareAPI), http, $"http://{ip}:{Arg(3, "8882")}/ShareAPI2");
            var download = new ServiceHost(typeof(DownloadService));
            download.AddServiceEndpoint(typeof(IDownloadService), ServiceSetting.GetBinding2(), $"net.tcp://{ip}:{Arg(2, "8883")}/DownloadService");
            // The program opens a download channel for each download and never closes it
            download.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = int.MaxValue });
            var ipPage = new HttpListener();
            ipPage.Prefixes.Add($"http://{ip}:{Arg(1, "8881")}/yourip/");
            ipPage.Start();
            share.Open();
            api.Open();
            download.Open();
            Console.WriteLine("ready " + Data);
            while (true)
            {
                var context = ipPage.GetContext();
                var page = Encoding.Default.GetBytes($"<h2>{context.Request.RemoteEndPoint.Address}</h2>");
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }
        }

        public static string PathOf(params string[] parts) => Path.Combine(new[] { Data }.Concat(parts.Select(p => p ?? "")).ToArray());

        /// <summary>Highest version named by a subfolder of the folder, 0.0 when there is none.</summary>
        public static Version Latest(params string[] parts)
        {
            var dir = PathOf(parts);
            var versions = Directory.Exists(dir) ? Directory.GetDirectories(dir).Select(d => Version.TryParse(Path.GetFileName(d), out var v) ? v : null).Where(v => v != null) : Enumerable.Empty<Version>();
            return versions.DefaultIfEmpty(new Version(0, 0)).Max();
        }

        public static T Load<T>(string name) where T : new()
        {
            var path = PathOf(name);
            if (!File.Exists(path)) return new T();
            using (var fs = File.OpenRead(path)) return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
        }

        public static void Save<T>(string name, T value)
        {
            using (var fs = File.Create(PathOf(name))) new XmlSerializer(typeof(T)).Serialize(fs, value);
        }

        public static void Locked(Action action) { lock (fileLock) action(); }
        public static T Locked<T>(Func<T> func) { lock (fileLock) return func(); }

        public static void Append(string file, string line, params string[] folder)
        {
            var dir = PathOf(folder);
            Directory.CreateDirectory(dir);
            Locked(() => File.AppendAllText(Path.Combine(dir, file), line + Environment.NewLine));
        }
    }

    public class ShareService : IShareService, IShareAPI
    {
        public void Test() { }
        public Version GetLatestSoftwareVersion() => Program.Latest(nameof(DownloadType.Software));
        public Version GetLatestVersion() => Program.Latest(nameof(DownloadType.Update));
        public Version GetLatestVersionByModel(string model) => Program.Latest(nameof(DownloadType.Firmware), model);
        public Version GetLatestFirmwareByModel(string model) => Program.Latest(nameof(DownloadType.Software), model);
        public void Report(string ip, string mac) => Program.Append("report.txt", $"{DateTime.Now:s}\t{ip}\t{mac}");
        public void UploadLog(UploadParam param) => Store("Log", param);
        public void UploadPOS(UploadParam param) => Store("POS", param);

        static void Store(string kind, UploadParam param)
        {
            var dir = Program.PathOf(kind, param.SerialNumber);
            Directory.CreateDirectory(dir);
            using (var fs = File.Create(Path.Combine(dir, $"{DateTime.Now:yyyyMMddHHmmssfff}_{Path.GetFileName(param.FileName)}"))) param.Stream.CopyTo(fs);
        }

        public void Feedback(string contact, string msg)
        {
            Directory.CreateDirectory(Program.PathOf("Feedback"));
            File.WriteAllText(Program.PathOf("Feedback", $"{DateTime.Now:yyyyMMddHHmmssfff}.txt"), contact + Environment.NewLine + msg);
        }

        public void UploadCameraStatus(string guid, string sn, string model, int direction, string exposureTime, string ISOSpeedRatings, string contrast,
            string saturation, string sharpness, string whiteBalanceMode, int? shutterCount)
            => Program.Append((string.IsNullOrEmpty(sn) ? "_" : sn) + ".csv", string.Join(",", DateTime.Now.ToString("s"), guid, model, direction, exposureTime,
                ISOSpeedRatings, contrast, saturation, sharpness, whiteBalanceMode, shutterCount), "CameraStatus");

        // The maker's register of backup cameras can't be had: every camera is refused.
        public bool CheckBackupDevice(string sn)
        {
            return false;
        }

        public bool InsertUser(UserEntity entity) => Program.Locked(() =>
        {
            var users = Program.Load<List<UserEntity>>("users.xml");
            if (users.Any(u => u.UserName == entity.UserName)) return false;
            users.Add(entity);
            Program.Save("users.xml", users);
            return true;
        });

        public UserEntity SelectUser(string username) => Program.Locked(() => Program.Load<List<UserEntity>>("users.xml").FirstOrDefault(u => u.UserName == username));

        public bool UpdateUser(UserEntity entity) => Program.Locked(() =>
        {
            var users = Program.Load<List<UserEntity>>("users.xml");
            var i = users.FindIndex(u => u.UserName == entity.UserName);
            if (i < 0) return false;
            users[i] = entity;
            Program.Save("users.xml", users);
            return true;
        });

        public DeviceEntity SelectDevice(string sn) => Program.Locked(() => Program.Load<List<DeviceEntity>>("devices.xml").FirstOrDefault(d => d.SN == sn));

        public bool UpdateDevice(DeviceEntity entity) => Program.Locked(() =>
        {
            var devices = Program.Load<List<DeviceEntity>>("devices.xml");
            var i = devices.FindIndex(d => d.SN == entity.SN);
            if (i < 0) return false;
            devices[i] = entity;
            Program.Save("devices.xml", devices);
            return true;
        });

        public bool IsSNExist(string sn) => SelectDevice(sn) != null;

        // Not called by SollaDex.
        public Version GetLatestFirmware() => throw new NotSupportedException();
        public DownloadResult DownloadLatestVersion(DownloadParam param) => throw new NotSupportedException();
        public DownloadResult DownloadLatestFirmware(DownloadParam param) => throw new NotSupportedException();
        public bool GetTable(ref DataTable dataTable) => throw new NotSupportedException();
        public bool GetDateTime(string sn, ref DateTime dateTime) => throw new NotSupportedException();
        public bool InsertDateTime(string sn, DateTime dateTime) => throw new NotSupportedException();
        public bool UpdateDateTime(string sn, DateTime dateTime) => throw new NotSupportedException();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class DownloadService : IDownloadService, IDisposable
    {
        FileStream stream;
        readonly byte[] buffer = new byte[16384]; // the callers' NetTcp binding keeps the default MaxArrayLength quota

        PrepareDownloadResult Prepare(DownloadType type, string folder, Version version) => Prepare(type, folder, version?.ToString());

        PrepareDownloadResult Prepare(DownloadType type, string folder, string leaf)
        {
            FinishDownload();
            var dir = Program.PathOf(type.ToString(), folder, leaf);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f).FirstOrDefault() : null;
            if (file == null)
                return new PrepareDownloadResult { Result = false, Message = "no file in " + dir.Substring(Program.Data.Length) };
            stream = File.OpenRead(file);
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(stream);
                stream.Position = 0;
                return new PrepareDownloadResult { Result = true, Message = Path.GetFileName(file), Length = stream.Length, Hash = hash };
            }
        }

        public PrepareDownloadResult PrepareDownload(PrepareDownloadParam param) => Prepare(param.Type, param.Bits, param.Version);
        public PrepareDownloadResult PrepareDownload2(PrepareDownloadParam2 param) => Prepare(param.Type, param.Model, param.SN);
        public PrepareDownloadResult PrepareDownload3(PrepareDownloadParam3 param) => Prepare(param.Type, param.Model, param.Version);

        public DownloadBlock Download()
        {
            int n = stream?.Read(buffer, 0, buffer.Length) ?? 0;
            if (n == 0)
            {
                FinishDownload();
                return new DownloadBlock { IsEnd = true, Content = new byte[0] };
            }
            return new DownloadBlock { Length = n, Content = buffer.Take(n).ToArray() };
        }

        public void FinishDownload()
        {
            stream?.Dispose();
            stream = null;
        }

        public void Dispose() => FinishDownload();

        // Not called by SollaDex.
        public PrepareDownloadResult PrepareDownload4(PrepareDownloadParam4 param) => throw new NotSupportedException();
        public PrepareDownloadResult PrepareDownload5(PrepareDownloadParam5 param) => throw new NotSupportedException();
    }
}
