/*
 * Converts a comma-separated POS text file into a binary MRK file made of 52-byte records, one per
 * data row. PreHandlePosFile reads every line and passes the first one to HandlePosHeader.
 * HandlePosHeader stores each column's position on the shared PosHeader.Headers entries, and then
 * the header row is dropped. GetRawPosData looks those positions up by name, so the header must be
 * handled first, and it parses each row into an MrkDataModel. CreateMrkFile runs this chain and
 * packs each model into bytes; any exception is logged and reported as false.
 */
using SollaDex.Model;
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;


namespace SollaDex.MivaLia
{
    /// <summary>
    /// 数据转换
    /// </summary>
    public static class ConvertMarkHelper
    {
        /// <summary>
        /// 预处理Pos文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        static List<string> PreHandlePosFile(string filePath)
        {
            // An empty file leaves this list empty, so reading posData[0] below throws and
            // CreateMrkFile returns false.
            List<string> posData = new List<string>();
            using (StreamReader sr = new StreamReader(filePath))
            {
                while (!sr.EndOfStream)
                {
                    var lineData = sr.ReadLine();
                    // Blank lines are kept here. A blank row splits into a single field, so it
                    // fails later in GetRawPosData.
                    if (lineData != null)
                        posData.Add(lineData);
                }
            }
            //header row
            HandlePosHeader(posData[0]);
            posData.RemoveAt(0);
            return posData;
        }

        /// <summary>
        /// 处理头文件
        /// </summary>
        /// <param name="headerLine"></param>
        /// <returns></returns>
        static void HandlePosHeader(string headerLine)
        {
            // Records each header column's position on the shared PosHeader entries; later calls
            // overwrite earlier indexes.
            List<string> headers = headerLine.Split(',').ToList();
            foreach (var dataItem in headers)
            {
                // IndexOf returns the first match, so if a header name appears twice both copies
                // map to the first position.
                int indexItem = headers.IndexOf(dataItem);
                // The first PosHeader entry whose Cols contains this name takes the position.
                // Columns that match no entry are ignored.
                HeaderItem head = Model.PosHeader.Headers.FirstOrDefault(s => s.Cols.Contains(dataItem));
                if (head != null) head.Index = indexItem;
            }          

        }
        /// <summary>
        /// 获取相机POS数据
        /// </summary>
        /// <param name="posData"></param>
        /// <returns></returns>
        static List<MrkDataModel> GetRawPosData(List<string> posData)
        {
            // These are the positions HandlePosHeader stored, so the values are only valid after
            // PreHandlePosFile has run on the same file.
            int idIndex = PosHeader.GetHeaderIndex("Id");
            int indexCameraId = PosHeader.GetHeaderIndex("Camera"); //gen8集成相机ID      
            int groupIndex = PosHeader.GetHeaderIndex("Group");
            int latIndex = PosHeader.GetHeaderIndex("Lat");//纬度
            int longIndex = PosHeader.GetHeaderIndex("Lon");//经度
            int altIndex = PosHeader.GetHeaderIndex("AbsAlt");//高度
            int yawIndex = PosHeader.GetHeaderIndex("Yaw"); //偏航角
            int pitchIndex = PosHeader.GetHeaderIndex("Pitch"); //俯仰角
            int rolllndex = PosHeader.GetHeaderIndex("Roll"); //翻滚角
            int qIndex = PosHeader.GetHeaderIndex("Q"); //rtk状态
            int dateIndex = PosHeader.GetHeaderIndex("Date"); //日期 2016.10.12
            int timeIndex = PosHeader.GetHeaderIndex("Time"); //时间 01.02.03.00
            List<MrkDataModel> rawPosData = new List<MrkDataModel>();
            foreach (var rawDataItem in posData)
            {
                // The split does not handle quotes, so a field holding a comma shifts every later
                // column.
                var dataline = rawDataItem.Split(',');
                string id = dataline[idIndex];
                int cameraId = int.Parse(dataline[indexCameraId]);
                string group = dataline[groupIndex];
                // InvariantCulture makes '.' the decimal separator whatever the machine's locale
                // is.
                double lat = double.Parse(dataline[latIndex], CultureInfo.InvariantCulture);
                double lon = double.Parse(dataline[longIndex], CultureInfo.InvariantCulture);
                double alt = double.Parse(dataline[altIndex], CultureInfo.InvariantCulture);
                double yaw = double.Parse(dataline[yawIndex], CultureInfo.InvariantCulture);
                double pitch = double.Parse(dataline[pitchIndex], CultureInfo.InvariantCulture);
                double roll = double.Parse(dataline[rolllndex], CultureInfo.InvariantCulture);
                // Q, date and time stay as text here; CreateMrkFile decodes them when it writes
                // each record.
                string rtk = dataline[qIndex];
                string date = dataline[dateIndex];
                string time = dataline[timeIndex];
                // The camera number is stored in Direction, which later becomes the record's
                // sensor byte.
                rawPosData.Add(new MrkDataModel()
                {
                    Alt = alt,
                    Date = date,
                    Direction = cameraId,
                    Group = group,
                    Id = id,
                    Lat = lat,
                    Lon = lon,
                    Pitch = pitch,
                    Roll = roll,
                    RTK = rtk,
                    Time = time,
                    Yaw = yaw
                });
            }
            return rawPosData;
        }

        /// <summary>
        /// 生成Mrk文件
        /// </summary>
        /// <param name="posFileName"></param>
        /// <param name="markFileName"></param>
        public static bool CreateMrkFile(string posFileName, string markFileName, double timeOffsetSeconds = 0)
        {
            try
            {
                // All rows are parsed before the output file is opened, so a bad POS row leaves
                // any existing MRK file untouched.
                List<MrkDataModel> posData = GetRawPosData(ConvertMarkHelper.PreHandlePosFile(posFileName));
                FileInfo fileInfo = new FileInfo(posFileName);
                // FileMode.Create replaces an existing file of the same name.
                using (FileStream fs = new FileStream(markFileName, FileMode.Create, FileAccess.Write))
                {
                    foreach (MrkDataModel modelItem in posData)
                    {
                        // Each record is built in its own buffer and written with a single Write
                        // call.
                        List<byte> dataList = new List<byte>();
                        //1 字节头
                        dataList.Add(0x40);

                        //2 传感器编号
                        byte sensorId = (byte)modelItem.Direction;
                        // The sensor field is one byte, so camera numbers are expected to fit in
                        // 0–255.
                        dataList.Add(sensorId);//相机编号

                        //3 2字节 list
                        var listBytes = BitConverter.GetBytes(Int16.Parse(modelItem.Group));
                        // Group must parse as a 16-bit integer. For example, "3" gives the bytes
                        // 03 00 on a little-endian machine, since BitConverter uses the machine's
                        // byte order.
                        dataList.AddRange(listBytes);

                        //4 拍摄时间 8个字节
                        var dates = modelItem.Date.Split('.');
                        var times = modelItem.Time.Split('.');
                        DateTime dateTimeStamp = DateTime.Parse(dates[0] + "/" + dates[1] + "/" + dates[2] + " " + times[0] + ":" + times[1] + ":" + times[2] + "." + times[3]);
                        //时间偏移 单位秒
                        dateTimeStamp = dateTimeStamp.AddSeconds(timeOffsetSeconds);
                        var baseDate = new DateTime(1980, 1, 6, 0, 0, 0);
                        // Seconds since 1980-01-06 00:00, stored as an 8-byte double; this uses
                        // the local clock with no leap-second correction.
                        TimeSpan ttm = dateTimeStamp - baseDate;
                        // For example, a stamp exactly one day after the base date gives 86400.0.
                        var seconds = ttm.TotalSeconds;
                        var timestampBytes = BitConverter.GetBytes(seconds);
                        dataList.AddRange(timestampBytes);

                        //5 位置  24个字节  //用LLATOXYZ convert下不是同一坐标系，所以手动生成x y z
                        PosLocation location = ECEFProjection.LLA2ECEF(modelItem.Lat, modelItem.Lon, modelItem.Alt);
                        // Latitude, longitude and altitude are turned into earth-centred X, Y, Z.
                        // These are written as three 8-byte doubles, 24 bytes in all.
                        var xBytes = BitConverter.GetBytes(location.X);
                        var yBytes = BitConverter.GetBytes(location.Y);
                        var zBytes = BitConverter.GetBytes(location.Z);
                        dataList.AddRange(xBytes);
                        dataList.AddRange(yBytes);
                        dataList.AddRange(zBytes);

                        // Angles are stored in hundredths of a degree, truncated toward zero:
                        // 12.345 becomes 1234. Values beyond ±327.67 overflow Int16.
                        var rollBytes = BitConverter.GetBytes((Int16)(modelItem.Roll * 100));
                        var pitchBytes = BitConverter.GetBytes((Int16)(modelItem.Pitch * 100));
                        var yawBytes = BitConverter.GetBytes((Int16)(modelItem.Yaw * 100));
                        dataList.AddRange(rollBytes);
                        dataList.AddRange(pitchBytes);
                        dataList.AddRange(yawBytes);                       

                        // The fix-type byte is written as 0 for every record.
                        dataList.Add(0);//fix type

                        // Maps the Q text codes to quality bytes: 0→0, 16→1, 34→3, 50→4; any other
                        // code is written as 0.
                        if (modelItem.RTK == "0")//无效
                        {
                            dataList.Add(0);
                        }

                        else if (modelItem.RTK == "16")//单点
                        {
                            dataList.Add(1);
                        }
                        else if (modelItem.RTK == "34")//浮点
                        {
                            dataList.Add(3);
                        }
                        else if (modelItem.RTK == "50")//固定解
                        {
                            dataList.Add(4);
                        }
                        else
                        {
                            dataList.Add(0);
                        }

                        // Pads the record to 52 bytes: 1+1+2+8+24+6+1+1+4+4.
                        dataList.AddRange(new byte[4]); //4个byte 读文件有问题，先占着位
                        // At this point the buffer holds exactly 52 bytes, matching the record
                        // layout counted above.
                        fs.Write(dataList.ToArray(), 0, dataList.Count);
                        // Flushes after every record, so records already written stay in the file
                        // if a later row throws.
                        fs.Flush();
                    }
                }
                // True is returned only after every parsed row has been written.
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged and false is returned. Records written before the failure
                // stay in the file.
                Log.Error("CreateMrkFile error, posFile=" + posFileName + ", " + ex.Message + "||" + ex.StackTrace);
            }
            return false;
        }
    }
}
