/*
 * Static logger whose static constructor reads Config.xml once to set the on/off switch and the
 * allowed tags, removes a log file not created today, and subscribes the file writer to Record.
 * Each public method raises Record with a tag, so other subscribers see every message, while the
 * file gets only enabled, listed tags. Without Config.xml the constructor returns before
 * subscribing, leaving logging silent unless someone else subscribes.
 */
namespace SollaDex
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;

    public class Log
    {
        /// <summary>
        /// Relative path, so the file lands in the process's current directory.
        /// </summary>
        private static string logPath = "log.txt";
        private static bool enable = false;
        /// <summary>
        /// Matched by exact, case-sensitive Contains; Split keeps spaces, so "INFO, WARN" yields "
        /// WARN", which never matches "WARN".
        /// </summary>
        private static List<string> enableTags = new List<string>();
        private static object objLock = new object();

        public static event Action<string, string> Record;

        static Log()
        {
            if (!File.Exists("Config.xml"))
            {
                return;
            }

            var log = XDocument.Load("Config.xml").Root.Element("Log");
            enable = bool.Parse(log.Element("Enable").Value);
            enableTags = log.Element("EnableTag").Value.Split(',').ToList();

            if (File.Exists(logPath))
            {
                // Compares calendar dates only, so a file created yesterday is deleted and today's
                // log starts fresh.
                if (File.GetCreationTime(logPath).Date != DateTime.Now.Date)
                {
                    File.Delete(logPath);
                }
            }

            Record += RecordToFile;
        }

        public static void Debug(string msg)
        {
            Record?.Invoke("DEBUG", msg);
        }

        public static void Info(string msg)
        {
            Record?.Invoke("INFO", msg);
        }

        public static void Warn(string msg)
        {
            Record?.Invoke("WARN", msg);
        }

        public static void Error(string msg)
        {
            Record?.Invoke("ERROR", msg);
        }

        public static void Custom(string tag, string msg)
        {
            Record?.Invoke(tag, msg);
        }

        public static void Exception(Exception ex)
        {
            Record?.Invoke("ERROR", ex.ToString());
        }

        private static void RecordToFile(string tag, string msg)
        {
            if (!enable || !enableTags.Contains(tag))
            {
                return;
            }

            // Tag padded to five characters so "INFO" and "WARN" align with "DEBUG"; thread id 7
            // prints as "007".
            msg = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")},  [{Thread.CurrentThread.ManagedThreadId.ToString("D3")}],  [{tag.PadRight(5)}],  {msg}";
            // Serializes appends across threads, since the file is opened and closed for each
            // message.
            lock (objLock)
            {
                using (var f = new StreamWriter(logPath, true))
                {
                    f.WriteLine(msg);
                }
            }
        }
    }
}
