/*
 * Parses a POS file into per-direction lists in DicPOS, clearing each list first. When the parser
 * reports direction data, a record goes only into its own direction's list. Without direction
 * data, every direction gets its own copy of the record with Direction set to that key. The flight
 * date and name are then taken from the first record of GetAllPOS.
 */
using System;
using System.Linq;
using SollaDex.Device;
using SollaDex.POS;

namespace SollaDex.Flight
{
    /// <summary>
    /// 视频测绘无人机航线
    /// </summary>
    public class VritualFlight : BaseFlight
    {
        public override void ParserPOSFile()
        {
            //POS

            DicPOS.Values.ToList().ForEach(x => { x.Clear(); });

            IFileParser fileParser = this.GetFileParser();
            fileParser.ParseFile(POSFilePath);
            while (fileParser.TryGetPOS(out POSInfo pos))
            {

                if (fileParser.HasDirection)
                {
                    if (pos.Direction != CameraDirection.None)
                    {
                        DicPOS[pos.Direction].Add(pos);
                    }
                    else
                    {
                        Log.Warn("POS文件中有不属于任何相机的POS：" + pos.ToString());
                    }
                }
                else
                {
                    DicPOS.ToList().ForEach(x =>
                    {
                        // Direction is set on the object returned by Copy, not on the parsed
                        // record, so pos itself keeps the direction it was parsed with.
                        POSInfo temp = pos.Copy();
                        temp.Direction = x.Key;
                        x.Value.Add(temp);
                    });
                }

            }

            var allPOS = this.GetAllPOS();
            if (allPOS.Count != 0)
            {
                FlightDate = allPOS.First().CreateTime;
                var path = this.FlightName.Split('_');
                if (path.Length == 2)
                {
                    FlightName = FlightDate.ToString("MMdd") + "_" + path[1];
                }
            }
            else
            {
                // With no records in any direction, the date falls back to MinDate and the name
                // stays unchanged.
                FlightDate = BaseFlightManager.MinDate;
            }
        }
    }
}
