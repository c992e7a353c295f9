/*
 * Tests run the client code against a separate share-server process that is started once and
 * shared by every class in the "ShareServer" collection. The fixture reserves three free loopback
 * ports and starts the server executable (through mono when the tests run on Mono) with the data
 * folder and those ports. It then waits for the server's "ready" line, points the static Config
 * and ShareClient settings at the server by reflection, and connects. Each test places files in
 * the data folder or calls the client, then checks what comes back or what the server wrote there.
 * Dispose kills the process and deletes the folder.
 */
using SollaDex.Common;
using SollaDex.UserManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace SollaDex.Tests
{
    /// <summary>Starts stubs/ShareServer on free 127.0.0.1 ports over a temp data folder and points ShareClient at it.</summary>
    public class ShareServerFixture : IDisposable
    {
        public string Data { get; } = TestData.NewFolder();
        readonly Process server;

        public ShareServerFixture()
        {
            // Binding a listener to port 0 lets the system pick a free port; the three listeners
            // are all started before any is stopped, so the three ports differ, and they are then
            // released for the server to bind.
            var ports = Enumerable.Range(0, 3).Select(_ => new TcpListener(IPAddress.Loopback, 0)).ToList();
            ports.ForEach(l => l.Start());
            var p = ports.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToList();
            ports.ForEach(l => l.Stop());
            // The data folder is quoted because its path may contain spaces; it is followed by the
            // three ports and the address to bind.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SollaDex.ShareServer.exe"), args = $"\"{Data}\" {p[0]} {p[1]} {p[2]} 127.0.0.1";
            // The type Mono.Runtime exists only under Mono; there the executable is run by the
            // mono command, with the executable path as its first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            // RedirectStandardOutput requires UseShellExecute to be false.
            server = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? $"\"{exe}\" {args}" : args) { UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until the server prints its first line; any other first line fails the
            // fixture, and with it every test in the collection.
            Assert.StartsWith("ready", server.StandardOutput.ReadLine());

            Set(typeof(Config), "LstIP", new List<string> { "127.0.0.1" });
            Set(typeof(Config), "portA", p[0]);
            Set(typeof(Config), "portB", p[1]);
            // The client learns its public address from this page on the server's first port,
            // which is why the report test expects 127.0.0.1.
            Set(typeof(Config), "PublicIPUrl", $"http://127.0.0.1:{p[0]}/yourip/");
            // QXPort is a non-public static field that holds the port as a string, not as a
            // number.
            typeof(ShareClient).GetField("QXPort", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, p[2].ToString());
            // Wait blocks until the connection attempt ends, so the tests can read
            // ShareClient.Available straight away.
            ShareClient.TryConnect().Wait();
        }

        /// <summary>
        /// The properties are static, so the target object passed to SetValue is null.
        /// </summary>
        static void Set(Type type, string name, object value) => type.GetProperty(name).SetValue(null, value);

        public void Dispose()
        {
            server.Kill();
            // Waiting for the process to exit before the recursive delete means the server no
            // longer holds files under Data when they are removed.
            server.WaitForExit();
            Directory.Delete(Data, true);
        }
    }

    /// <summary>One server for every test class that uses ShareClient, whose state is static.</summary>
    [CollectionDefinition("ShareServer")]
    public class ShareServerCollection : ICollectionFixture<ShareServerFixture> { }

    [Collection("ShareServer")]
    public class ShareServerTests
    {
        readonly ShareServerFixture fx;
        public ShareServerTests(ShareServerFixture fx) { this.fx = fx; }

        string Place(string relativeDir, string name, int size)
        {
            var dir = Path.Combine(fx.Data, relativeDir);
            Directory.CreateDirectory(dir);
            var bytes = new byte[size];
            // Seeding Random with the size makes the content depend only on the size, so two calls
            // with equal sizes write identical bytes.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(dir, name), bytes);
            return Path.Combine(dir, name);
        }

        /// <summary>The callers' loop: blocks until IsEnd, then the MD5 check against the prepared hash.</summary>
        static byte[] Fetch(IDownloadService service, PrepareDownloadResult prepared)
        {
            // When PrepareDownload fails, the server's message becomes the assertion text.
            Assert.True(prepared.Result, prepared.Message);
            var ms = new MemoryStream();
            // The block flagged IsEnd ends the loop, and its content is not written.
            for (var block = service.Download(); !block.IsEnd; block = service.Download())
                ms.Write(block.Content, 0, block.Length);
            Assert.Equal(prepared.Hash, System.Security.Cryptography.MD5.Create().ComputeHash(ms.ToArray()));
            return ms.ToArray();
        }

        [Fact]
        public void TryConnect_ReportsTheAddressFromTheConfiguredPage()
        {
            Assert.True(ShareClient.Available);
            Assert.Contains("\t127.0.0.1\t", File.ReadAllText(Path.Combine(fx.Data, "report.txt")));
        }

        [Fact]
        public void CheckUpdate_OffersOnlyANewerVersion_AndDownloadIsWhole()
        {
            var local = typeof(ShareClient).Assembly.GetName().Version;
            // A zero version would make the version comparisons below meaningless.
            Assert.NotEqual(new Version(0, 0, 0, 0), local);
            // A folder named exactly after the local version must not be offered as an update.
            Place(Path.Combine("Update", local.ToString()), "update.zip", 100);
            Assert.False(ShareClient.CheckUpdate(out _));

            var newer = new Version(local.Major + 1, 0, 0, 0);
            var file = Place(Path.Combine("Update", newer.ToString()), "update.zip", 100000);

            Assert.True(ShareClient.CheckUpdate(out var version));
            Assert.Equal(newer, version);
            var service = ShareClient.NewDownloadService();
            var prepared = service.PrepareDownload(new PrepareDownloadParam { Type = DownloadType.Update, Version = version, Bits = "" });
            Assert.Equal(File.ReadAllBytes(file), Fetch(service, prepared));
        }

        [Fact]
        public void FeedbackAndLog_LandInTheDataFolder()
        {
            ShareClient.NewService().Feedback("contact", "the advice");
            ShareClient.NewService().UploadLog(new UploadParam { SerialNumber = "SN1", FileName = "log.txt", Stream = new MemoryStream(new byte[] { 1, 2, 3 }), FileSize = 3 });

            Assert.Contains(Directory.GetFiles(Path.Combine(fx.Data, "Feedback")), f => File.ReadAllText(f).Contains("the advice"));
            // Single requires exactly one file under Log/SN1 whose name ends in log.txt.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Directory.GetFiles(Path.Combine(fx.Data, "Log", "SN1"), "*log.txt").Single()));
        }

        [Fact]
        public void LensFile_DownloadsForModelAndSN()
        {
            // Lens files lie at Lense/model/SN/SN.zip.
            var file = Place(Path.Combine("Lense", "SHARE102S", "SN7"), "SN7.zip", 40000);
            var service = ShareClient.NewDownloadService();
            var prepared = service.PrepareDownload2(new PrepareDownloadParam2 { Type = DownloadType.Lense, Model = "SHARE102S", SN = "SN7" });
            Assert.Equal(File.ReadAllBytes(file), Fetch(service, prepared));
            // A serial number with no folder makes PrepareDownload2 report failure.
            Assert.False(service.PrepareDownload2(new PrepareDownloadParam2 { Type = DownloadType.Lense, Model = "SHARE102S", SN = "nope" }).Result);
        }

        [Fact]
        public void DownloadsWhoseChannelsStayOpenAreAllAnswered()
        {
            // As the program's download callers do: a new channel each time, never closed.
            var file = Place(Path.Combine("Lense", "SHARE102S", "SN8"), "SN8.zip", 1000);
            // Each round creates a new service and leaves the earlier ones open, so the server
            // must keep answering while those channels stay open.
            for (int i = 0; i < 14; i++)
            {
                var service = ShareClient.NewDownloadService();
                var prepared = service.PrepareDownload2(new PrepareDownloadParam2 { Type = DownloadType.Lense, Model = "SHARE102S", SN = "SN8" });
                Assert.Equal(File.ReadAllBytes(file), Fetch(service, prepared));
            }
        }
    }

    [Collection("ShareServer")]
    public class SignInTests
    {
        /// <summary>
        /// The fixture is requested, though not used, so that the server is running before
        /// ShareDBHelper calls it.
        /// </summary>
        public SignInTests(ShareServerFixture fx) { }

        [Fact]
        public void SignInRefusesAWrongPassword()
        {
            Assert.True(ShareDBHelper.RegisterUser("13800000001", "abc123"));

            Assert.False(ShareDBHelper.LoginUser("13800000001", "abc124", out string res));
            // Besides returning false, LoginUser gives the server's wrong-password message through
            // res.
            Assert.Equal("密码错误", res);
            Assert.True(ShareDBHelper.LoginUser("13800000001", "abc123", out res));
        }
    }
}
