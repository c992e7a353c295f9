/*
 * Holds a set of KMLRegion areas and answers whether a position falls in any of them. Regions come
 * either from a KML file or from a list of positions, and a region is added only when its own
 * setup succeeds. Clip reapplies a border offset to every stored region.
 */
using SollaDex.POS;
using System.Collections.Generic;

namespace SollaDex.KML
{
    public class KMLFilter
    {
        public List<KMLRegion> KMLList { get; set; } = new List<KMLRegion>();
        private object objLock = new object();

        public void ResetKML()
        {
            KMLList.Clear();
        }

        public bool ReadKML(string filePath, out string msg)
        {
            var newKML = new KMLRegion();
            var ret = newKML.ReadFile(filePath, out msg);
            if (ret)
            {
                KMLList.Add(newKML);
            }
            return ret;
        }

        public bool CreateRegionFromPOS(List<POSInfo> lstPOS, out string msg)
        {
            KMLRegion kmlRegion = new KMLRegion();

            if (!kmlRegion.CreateByPOS(lstPOS, out msg))
            {
                Log.Warn("使用POS生成KML失败");
                Log.Warn(msg);
                return false;
            }
            KMLList.Add(kmlRegion);
            return true;
        }

        /// <summary>
        /// Every region is clipped even after one fails. Results are combined with AND, and each
        /// non-blank message is appended on its own line.
        /// </summary>
        public bool Clip(double delta, out string msg)
        {
            bool ret = true;
            msg = "";
            foreach (var kml in KMLList)
            {
                string kmsg;
                ret &= kml.Clip(delta, out kmsg);

                if (!string.IsNullOrWhiteSpace(kmsg))
                    msg += kmsg + "\r\n";
            }
            return ret;
        }

        /// <summary>
        /// With no regions loaded every position passes; otherwise the first region that contains
        /// the position ends the search.
        /// </summary>
        public bool CheckInKML(POSInfo pos)
        {
            if (KMLList.Count == 0)
                return true;

            bool ret = false;
            lock (objLock)
            {
                foreach (var kml in KMLList)
                {
                    if (kml.CheckInRegion(pos))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
