/*
 * Reads delimited text files of position and attitude records into rows of string cells, and turns
 * each row into a POSInfo. Columns are bound to POSInfo properties through the names in their
 * POSColumnNameAttribute. The constructor builds one POSColumn per such property, ParseHeadLine
 * sets each column's position from the header cells, and GetPOS converts a row's cells by property
 * name. GetAllPOS, TryGetPOS, EditContent and WriteToFile all work on the Content list that
 * ParseFile fills, and TryGetPOS walks that list with the shared Pointer. EditContent can add or
 * overwrite a column in every row, and WriteToFile writes the rows back out as comma-separated
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using SollaDex.Device;
using RoutePlanningLib;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;
using SollaDex.Common;
using System.Windows.Input;
using System.ServiceModel.Channels;

namespace SollaDex.POS
{
    public class POSFileParser : IFileParser
    {
        public String FilePath { get; set; }

        /// <summary>
        /// Number of leading lines that ParseFile skips. The last skipped line is the one handed to
        /// ParseHeadLine as the header.
        /// </summary>
        public int IgnoreLineCount { get; set; } = 1;
        /// <summary>
        /// When false, ParseFile keeps the column indices already in DicColumn, for example ones
        /// set through SetIndex.
        /// </summary>
        public bool AutoParseHead { get; set; } = true;
        public char[] SplitChars { get; set; } = { ',' };
        // Runs of spaces or tabs make one separator; between commas or semicolons alone an empty
        // cell keeps its column.
        StringSplitOptions SplitOptions => SplitChars.Any(char.IsWhiteSpace) ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None;
        /// <summary>
        /// When set, each data line is unscrambled by ParseFile before it is split.
        /// </summary>
        public bool IsEncryptPOS { get; set; }
        /// <summary>
        /// When set, any cell that ConvertLatLon cannot read as a number or a degree string is
        /// stored as an empty string.
        /// </summary>
        public bool OnlyGetNumber { get; set; }
        public List<PropertyInfo> Properties { get; set; } = new List<PropertyInfo>();
        /// <summary>
        /// Maps each attributed POSInfo property to its POSColumn. An Index of -1 means that the
        /// column is not present in the current file.
        /// </summary>
        public Dictionary<PropertyInfo, POSColumn> DicColumn { get; set; } = new Dictionary<PropertyInfo, POSColumn>();
        /// <summary>
        /// Collects the POSInfo properties that carry a POSColumnNameAttribute, and gives each one
        /// a POSColumn that is unmapped (-1) and whose candidate names come from the attribute.
        /// </summary>
        public POSFileParser()
        {
            var t = typeof(POSInfo);

            Properties = t.GetProperties().Where(x => x.GetCustomAttribute<POSColumnNameAttribute>() != null).ToList();

            Properties.ForEach(x =>
            {
                POSColumn pc = new POSColumn();
                pc.Index = -1;
                pc.NameSelections = x.GetCustomAttribute<POSColumnNameAttribute>().ColumnNames.ToList();
                DicColumn[x] = pc;
            });
        }

        /// <summary>
        /// Finds the first property whose candidate names contain name and returns its column
        /// index. First throws InvalidOperationException if no property lists that name.
        /// </summary>
        public int GetIndex(string name)
        {
            var p = Properties.First(x => DicColumn[x].NameSelections.Contains(name));
            return DicColumn[p].Index;
        }

        /// <summary>
        /// Uses the same lookup as GetIndex, so the name must be one of the candidates. The
        /// POSColumn.Name is left unchanged, and it stays null if no header matched.
        /// </summary>
        public void SetIndex(string name, int value)
        {
            var p = Properties.First(x => DicColumn[x].NameSelections.Contains(name));
            DicColumn[p].Index = value;
        }

        /// <summary>
        /// Codes "1" to "5" map to the five directions. Any other text, including "0" and empty,
        /// gives None.
        /// </summary>
        public CameraDirection ConvertToDirection(string s)
        {
            return s switch
            {
                "1" => CameraDirection.Front,
                "2" => CameraDirection.Right,
                "3" => CameraDirection.Down,
                "4" => CameraDirection.Back,
                "5" => CameraDirection.Left,
                _ => CameraDirection.None,
            };
        }


        /// <summary>
        /// Replaces Content on every call. Pointer is not reset here.
        /// </summary>
        public void ParseFile(String filePath)
        {
            FilePath = filePath;
            Content = new List<List<string>>();

            using (var reader = new StreamReader(filePath))
            {
                // After the skip loop this holds the last line read, or "" when IgnoreLineCount is
                // 0. An empty header makes ParseHeadLine leave every column unmapped.
                String line = "";
                for (int i = 0; i < IgnoreLineCount; i++)
                {
                    if (!reader.EndOfStream)
                    {
                        line = reader.ReadLine();
                    }
                }

                if (AutoParseHead)
                    ParseHeadLine(line);

                // A file with nothing after the header returns here with an empty Content, and the
                // direction fix-up below is not run.
                if (reader.EndOfStream)
                    return;

                while (true)
                {
                    line = reader.ReadLine();

                    // Blank lines are dropped, so they do not count as rows.
                    if (!String.IsNullOrWhiteSpace(line))
                    {
                        if (IsEncryptPOS)
                        {
                            // Keeps the first six characters, splits the rest into two halves, and
                            // interleaves them from their ends, taking a character from the second
                            // half before one from the first. For "HEADERabcXYZ": the length is 3,
                            // s2 is "abc" and s3 is "XYZ", so the result is "HEADER" + "ZcYbXa".
                            // With an odd remainder, the last character is dropped.
                            int length = (line.Length - 6) / 2;
                            string s2 = line.Substring(6, length);
                            string s3 = line.Substring(6 + length, length);
                            line = line.Substring(0, 6);
                            for (int i = 0; i < length; i++)
                            {
                                line += s3[length - i - 1];
                                line += s2[length - i - 1];
                            }
                        }
                        var arrayStr = line.Split(SplitChars, SplitOptions);

                        if(OnlyGetNumber)
                        {
                            var lineStr = arrayStr.Select(x =>
                            {
                                return ConvertLatLon(x, out double d) ? x : "";
                            }).ToList();
                            Content.Add(lineStr);
                        }
                        else
                        {
                            Content.Add(arrayStr.ToList());
                        }                        
                    }

                    if (reader.EndOfStream)
                        break;                    
                }
            }
            // When every row has "0" in the direction column, the whole column becomes "3", which
            // ConvertToDirection maps to Down. If a row is too short, All throws before anything
            // is changed, and the catch leaves Content as it was.
            var directionIndex = DicColumn.Single(x => x.Key.Name == "Direction").Value.Index;
            if (directionIndex != -1)
            {
                //旧regeo有一类数据方向列不存在，或都为0，处理成天顶数据，以便于匀光匀色
                try
                {
                    if (Content.All(x => x[directionIndex] == "0"))
                    {
                        Content.ForEach(x =>
                        {
                            x[directionIndex] = "3";
                        });
                    }
                }
                catch
                {

                }
            }
        }

        public List<List<String>> Content { get; set; }
        /// <summary>
        /// Row cursor for TryGetPOS. GetPOS also uses it to report a 1-based row number in its
        /// warning.
        /// </summary>
        public Int32 Pointer { get; set; }


        public bool HasDirection
        {
            get
            {
                var p = Properties.Single(x => x.Name == "Direction");
                return DicColumn[p].Index != -1;
            }
        }
        /// <summary>
        /// Highest column index mapped from the header, or -1 when nothing matched. GetPOS rejects
        /// rows that have no cell at this index.
        /// </summary>
        public Int32 MaxIndex { get; set; }
        public void ResetHeadDefine()
        {
            Properties.ForEach(x =>
            {
                DicColumn[x].Index = -1;
            });
            MaxIndex = -1;
        }

        public void ParseHeadLine(string line)
        {
            ResetHeadDefine();

            if (String.IsNullOrWhiteSpace(line))
                return ;

            // Header cells are trimmed before matching. Data cells are trimmed later, in GetPOS.
            var arrayStr = line.Split(SplitChars, SplitOptions).Select(x => x.Trim()).ToArray();

            for (int i = 0; i < arrayStr.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(arrayStr[i]))
                    continue;

                // A cell is checked against every column's candidates. If two header cells match
                // the same column, the later one wins. The matched text is kept in Name so that
                // GetPOS and WriteToFile can tell ZD_ variants apart.
                foreach (var item in DicColumn.Values)
                {
                    if (item.NameSelections.Contains(arrayStr[i]))
                    {
                        item.Index = i;
                        item.Name = arrayStr[i];
                    }
                }
            }

            // Every column starts at -1, so this stays -1 when the header matched nothing. In that
            // case the length check in GetPOS never rejects a row.
            MaxIndex = DicColumn.Values.Max(c => c.Index);
        }

        /// <summary>
        /// Converts all rows without moving Pointer, so a warning raised from here shows the
        /// current Pointer and not the row being read.
        /// </summary>
        public List<POSInfo> GetAllPOS()
        {
            var list = new List<POSInfo>();
            foreach (var l in Content)
            {
                var pos = GetPOS(l.ToArray());
                list.Add(pos);
            }
            return list;
        }

        /// <summary>
        /// Past the end this returns false with an empty POSInfo. Pointer still advances, so later
        /// calls keep returning false.
        /// </summary>
        public bool TryGetPOS(out POSInfo pos)
        {
            var b = Pointer < Content.Count;
            if (b)
            {
                pos = GetPOS(Content[Pointer].ToArray());
            }
            else
            {
                pos = new POSInfo();
            }
            Pointer++;
            return b;
        }

        public POSInfo GetPOS(String line)
        {
            var arrayStr = line.Split(SplitChars, SplitOptions);
            return GetPOS(arrayStr);
        }

        public POSInfo GetPOS(String[] values)
        {
            var pos = new POSInfo();
            // A row with no cell at MaxIndex returns an empty POSInfo. For example, with MaxIndex
            // 7 a row of 7 cells is rejected and a row of 8 is accepted.
            if(values.Length<=MaxIndex)
            {
                Log.Warn($"POS文件存在残缺信息项，应有列数：{MaxIndex}，实际列数：{values.Length}，行号：{Pointer+1}。");
                return pos;
            }
            foreach (var item in DicColumn)
            {
                var pd = item.Key;
                var index = item.Value.Index;
                var rename = item.Value.Name;
                if (index != -1)
                {
                    var s = values[index];
                    s = s.Trim();
                    // A cell that fails to parse leaves its property unset. A later step treats
                    // that the same as a missing column.
                    switch (pd.Name)
                    {
                        case "Id":
                            pd.SetValue(pos, s);
                            break;
                        case "Direction":
                            var direction = ConvertToDirection(s);
                            pd.SetValue(pos, direction);
                            break;
                        case "Group":
                            if (Int32.TryParse(s, out int d))
                                pd.SetValue(pos, d);
                            break;
                        case "Longitude":
                        case "Latitude":
                            if (ConvertLatLon(s,out double d2))
                                pd.SetValue(pos, d2);
                            break;
                        case "AbsoluteAltitude":
                        case "RelativeAltitude":
                            if (double.TryParse(s, out double ra))
                                pd.SetValue(pos, ra); break;
                        case "XPitch":
                            if (double.TryParse(s, out double xp))
                                pd.SetValue(pos, xp); break;
                        case "XRoll":
                            if (double.TryParse(s, out double xr))
                                pd.SetValue(pos, xr);
                            break;
                        case "Pitch":
                            if (double.TryParse(s, out double p))
                                pd.SetValue(pos, p); break;
                        case "Roll":
                            if (double.TryParse(s, out double r))
                                pd.SetValue(pos, r);
                            break;
                        case "Yaw":
                            if (double.TryParse(s, out double y))
                                pd.SetValue(pos, y);
                            break;
                        case "RelativeAltitudeValid":
                            if (Int32.TryParse(s, out int ralue))
                                pd.SetValue(pos, ralue==1);                                
                            break;
                        case "RtkStdLat":
                            if (double.TryParse(s, out double rl))
                                pd.SetValue(pos, rl);
                            break;
                        case "RtkStdLon":
                            if (double.TryParse(s, out double ro))
                                pd.SetValue(pos, ro);
                            break;
                        case "RtkStdHgt":
                            if (double.TryParse(s, out double rh))
                                pd.SetValue(pos, rh);
                            break;
                        case "RtkFlag":
                            if (Int32.TryParse(s, out int rf))
                            {
                                //RTK有三种阶段:单点（SPP）|RTK_FLOAT  RTK_FIXED,非支持RTK的，默认单点是1，旧版平台应识别为0
                                if (rf == 1)
                                {
                                    // A flag of 1 becomes 50 for every header name. It then falls
                                    // through the ZD_ mapping unchanged.
                                    rf = 50;
                                }
                                if (rename == "ZD_RtkFlag")
                                {
                                    // For a ZD_RtkFlag header, 2, 3 and 4 become 16, 5 becomes 34,
                                    // and 6 becomes 50. Other values are stored as read.
                                    switch (rf)
                                    {
                                        case 2:
                                        case 3:
                                        case 4:
                                            rf = 16;
                                            break;
                                        case 5:
                                            rf = 34;
                                            break;
                                        case 6:
                                            rf = 50;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                pd.SetValue(pos, rf);
                            }
                            break;
                        case "FlightXSpeed":
                            if (double.TryParse(s, out double xSpeed))
                                pd.SetValue(pos, xSpeed);
                            break;
                        case "FlightYSpeed":
                            if (double.TryParse(s, out double yspeed))
                                pd.SetValue(pos, yspeed);
                            break;
                        case "FlightZSpeed":
                            if (double.TryParse(s, out double zSpeed))
                                pd.SetValue(pos, zSpeed);
                            break;
                        case "Date":
                            if (rename == "ZD_Date")
                            {
                                if (Int32.TryParse(s, out int gpsWeek))
                                {
                                    //该pos定义的周从1980年1月6号开始
                                    DateTime beginTime = new DateTime(1980, 1, 6);
                                    // ZD_Date holds a week count that is added to the start date
                                    // as whole weeks. For example, week 2 adds 14 days.
                                    beginTime = beginTime.AddDays(gpsWeek * 7);
                                    pd.SetValue(pos, beginTime);
                                }
                                // Nothing follows the switch in this loop, so continue simply
                                // moves on to the next column. Here it behaves like a break.
                                continue;
                            }
                            if (DateTime.TryParse(s, out DateTime date))
                            {
                                pd.SetValue(pos, date);
                            }
                            break;
                        case "Time":
                            if (rename == "ZD_Time")
                            {
                                if (double.TryParse(s, out double sec))
                                {
                                    // ZD_Time holds seconds, which are converted to 100 ns ticks.
                                    // For example, 3.5 s becomes 35,000,000 ticks.
                                    var t = (long)(sec * 10000000);
                                    var ts = new TimeSpan(t);
                                    pd.SetValue(pos, ts);
                                }
                                continue;
                            }
                            s = s.Replace('.', ':');
                            int position = s.LastIndexOf(':');
                            if (position < 0 || position == s.Length - 1)
                                continue;
                            s = s.Remove(position, 1).Insert(position, ".");
                            if (TimeSpan.TryParse(s, out TimeSpan ts1))
                                pd.SetValue(pos, ts1);
                            break;
                        case "Timestamp":
                            if (long.TryParse(s, out long t1))
                            {
                                var beginTime = new DateTime(1970, 1, 1);
                                // The number is used as 100 ns ticks added to the Unix epoch. A
                                // Date column read in the same row replaces this CreateTime below.
                                var ts = new TimeSpan(t1);
                                pos.CreateTime = beginTime + ts;
                            }
                            break;
                    }
                }
            }
            // Date alone gives a CreateTime at midnight, and Time alone gives none.
            if (pos.Date != null)//将date和time转换称CreateTime
            {
                if (pos.Time != null)
                {
                    pos.CreateTime = pos.Date.Value + pos.Time.Value;
                }
                else
                {
                    pos.CreateTime = pos.Date.Value;
                }
            }
            // Comparisons with null are false, so this clears the fields only when all seven are
            // present and exactly zero.
            if (pos.Latitude == 0 && pos.Longitude == 0 && pos.AbsoluteAltitude == 0 && pos.RelativeAltitude==0 && pos.Pitch == 0 && pos.Roll == 0 && pos.Yaw == 0)
            {
                pos.Latitude = null;
                pos.Longitude = null;
                pos.AbsoluteAltitude = null;
                pos.RelativeAltitude = null;
                pos.Pitch = null;
                pos.Roll = null;
                pos.Yaw = null;
            }
            // Only a RelativeAltitudeValid that was read and is not 1 clears the value. If the
            // column is missing, the value stays null and the relative altitude is kept.
            if(pos.RelativeAltitudeValid == false)
            {
                pos.RelativeAltitude = null;
            }
            //要所有值都有了才进行纠正
            if (pos.Latitude == null || pos.Longitude == null || pos.AbsoluteAltitude == null) 
            {
                // Without a full position, the RTK flag is forced to 0, whatever was read.
                pos.RtkFlag = 0;
            }
            if (pos.Pitch != null && pos.Roll != null && pos.Yaw != null)
            {
                pos.HasIMU = true;
            }

            return pos;
        }

        /// <summary>
        /// An unmapped column is given index MaxIndex + 1 and becomes part of the mapped set, so
        /// WriteToFile will also write it.
        /// </summary>
        public void EditContent(string column, string value)
        {
            var index = GetIndex(column);
            if (index == -1)
            {
                index = MaxIndex + 1;
                MaxIndex++;
                SetIndex(column, index);
            }

            foreach (var list in Content)
            {
                if (index < list.Count)
                {
                    list[index] = value;
                }
                else
                {
                    // Short rows are padded with the text "null" up to the index, and then the
                    // value is appended. For example, with index 5 a 3-cell row gets "null" at 3
                    // and 4 and the value at 5.
                    while (true)
                    {
                        if (list.Count >= index)
                            break;
                        list.Add("null");
                    }
                    if (list.Count == index)
                        list.Add(value);
                }
            }
        }

        /// <summary>
        /// Overwrites any existing file. Output is always comma-separated, whatever SplitChars is.
        /// </summary>
        public void WriteToFile(string newPath, bool writeHeader = true, bool writeOnlyDefined = true)
        {
            using (var writer = new StreamWriter(newPath, false))
            {
                string line = "";

                if (writeHeader)
                {
                    // The header and the cell values are both written in the order of the
                    // DicColumn entries, so they stay aligned.
                    // A column mapped by hand has no header text and goes under its first name.
                    foreach (var col in DicColumn.Values)
                    {
                        if (col.Index != -1)
                        {
                            if (line != "")
                                line += ",";
                            line += col.Name ?? col.NameSelections[0];
                        }
                    }
                    writer.WriteLine(line);
                }

                var listIndex = new List<int>();

                if (writeOnlyDefined)
                {
                    // Only mapped columns are written, in DicColumn order, which matches the
                    // header.
                    listIndex.AddRange(DicColumn.Values.Where(x => x.Index != -1).Select(x => x.Index));
                }
                else
                {
                    if (Content.Count > 0)
                    {
                        // Writes every column up to the widest row, in file order. Shorter rows
                        // are filled with "null" on output.
                        var max = Content.Max(x => x.Count);
                        for (int i = 0; i < max; i++)
                        {
                            listIndex.Add(i);
                        }
                    }
                }

                foreach (var list in Content)
                {
                    line = "";
                    foreach (var index in listIndex)
                    {
                        var value = index < list.Count ? list[index] : "null";
                        if (line != "")
                            line += ",";
                        line += value;
                    }
                    writer.WriteLine(line);
                }                            
            }
        }

        /// <summary>
        /// Plain numbers are parsed directly. Otherwise the text must contain '°', '″' and '′'. The
        /// part before '°' is degrees, the part up to '″' is divided by 60, and the part up to '′'
        /// is divided by 3600. For example, "30°15″36′" gives 30 + (15 + 36/60)/60 = 30.26.
        /// </summary>
        public bool ConvertLatLon(string s,out double d)
        {
            if (Double.TryParse(s, out double dt))
            {
                d = dt;
                return true;
            }

            char split1 = '°', split2 = '″', split3 = '′';
            if (s.Contains(split1) && s.Contains(split2) && s.Contains(split3))
            {
                try
                {
                    var s1 = s.Split(split1);
                    var ddd = Double.Parse(s1[0].Trim());
                    var s2 = s1[1].Split(split2);
                    var mm = Double.Parse(s2[0].Trim());
                    var m = Double.Parse(s2[1].Split(split3)[0].Trim());
                    var l = ddd + (mm + m / 60) / 60;
                    d = l;
                }
                catch
                {
                    // Any parse or split error reports false with 0 instead of throwing.
                    d = 0;
                    return false;
                }
            }
            else
            {
                d = 0;
                return false;
            }

            return true;
        }
    }

    public class POSColumn
    {
        /// <summary>
        /// Zero-based cell position in a row, or -1 when the column is not present.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Header texts accepted for this column, taken from the property's attribute. The first
        /// one is used as the header when Name is null.
        /// </summary>
        public List<String> NameSelections { get; set; }
        public String Name { get; set; }//用来标识应为zd_字段
    }
    
}
