/*
 * Static logger that passes a level tag and message to the Record event. The static constructor
 * reads an on/off switch and a comma-separated tag list from the Log element of Config.xml, and
 * subscribes RecordToFile only when that file exists. Without Config.xml nothing is written unless
 * a caller subscribes to Record. The log file is deleted when it was created on an earlier day.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading;

namespace JpgTool 
{
	public class Log
	{
		public static event Action<string, string> Record;

		static string logPath;
		static bool enable;
		static List<string> enableTags;
		static object objLock;

		static Log()
		{
			logPath = "log.txt";
			enable = false;
			enableTags = new List<string>();
			objLock = new object();

			if (!File.Exists("Config.xml"))
				return;
			XElement logXml = XDocument.Load("Config.xml").Root.Element("Log");
			enable = bool.Parse(logXml.Element("Enable").Value);
			// Tags are matched exactly, so "INFO, ERROR" yields " ERROR", which never matches
			// "ERROR".
			enableTags = logXml.Element("EnableTag").Value.Split(',').ToList();

			if (File.Exists(logPath))
			{
				if (File.GetCreationTime(logPath).Date != DateTime.Now.Date)
				{
					File.Delete(logPath);
				}
			}

			Record += RecordToFile;
		}

		public static void Debug(string msg)
		{
			if (Record != null)
			{
				Record("DEBUG", msg);
			}
		}

		public static void Info(string msg)
		{
			if (Record != null)
			{
				Record("INFO", msg);
			}
		}

		public static void Warn(string msg)
		{
			if (Record != null)
			{
				Record("WARN", msg);
			}
		}

		public static void Error(string msg)
		{
			if (Record != null)
			{
				Record("ERROR", msg);
			}
		}

		public static void Custom(string tag, string msg)
		{
			if (Record != null)
			{
				Record(tag, msg);
			}
		}

		public static void Exception(Exception ex)
		{
			if (Record != null)
			{
				Record("ERROR", ex.ToString());
			}
		}

		static void RecordToFile(string tag, string msg)
		{
			if (!enable)
				return;
			if (!enableTags.Contains(tag))
				return;

			// The tag is padded to five characters, e.g. "WARN ", and the thread id to three
			// digits, keeping columns aligned.
			msg = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")},  [{Thread.CurrentThread.ManagedThreadId:D3}],  [{tag.PadRight(5)}],  {msg}";
			// The lock keeps appends from several threads from interleaving in the file.
			lock (objLock)
			{
				//将消息记录到文件中
				using (StreamWriter sw = new StreamWriter(logPath, true))
				{
					sw.WriteLine(msg);
				}
			}
		}
	}
}
