/*
 * Decodes a binary mark file of fixed 48-byte records into POSList. Each record yields an Id and
 * Direction from its group and camera code, CreateTime from its timestamp, latitude, longitude and
 * altitude from its ECEF position, and roll, pitch and yaw from its attitude. ParseFile clears the
 * list and resets Pointer first. TryGetPOS and GetAllPOS then read the result, and WriteToFile
 * writes it in the same CSV layout as ExcelFileParser.
 */
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SollaDex.POS
{
    public class MarkFileParser : IFileParser
    {

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 指针
        /// </summary>
        public int Pointer { get; set; }

        public List<POSInfo> POSList { get; set; } = new List<POSInfo>();

        public bool HasDirection => true;

        public void ParseFile(string filePath)
        {
            FilePath = filePath;
            POSList.Clear();
            Pointer = 0;
            byte[] buffer;
            // FileShare.ReadWrite lets the file be read while another handle still has it open for
            // writing.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read,FileShare.ReadWrite))
            {
                // A length that is not a whole number of records is rejected before any record is
                // read, so POSList stays empty.
                if(fs.Length % 48 != 0)
                {
                    Log.Warn($"Mark文件({FilePath})长度不是48的整数倍");
                    return;
                }
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
            }
            var tempBuffer = new byte[48];
            for(int i=0;i< buffer.Length; i+=48)
            {
                Array.Copy(buffer, i, tempBuffer, 0, 48);
                // Each record must begin with the byte 64. At the first record that does not,
                // parsing stops and keeps the records already added. Returning here also skips the
                // direction pass at the end.
                if(tempBuffer[0] != 64)
                {
                    Log.Warn($"Mark文件({FilePath})帧头格式错误");
                    return;
                }
                POSInfo pos = new POSInfo();
                // Bytes 2–3 hold the group as an unsigned 16-bit value in the machine's byte
                // order.
                pos.Group = BitConverter.ToUInt16(tempBuffer, 2);
                // Byte 1 is the camera code. Code 0 uses the group itself as Id. Codes 1–5 number
                // five cameras per group: group 3 with code 2 gives (3−1)×5+2 = 12. Any other code
                // ends parsing the same way a bad first byte does.
                switch (tempBuffer[1])
                {
                    case 0:
                        pos.Id = pos.Group.ToString();
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        pos.Id = (((pos.Group - 1) * 5) + tempBuffer[1]).ToString();
                        break;
                    default:
                        Log.Warn($"Mark({FilePath})方向格式错误");
                        return;
                }
                switch (tempBuffer[1])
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
                        return;
                }
                // A record whose Id and Direction are already present is ignored, so the first
                // copy of a repeated group and code wins.
                if(POSList.Any(p=>p.Direction == pos.Direction && p.Id == pos.Id) == false)
                {
                    // Bytes 4–11 are a double of seconds, added to the GPS epoch set in dt.
                    var t = BitConverter.ToDouble(tempBuffer, 4);
                    //取时间
                    DateTime dt = new DateTime(1980, 1, 6, 0, 0, 0);
                    dt = dt.AddSeconds(t);
                    pos.CreateTime = dt;
                    // Bytes 12–35 are X, Y, Z as doubles. Each is divided by 1000 before ECEF2LLA.
                    // Latitude and longitude are rounded to 8 decimals, and the returned altitude
                    // is multiplied by 1000 and rounded to 3.
                    double ecef_x = BitConverter.ToDouble(tempBuffer, 12);
                    //占用f64 8byte
                    double ecef_y = BitConverter.ToDouble(tempBuffer, 20);
                    //占用f64 8byte
                    double ecef_z = BitConverter.ToDouble(tempBuffer, 28);
                    //解析结果单位为mm
                    ECEFProjection.ECEF2LLA(ecef_x / 1000, ecef_y / 1000, ecef_z / 1000, out double lat, out double lon, out double alt);
                    pos.Latitude =Math.Round(lat,8);
                    pos.Longitude = Math.Round(lon, 8);
                    pos.AbsoluteAltitude = Math.Round(alt*1000,3);
                    //Roll
                    var roll = BitConverter.ToInt16(tempBuffer, 36);
                    //Pitch
                    var pitch = BitConverter.ToInt16(tempBuffer, 38);
                    //Yaw
                    var yaw = BitConverter.ToInt16(tempBuffer, 40);
                    // Bytes 36–41 are signed 16-bit values scaled by 100, so a raw −4550 becomes
                    // −45.5.
                    pos.Roll = roll / 100.0;
                    pos.Pitch = pitch / 100.0;
                    pos.Yaw = yaw / 100.0;
                    pos.HasIMU = true;
                    // Byte 43 is the quality code: 0 or unknown →0, 1 or 2 →16, 3 →34, 4 →50.
                    switch (tempBuffer[43])
                    {
                        case 0:
                            pos.RtkFlag = 0;
                            break;
                        case 1:
                        case 2:
                            pos.RtkFlag = 16;
                            break;
                        case 3:
                            pos.RtkFlag = 34;
                            break;
                        case 4:
                            pos.RtkFlag = 50;
                            break;
                        default:
                            pos.RtkFlag = 0;
                            break;
                    }
                    // With quality 0 the position is cleared to null. PosHelper.Transfer then
                    // returns such a record without shifting it.
                    if (pos.RtkFlag == 0)
                    {
                        pos.Latitude = null;
                        pos.Longitude = null;
                        pos.AbsoluteAltitude = null;
                    }
                    POSList.Add(pos);
                }
                
            }
            // This is the same direction pass as in ExcelFileParser. A list where every record has
            // code 0 (None) becomes all Down; in a mixed list the None records are removed.
            if (POSList.Count != 0)
            {
                if (POSList.All(x => x.Direction == CameraDirection.None))
                {
                    //文件名称可能不对
                    POSList.ForEach(x => x.Direction = CameraDirection.Down);
                }
                else
                {
                    POSList.Where(x => x.Direction == CameraDirection.None).ToList().ForEach(x => POSList.Remove(x));
                }
            }
        }

        public List<POSInfo> GetAllPOS()
        {
            return POSList;
        }

        public bool TryGetPOS(out POSInfo pos)
        {
            // Iterates in list order from Pointer. Past the end it returns false with a new
            // POSInfo instead of null.
            if (Pointer < POSList.Count)
            {
                pos = POSList[Pointer];
                Pointer++;
                return true;
            }
            pos = new POSInfo();
            return false;
        }

        /// <summary>
        /// 计算校验值
        /// </summary>
        /// <returns></returns>
        private byte CheckSum(byte[] buffer)
        {
            byte ret = 0;
            //校验
            for (int i = 0; i < buffer.Length; i++)
            {
                // Rotates the running byte left by two bits and XORs in the next byte. For
                // example, 0x81 rotates to 0x06 before the XOR. An empty buffer gives 0.
                ret = (byte)(((ret << 2) | (ret >> 6)) ^ (buffer[i]));
            }
            return ret;
        }

        public void WriteToFile(string newPath, bool writeHeader = true, bool writeOnlyDefined = true)
        {
            // Overwrites newPath with a header and one CSV line per record. Cleared positions
            // print as empty fields.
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
