/*
 * Reads a comma-separated position file into one QXPOS per non-blank line, in file order. Blank
 * and whitespace-only lines are dropped before parsing, so they produce no entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SollaDex.Tool
{
    public class QXPOSFileParser
    {
        public static List<QXPOS> ParseFile(string filePath)
        {

            List<string> posStrs = new List<string>();

            using (StreamReader sr = new StreamReader(filePath))
            {

                while (!sr.EndOfStream)
                {
                    var strs = sr.ReadLine();
                    if (!string.IsNullOrWhiteSpace(strs))
                        posStrs.Add(strs);
                }

            }
            List<QXPOS> result = new List<QXPOS>();

            if (posStrs.Count > 0)
            {
                foreach (var str in posStrs)
                {
                    result.Add(GetPOS(str));
                }
            }


            return result;
        }

        /// <summary>
        /// Only a line with exactly 9 fields is filled in: id, date, time, latitude, longitude,
        /// altitude, pitch, roll, yaw. Any other field count still returns an entry, with every
        /// property left null. Fields are parsed with the current culture, and a field that cannot
        /// be parsed throws to the caller.
        /// </summary>
        public static QXPOS GetPOS(string str)
        {
            QXPOS result = new QXPOS();
            string[] strs = str.Split(new char[] { ',' });

            if (strs.Count() == 9)
            {
                result.Id = strs[0];
                result.Date = System.DateTime.Parse(strs[1]);
                result.Time = System.TimeSpan.Parse(strs[2]);
                result.Latitude = double.Parse(strs[3]);
                result.Longitude = double.Parse(strs[4]);
                result.AbsoluteAltitude = double.Parse(strs[5]);
                result.Pitch = double.Parse(strs[6]);
                result.Roll = double.Parse(strs[7]);
                result.Yaw = double.Parse(strs[8]);
            }

            return result;
        }
    }
}
