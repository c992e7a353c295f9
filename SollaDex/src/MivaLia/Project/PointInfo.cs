/*
 * Reads a control-point text file and turns its rows into PointInfo objects. ParseFile skips
 * IgnoreLineCount leading lines, splits each remaining non-blank line on SplitChars and stores the
 * tokens in Content. GetPointInfos then maps each row through GetPoint. ParseFile must run first,
 * because Content is null until then and GetPointInfos would throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SollaDex.Helper;
using SollaDex.MivaLia.RoutePlanning;
using System.Net.Http;
using System.Windows;
namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 控制点文件解析
    /// </summary>
    public class PointFileParser
    {
        public string FilePath { get; set; }

        /// <summary>
        /// x y 
        /// </summary>
        public PointStyle PointStyle { get; set; }

        /// <summary>
        /// 坐标系
        /// </summary>
        public EnumHelper.Coordinate Coordinate { get; set; }

        /// <summary>
        /// Consecutive separators collapse into one, because empty entries are dropped when
        /// splitting.
        /// </summary>
        public char[] SplitChars { get; set; } = { ' ' };

        public List<List<string>> Content { get; set; }

        /// <summary>
        /// Number of header lines skipped before the data starts.
        /// </summary>
        public int IgnoreLineCount { get; set; } = 1;
        public PointFileParser()
        {

        }
        public PointFileParser(string filePath)
        {
            this.FilePath = filePath;
        }

        public void ParseFile()
        {
            Content = new List<List<string>>();
            using (StreamReader sr = new StreamReader(FilePath))
            {
                string str = "";
                for (int i = 0; i < IgnoreLineCount; i++)
                {
                    // Stops early on a file no longer than the header, leaving Content as an empty
                    // list.
                    if (sr.EndOfStream) return;
                    str = sr.ReadLine();
                }
                while (!sr.EndOfStream)
                {
                    str = sr.ReadLine();
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        string[] arr = str.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries);
                        Content.Add(arr.ToList());
                    }
                }
            }
        }
        /// <summary>
        /// Same parsing as ParseFile(), after first replacing FilePath.
        /// </summary>
        public void ParseFile(string filePath)
        {
            this.FilePath = filePath;
            Content = new List<List<string>>();
            using (StreamReader sr = new StreamReader(FilePath))
            {
                string str = "";
                for (int i = 0; i < IgnoreLineCount; i++)
                {
                    if (sr.EndOfStream) return;
                    str = sr.ReadLine();
                }
                while (!sr.EndOfStream)
                {
                    str = sr.ReadLine();
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        string[] arr = str.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries);
                        Content.Add(arr.ToList());
                    }
                }
            }
        }

        public List<PointInfo> GetPointInfos()
        {
            var l = new List<PointInfo>();
            foreach (var item in Content)
            {
                l.Add(GetPoint(item));
            }
            return l;
        }

        /// <summary>
        /// Expects at least four tokens: name, two plane coordinates and height. Fewer tokens throw
        /// ArgumentOutOfRangeException, and non-numeric text makes Double.Parse throw
        /// FormatException; Double.Parse uses the current culture.
        /// </summary>
        public PointInfo GetPoint(List<string> str)
        {
            var info = new PointInfo();
            info.name = str[0];
            // For the row "P1 3500.2 1200.5 45.0", yx gives y0=3500.2 and x0=1200.5; any other
            // style gives x0=3500.2 and y0=1200.5.
            if (PointStyle == PointStyle.yx)
            {
                info.y0 = Double.Parse(str[1]);
                info.x0 = Double.Parse(str[2]);
            }
            else {
                info.x0 = Double.Parse(str[1]);
                info.y0 = Double.Parse(str[2]);
            }
            // Height is always the fourth token, and any further tokens are ignored.
            info.z0 = Double.Parse(str[3]);
            return info;
        }
    }

    public class PointInfo
    {
        public string name { get; set; }

        public double x0{ get; set; }

        public double y0 { get; set; }

        public double z0 { get; set; }
    }
}
