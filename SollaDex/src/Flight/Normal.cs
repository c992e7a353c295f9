/*
 * Reads a flight's POS file and files each position record under its camera direction, then
 * derives the flight date and name from the records. ParserPOSFile empties the per-direction lists
 * and parses the file with the parser from GetFileParser. It keeps the parser's full list under
 * the file name, drains records into DicPOS, and then sets FlightDate. UnknowModelFlight adds
 * nothing to BaseFlight.
 */
using SollaDex.Imaging;
using SollaDex.POS;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using SollaDex.Device;

namespace SollaDex.Flight
{
    public class UnknowModelFlight: BaseFlight
    {
        public UnknowModelFlight() :base() { }
    }

    public class NormalFlight : BaseFlight
    {
        /// <summary>
        /// 解析POS文件
        /// </summary>
        public override void ParserPOSFile()
        {
            // Emptying the lists first stops a second parse of the same flight from adding
            // duplicate records.
            foreach (KeyValuePair<CameraDirection, List<POSInfo>> keyValue in DicPOS)
            {
                keyValue.Value.Clear();
            }

            IFileParser parser = GetFileParser();
            parser.ParseFile(POSFilePath);

            string fileName = Path.GetFileNameWithoutExtension(POSFilePath);
            //将POS 信息存储到 新的 map 中
            List<POSInfo> leftPosInfo = parser.GetAllPOS();
            // Only the first parse of a given file name is kept here; a later parse leaves the
            // stored list as it was.
            if (!DictPosInfos.ContainsKey(fileName))
                DictPosInfos.Add(fileName, leftPosInfo);

            POSInfo posInfo;
            while (parser.TryGetPOS(out posInfo))
            {
                if (posInfo.Direction != CameraDirection.None)
                {
                    DicPOS[posInfo.Direction].Add(posInfo);
                }
                else
                {
                    Log.Warn("POS文件中有不属于任何相机的POS：" + posInfo.ToString());
                }
            }

            List<POSInfo> posInfoTemps = GetAllPOS();
            if (posInfoTemps.Count != 0)
            {
                FlightDate = posInfoTemps.First().CreateTime;
                // Only a two-part name is rewritten: with "0101_3" and a first record dated March
                // 5, the name becomes "0305_3". Names with any other number of underscores are
                // left unchanged.
                string[] names = FlightName.Split('_');
                if (names.Length == 2)
                {
                    FlightName = FlightDate.ToString("MMdd") + "_" + names[1];
                }
            }
            else
            {
                // With no records, the date falls back to MinDate and FlightName is not changed.
                FlightDate = BaseFlightManager.MinDate;
            }

        }

    }
}
