/*
 * Reads a PPK spreadsheet into POSList and hands the records out one at a time through Pointer and
 * TryGetPOS, or all at once through GetAllPOS. A ".xlsx" file is opened with XSSF and any other
 * name with HSSF. The records are read only after the second sheet row matches PPKHeader.
 * ParseFile clears the list and resets Pointer, so each parse replaces the previous result and
 * restarts iteration. Direction codes are then settled across the whole list, and WriteToFile
 * writes the list as CSV.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SollaDex.POS
{
    public class ExcelFileParser : IFileParser
    {
        /// <summary>
        /// ParseFile fills this list. GetAllPOS returns this same instance, so a caller holding it
        /// sees every later Clear, Add and Remove.
        /// </summary>
        public List<POSInfo> POSList { get; set; } = new List<POSInfo>();
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }

        public bool HasDirection => true;
        /// <summary>
        /// 指针
        /// </summary>
        public int Pointer { get; set; }

        /// <summary>
        /// These are the exact titles expected in columns 0–13 of the second sheet row. Afterwards
        /// only columns 0, 1, 3, 4 and 6–11 are read. Column 6 (H-Ell) fills AbsoluteAltitude, and
        /// column 9, headed "Raw", fills Roll.
        /// </summary>
        private static readonly List<string> PPKHeader = new List<string>()
        {
            "Station",
            "Camera Number (Read from .mrk)",
            "Photo Number",
            "Latitude(deg)",
            "Longitude(deg)",
            "Altitude(m)",
            "H-Ell(m)",
            "Yaw",
            "Pitch",
            "Raw",
            "Q",
            "Timestamp(ms)",
            "GPSWeek",
            "UTMNorth(m)",
        };
        /// <summary>
        /// 解析文件
        /// </summary>
        /// <param name="filePath"></param>
        public void ParseFile(string filePath)
        {
            // Clearing and resetting happen before the file is opened. A missing sheet or a failed
            // header check therefore still ends with an empty list and a fresh pointer.
            POSList.Clear();
            Pointer = 0;
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Only a lowercase ".xlsx" ending selects XSSF; every other name, including
                // ".XLSX", goes to HSSF.
                IWorkbook workbook;
                //如果是xlsx
                if (filePath.EndsWith(".xlsx"))
                {
                    workbook = new XSSFWorkbook(fileStream);
                }
                else //如果是xls
                {
                    workbook = new HSSFWorkbook(fileStream);
                }
                //获取第一个选项卡
                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null)
                    return;

                IRow headerRow = sheet.GetRow(1);

                if(headerRow == null)
                {
                    return;
                }
                // The check returns at the first column whose cell is absent or whose text
                // differs. For example, "Yaw " with a trailing space in column 7 rejects the whole
                // file and leaves POSList empty.
                for(int i=0;i< PPKHeader.Count;i++)
                {
                    ICell cell = headerRow.GetCell(i);
                    if (cell == null)
                        return; 
                    if(cell.StringCellValue != PPKHeader[i])
                    {
                        return;
                    }
                }

                //循环每行
                for (int i = 3; ; i++)
                {
                    // Data starts at row index 3. Reading ends at the first missing row, or at the
                    // first row whose column 0 is blank or not numeric, so rows after such a gap
                    // are never read.
                    var row = sheet.GetRow(i);
                    if (row == null)
                        break;

                    ICell cell = row.GetCell(0);
                    //获取编号
                    if (cell == null || cell.CellType != CellType.Numeric)
                    {
                        break;
                    }
                    var pos = new POSInfo();
                    // The numeric Id becomes text with default formatting, so a cell holding 12
                    // gives "12".
                    pos.Id = cell.NumericCellValue.ToString();
                    cell = row.GetCell(1);
                    // Cells 1, 3, 4 and the rest are null-checked, so a blank cell in those columns
                    // of a row that has an Id leaves that field unset.
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        // Codes 0–5 map to directions. Any other numeric code logs a warning, and
                        // the continue skips the rest of the row, so that row is never added to
                        // POSList.
                        switch (cell.NumericCellValue)
                        {
                            case 0:
                                pos.Direction = CameraDirection.None;
                                break;
                            case 1:
                                pos.Direction = CameraDirection.Front;
                                break;
                            case 2:
                                pos.Direction = CameraDirection.Right;
                                break;
                            case 3:
                                pos.Direction = CameraDirection.Down;
                                break;
                            case 4:
                                pos.Direction = CameraDirection.Back;
                                break;
                            case 5:
                                pos.Direction = CameraDirection.Left;
                                break;
                            default:
                                Log.Warn($"Mark({FilePath})方向格式错误");
                                continue;
                        }

                    }
                    cell = row.GetCell(3);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        pos.Latitude = cell.NumericCellValue;
                    }
                    cell = row.GetCell(4);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        pos.Longitude = cell.NumericCellValue;
                    }
                    cell = row.GetCell(6);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        pos.AbsoluteAltitude = cell.NumericCellValue;
                    }

                    //Yaw
                    cell = row.GetCell(7);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        pos.Yaw = cell.NumericCellValue;
                    }

                    //Pitch
                    cell = row.GetCell(8);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        pos.Pitch = cell.NumericCellValue;
                    }

                    //Roll
                    cell = row.GetCell(9);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        pos.Roll = cell.NumericCellValue;
                    }
                    cell = row.GetCell(10);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        // The quality column maps 1→50, 2→34, 3→16, and 4 or anything else →0.
                        // This runs opposite to MarkFileParser's quality byte, where 4→50, 3→34,
                        // and 1 or 2→16.
                        switch (cell.NumericCellValue)
                        {

                            case 1:
                                pos.RtkFlag =50;
                                break;
                            case 2:
                                pos.RtkFlag = 34;
                                break;
                            case 3:
                                pos.RtkFlag = 16;
                                break;
                            case 4:
                                pos.RtkFlag = 0;
                                break;
                            default:
                                pos.RtkFlag = 0;
                                break;
                        }

                    }

                    //时间
                    cell = row.GetCell(11);
                    if (cell != null && cell.CellType == CellType.Numeric)
                    {
                        // Column 11 counts milliseconds from the epoch held in dt. The long cast
                        // drops any fractional millisecond, and ×10000 turns milliseconds into
                        // 100-ns ticks. Example: 1500.7 becomes 1500 ms, then 15,000,000 ticks,
                        // which is 1.5 s after the epoch.
                        DateTime dt = new DateTime(1970, 1, 1);
                        long lTime = (long)cell.NumericCellValue * 10000;
                        TimeSpan toNow = new TimeSpan(lTime); //获取时间差
                        pos.CreateTime = dt + toNow;
                    }
                    POSList.Add(pos);
                }
                // If no record has a direction other than None, every record is set to Down.
                // Otherwise the None records are dropped.
                if(POSList.Count != 0)
                {
                    if (POSList.All(x => x.Direction == CameraDirection.None))
                    {
                        //文件名称可能不对
                        POSList.ForEach(x => x.Direction = CameraDirection.Down);
                    }
                    else
                    {
                        // ToList snapshots the matches first, because removing from POSList while
                        // Where is still enumerating it would throw.
                        POSList.Where(x => x.Direction == CameraDirection.None).ToList().ForEach(x=> POSList.Remove(x)); 
                    }
                }
                
            }
        }

        /// <summary>
        /// Returns records in list order from Pointer and advances it. Past the end it returns
        /// false with a new POSInfo instead of null.
        /// </summary>
        public bool TryGetPOS(out POSInfo pos)
        {
            if (Pointer < POSList.Count)
            {
                pos = POSList[Pointer];
                Pointer++;
                return true;
            }
            pos = new POSInfo();
            return false;
        }

        public List<POSInfo> GetAllPOS()
        {
            return POSList;
        }

        /// <summary>
        /// Overwrites newPath with one CSV line per record, in list order. Null fields print as
        /// empty text. CreateTime is split into a Date column (yyyy.MM.dd) and a Time column with
        /// microseconds.
        /// </summary>
        public void WriteToFile(string newPath, bool writeHeader = true, bool writeOnlyDefined = true)
        {
            using (StreamWriter writer = new StreamWriter(newPath, false))
            {
                if (writeHeader)
                    writer.WriteLine("Id,Camera,Group,Lat,Lon,AbsAlt,Pitch,Roll,Yaw,Q,Date,Time");
                foreach (var pos in POSList)
                {
                    writer.WriteLine($"{pos.Id},{pos.Direction.ToCode()},{pos.Group},{pos.Latitude},{pos.Longitude},{pos.AbsoluteAltitude},{pos.Pitch},{pos.Roll},{pos.Yaw},{pos.RtkFlag},{pos.CreateTime:yyyy.MM.dd},{pos.CreateTime:HH.mm.ss.ffffff}");
                }
            }
        }
    }
}
