/*
 * Builds a single-camera flight from a POS file. ParserPOSFile parses the file with the parser
 * from GetFileParser and keeps only the records facing down. It stores that list in DictPosInfos
 * under the file name, then sets the flight date and name from the first record. DownPOS and
 * DownImage then drive the count texts and CheckImageMatch. GetAllPOS and GetAllImage return new
 * lists built from those collections, so a caller that adds to or removes from the returned list
 * leaves the flight's own lists as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SollaDex.Device;
using SollaDex.Imaging;
using SollaDex.POS;

namespace SollaDex.Flight
{
    /// <summary>
    /// 单相机的航行器，为实现双相机与单相机快速切换功能，目前和 BaseFlight 同
    /// </summary>
    public class SingleCameraFlight : BaseFlight
    {
        /// <summary>
        /// 架次计数信息
        /// </summary>
        public override string Detail
        {
            get
            {
                // Only Chinese gets the Chinese text; every other language uses English.
                if (Config.Language == Language.Chinese)
                    return string.Format("POS：{0}，照片：{1}。", DownPOS.Count, DownImage.Count);
                else
                    return string.Format("POS:{0},Photo:{1}.", DownPOS.Count, DownImage.Count);
            }
        }

        /// <summary>
        /// POS详情文本
        /// </summary>
        public override string POSDetail
        {
            get
            {
                return string.Format("{0}", DownPOS.Count);
            }
        }

        /// <summary>
        /// 照片详情文本
        /// </summary>
        public override string PhotoDetail
        {
            get
            {
                return string.Format("{0}", DownImage.Count);
            }
        }

        public SingleCameraFlight()
        {
        }
        /// <summary>
        /// 解析POS文件，区分各个架次 单相机航线
        /// </summary>
        public override void ParserPOSFile()
        {
            //POS
            IFileParser fileParser = this.GetFileParser();
            fileParser.ParseFile(POSFilePath);
            // Records facing any other direction are dropped here, so they never reach DownPOS or
            // DictPosInfos.
            List<POSInfo> tempPOS = fileParser.GetAllPOS().Where(x => x.Direction == CameraDirection.Down).ToList();


            string fileName = Path.GetFileNameWithoutExtension(POSFilePath);
            // A file name that is already present keeps its first list, so parsing the same file
            // again does not replace that entry.
            if (!DictPosInfos.ContainsKey(fileName))
            {
                DictPosInfos.Add(fileName, tempPOS);
            }

            if (tempPOS.Count != 0)
            {
                FlightDate = tempPOS.First().CreateTime;
                // The name is rewritten only when it splits into exactly two parts on the
                // underscore. For example, "xx_A" becomes the first POS time as MMdd followed by
                // "_A". Any other shape of name is left unchanged.
                var path = this.FlightName.Split('_');
                if (path.Length == 2)
                {
                    FlightName = FlightDate.ToString("MMdd") + "_" + path[1];
                }
            }
            else
            {
                // With no down-facing POS, the date falls back to the manager's MinDate and the
                // name is left as it was.
                FlightDate = BaseFlightManager.MinDate;
            }

            //架次内部可能还有分割，这里不能Copy
            DownPOS.Clear();
            // DownPOS is cleared and refilled rather than replaced by a new list, so anything
            // holding this same list object sees the new records.
            DownPOS.AddRange(tempPOS);
        }

        public override bool CheckImageMatch()
        {
            // Only the counts are compared: 120 POS and 120 photos count as a match, and 120
            // against 119 does not.
            return DownPOS.Count == DownImage.Count;
        }

        /// <summary>
        /// 获取所有POS
        /// </summary>
        /// <returns></returns>
        public override List<POSInfo> GetAllPOS()
        {
            // A new list is built on each call, so callers can add or remove items without
            // changing DownPOS.
            return DownPOS.ToList();
        }

        /// <summary>
        /// 获取并刷新图像文件列表
        /// </summary>
        /// <returns></returns>
        /// <remarks>直接返回原文件会导致OOM,目前使用单相机不存在该问题</remarks>
        public override List<ImageInfo> GetAllImage()
        {           
            return DownImage.ToList();
        }
    }
}
