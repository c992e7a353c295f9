/*
 * Reads a text file of aircraft position records, one comma-separated record per line, into QXPOS
 * objects. ParseFile drops blank and whitespace-only lines and hands each remaining line to
 * GetPOS. The result keeps file order and has one entry per non-blank line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.UI.RightFrame.Tools
{
   public class QXPOSFileParser
    {
        /// <summary>
        /// 解析POS文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static List<QXPOS> ParseFile(string filePath)
        {
            // All lines are read before any is parsed, so the reader is closed before a parse
            // error can be thrown.
            List<string> posStrs = new List<string>();
            // 读取文件
            using (StreamReader sr = new StreamReader(filePath))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        posStrs.Add(line);
                    }
                }
            }

            var list = new List<QXPOS>();
            // 遍历POS信息
            if (posStrs.Count > 0)
            {
                foreach (var str in posStrs)
                {
                    list.Add(GetPOS(str));
                }
            }

            return list;
        }

        /// <summary>
        /// 获取POS信息
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static QXPOS GetPOS(string str)
        {
            QXPOS basePOSInfo = new QXPOS();
            string[] arr = str.Split(',');
            // A line that does not split into exactly nine fields gives a QXPOS with every
            // property null rather than an error. With nine fields, any field that fails to parse
            // throws, and that exception ends ParseFile.
            if (arr.Length == 9)
            {
                basePOSInfo.Id = arr[0];
                // Date and time are parsed into separate properties. DateTime.Parse,
                // TimeSpan.Parse and double.Parse use the current culture's formats.
                basePOSInfo.Date = DateTime.Parse(arr[1]);
                basePOSInfo.Time = TimeSpan.Parse(arr[2]);
                basePOSInfo.Latitude = double.Parse(arr[3]);
                basePOSInfo.Longitude = double.Parse(arr[4]);
                basePOSInfo.AbsoluteAltitude = double.Parse(arr[5]);
                basePOSInfo.Pitch = double.Parse(arr[6]);
                basePOSInfo.Roll = double.Parse(arr[7]);
                basePOSInfo.Yaw = double.Parse(arr[8]);
            }
            return basePOSInfo;
        }
    }
    /// <summary>
    /// 飞机POS文件 
    /// 0-id，1-Date，2-time，3-Latitudn，4-Longitude，5-AbsoluteAltitude，6-Pitch，7-Roll,8-Yaw
    /// </summary>
    public class QXPOS
    {
        /// <summary>
        /// id
        /// </summary>
        public string Id { get; set; }

        public DateTime? Date { get; set; }

        public TimeSpan? Time { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? AbsoluteAltitude { get; set; }

        public double? Pitch { get; set; }

        public double? Roll { get; set; }

        public double? Yaw { get; set; }
    }
}
