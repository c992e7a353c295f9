/*
 * Static logger that passes each message and its level tag to the Record event. When Config.xml
 * exists, the static constructor reads the Log settings, deletes a log file not created today and
 * subscribes RecordToFile, which appends messages with enabled tags to LogPath. Without Config.xml
 * nothing is subscribed, so every call does nothing except that Error still sets HasError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace SollaDex
{
    public class Log
    {
        /// <summary>
        /// The event is public, so other handlers can subscribe alongside the file writer.
        /// </summary>
        public static event Action<string, string> Record;

        public static bool HasError { get; set; }

        static bool enable = false;
        static List<string> enableTags = new List<string>();
        static object objLock = new object();

        public static string LogPath { get; set; } = "log.txt";

        /// <summary>
        /// 不能使用MessageBox（会阻塞其他线程），打印到本地文件
        /// </summary>
        static Log()
        {
            if (!File.Exists("Config.xml"))
            {
                return;
            }
            XElement root = XDocument.Load("Config.xml").Root.Element("Log");
            enable = Boolean.Parse(root.Element("Enable").Value);
            // Tags must match exactly: "DEBUG, INFO" yields " INFO" with a leading space, which
            // never matches.
            enableTags = root.Element("EnableTag").Value.Split(',').ToList();

            if (File.Exists(LogPath))
            {
                // Keeps only today's log: a file created on an earlier date is deleted before the
                // first write.
                if (File.GetCreationTime(LogPath).Date != DateTime.Now.Date)
                {
                    File.Delete(LogPath);
                }
            }
            Record += RecordToFile;
        }

        public static void Debug(string msg) { Record?.Invoke("DEBUG", msg); }
        public static void Info(string msg) { Record?.Invoke("INFO", msg); }
        public static void Warn(string msg) { Record?.Invoke("WARN", msg); }

        public static void Error(string msg)
        {
            HasError = true;
            Record?.Invoke("ERROR", msg);
        }
        public static void Custom(string tag, string msg) { Record?.Invoke(tag, msg); }

        /// <summary>
        /// Routes through Error, so exceptions also set HasError.
        /// </summary>
        public static void Exception(Exception ex) { Error(ex.ToString()); }

        static void RecordToFile(string tag, string msg)
        {
            if (!enable) { return; }
            if (!enableTags.Contains(tag)) { return; }

            // The thread ID is padded to three digits and the tag to five characters, so "INFO" is
            // written as "INFO ".
            msg = String.Format("{0},  [{1:D3}],  [{2}],  {3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), System.Threading.Thread.CurrentThread.ManagedThreadId, tag.PadRight(5), msg);
            // The lock serializes appends from concurrent threads; each message opens and closes
            // the file again.
            lock (objLock)
            {
                using (StreamWriter sw = new StreamWriter(LogPath, true))
                {
                    sw.WriteLine(msg);
                }
            }
        }
    }
}
