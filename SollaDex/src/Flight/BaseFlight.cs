/*
 * Holds one flight's positioning (POS) records and images as five per-direction lists, and turns
 * them into summaries, checks and export files. The constructor binds DicPOS and DicImage to the
 * same list instances as the named direction properties, so edits through either view are shared.
 * ParserPOSFile reads POSFilePath through the parser chosen by extension and gives every direction
 * its own copy of the full parsed set. The export methods copy POS entries from the images, number
 * groups, sort by time, fill missing ids, and then write through POSManager. Manager must be set
 * before RemoveSelf, or before GetFileParser handles a .txt or .csv path.
 */
using SollaDex.Device;
using SollaDex.Imaging;
using SollaDex.KML;
using SollaDex.POS;
using SollaDex.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SollaDex.Flight
{
    public class BaseFlight : IFlight
    {
        /// <summary>
        /// 巡检管理
        /// </summary>
        public BaseFlightManager Manager { get; set; }
        public string FlightName { get; set; } = "unnamed";
        public string ObsbinFilePath { get; set; }

        public int FlightIndex { get; set; }
        /// <summary>
        /// Removes the first FlightCustomContent.Length + 1 characters when the name contains the
        /// custom content anywhere. For example, with content "A" and name "A_0512_3", Substring(2,
        /// 6) gives "0512_3". Otherwise the name is returned unchanged.
        /// </summary>
        public string OrigFlightName
        {
            get
            {
                var part = "";
                if (!string.IsNullOrEmpty(FlightCustomContent) && FlightName.Contains(FlightCustomContent))
                {
                    part = FlightName.Substring(FlightCustomContent.Length + 1, FlightName.Length - FlightCustomContent.Length - 1);
                }
                else
                {
                    part = FlightName;
                }
                return part;
            }
        }
        public string FlightCustomContent { get; set; }
        public string POSFilePath { get; set; } = "";
        /// <summary>
        /// Returns the MD5 of the POS file's bytes as 32 uppercase hex characters, with
        /// BitConverter's dashes removed. It returns an empty string when the file does not exist.
        /// FileShare.ReadWrite lets the file be read while another handle has it open for writing.
        /// </summary>
        public string Hash
        {
            get
            {
                if (File.Exists(POSFilePath))
                {
                    MD5 md5 = MD5.Create();
                    FileStream fs = new FileStream(POSFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    string hash = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
                    fs.Close(); fs.Dispose();
                    return hash;
                }
                return "";
            }
        }
        public DateTime FlightDate { get; set; } = BaseFlightManager.MinDate;
        /// <summary>
        /// Builds one "name：count" entry per DicPOS key, with names looked up in
        /// Camera.DirectionName. The Chinese branch ends each entry with a full-width semicolon,
        /// and the other branch uses "; ".
        /// </summary>
        public virtual string POSDetail
        {
            get
            {
                String info = "";
                if (Config.Language == Language.Chinese) //中文
                {
                    foreach (var item in DicPOS)
                    {
                        info += $"{Camera.DirectionName[item.Key]}：{item.Value.Count}；";
                    }
                }
                else
                {
                    foreach (var item in DicPOS)
                    {
                        info += $"{Camera.DirectionName[item.Key]}：{item.Value.Count}; ";
                    }
                }

                return info;
            }
        }
        public virtual string PhotoDetail
        {
            get
            {
                String info = "";
                if (Config.Language == Language.Chinese) //中文
                {
                    foreach (var item in DicImage)
                    {
                        info += $"{Camera.DirectionName[item.Key]}：{item.Value.Count}；";
                    }
                }
                else
                {
                    foreach (var item in DicImage)
                    {
                        info += $"{Camera.DirectionName[item.Key]}：{item.Value.Count}; ";
                    }
                }

                return info;
            }
        }
        /// <summary>
        /// Writes POS counts on the first line and photo counts on the second, separated by CRLF.
        /// The English branch prints the enum name of the direction instead of
        /// Camera.DirectionName.
        /// </summary>
        public virtual string Detail
        {
            get
            {
                String info = "";
                if (Config.Language == Language.Chinese) //中文
                {
                    foreach (var item in DicPOS)
                    {
                        info += $"{Camera.DirectionName[item.Key]}POS  ：{item.Value.Count}；";
                    }
                    info += "\r\n";
                    foreach (var item in DicImage)
                    {
                        info += $"{Camera.DirectionName[item.Key]}照片：{item.Value.Count}；";
                    }
                }
                else
                {
                    foreach (var item in DicPOS)
                    {
                        info += $"{item.Key} POS: {item.Value.Count}; ";
                    }
                    info += "\r\n";
                    foreach (var item in DicImage)
                    {
                        info += $"{item.Key} Photo: {item.Value.Count}; ";
                    }
                }
                return info;
            }
        }
        /// <summary>
        /// These lists are the same objects stored in DicPOS by the constructor. Assigning a new
        /// list through a setter leaves DicPOS pointing at the old one.
        /// </summary>
        public List<POSInfo> FrontPOS { get; set; } = new List<POSInfo>();
        public List<POSInfo> BackPOS { get; set; } = new List<POSInfo>();
        public List<POSInfo> LeftPOS { get; set; } = new List<POSInfo>();
        public List<POSInfo> RightPOS { get; set; } = new List<POSInfo>();
        public List<POSInfo> DownPOS { get; set; } = new List<POSInfo>();
        public Dictionary<CameraDirection, List<POSInfo>> DicPOS { get; set; } = new Dictionary<CameraDirection, List<POSInfo>>();

        /// <summary>
        /// These lists are shared with DicImage in the same way that the POS lists are shared with
        /// DicPOS.
        /// </summary>
        public List<ImageInfo> FrontImage { get; set; } = new List<ImageInfo>();
        public List<ImageInfo> BackImage { get; set; } = new List<ImageInfo>();
        public List<ImageInfo> LeftImage { get; set; } = new List<ImageInfo>();
        public List<ImageInfo> RightImage { get; set; } = new List<ImageInfo>();
        public List<ImageInfo> DownImage { get; set; } = new List<ImageInfo>();
        public Dictionary<CameraDirection, List<ImageInfo>> DicImage { get; set; } = new Dictionary<CameraDirection, List<ImageInfo>>();
        public Dictionary<CameraDirection, double> DicQuality { get; set; } = new Dictionary<CameraDirection, double>();
        public Dictionary<string, List<POSInfo>> DictPosInfos { get; set; } = new Dictionary<string, List<POSInfo>>();

        /// <summary>
        /// Registers exactly the five directions Front, Back, Left, Right and Down. Later code
        /// indexes these dictionaries by those keys only.
        /// </summary>
        public BaseFlight()
        {
            DicPOS[CameraDirection.Front] = FrontPOS;
            DicPOS[CameraDirection.Back] = BackPOS;
            DicPOS[CameraDirection.Left] = LeftPOS;
            DicPOS[CameraDirection.Right] = RightPOS;
            DicPOS[CameraDirection.Down] = DownPOS;

            DicImage[CameraDirection.Front] = FrontImage;
            DicImage[CameraDirection.Back] = BackImage;
            DicImage[CameraDirection.Left] = LeftImage;
            DicImage[CameraDirection.Right] = RightImage;
            DicImage[CameraDirection.Down] = DownImage;
        }
        /// <summary>
        /// POS文件解析
        /// </summary>
        public virtual void ParserPOSFile()
        {
            // POSFilePath needs an extension that GetFileParser recognises, because for any other
            // extension the parser is null.
            var parser = GetFileParser();
            parser.ParseFile(POSFilePath);
            var allPos = parser.GetAllPOS();
            if (allPos.Count != 0)
            {
                // The flight date comes from the first parsed record's CreateTime.
                FlightDate = allPos.First().CreateTime;
                // Only names with exactly one underscore are rewritten, and the date replaces the
                // first part. For example, "flight_3" flown on 5 March becomes "0305_3".
                var strArray = FlightName.Split('_');
                if (strArray.Length == 2)
                {
                    FlightName = FlightDate.ToString("MMdd") + "_" + strArray[1];
                }
            }
            else
            {
                FlightDate = BaseFlightManager.MinDate;
            }


            // Casting 0..4 to CameraDirection relies on Front through Down having those values, so
            // that they match the keys set in the constructor. Each direction receives its own
            // copies of the records. That way, setting Direction on one copy does not change the
            // others. Clear plus AddRange keeps the same list instance, so the named properties
            // stay in step.
            for (int i = 0; i < 5; i++)
            {
                var direction = (CameraDirection)i;
                DicPOS[direction].Clear();
                DicPOS[direction].AddRange(allPos.Select(x => x.Copy()));
                DicPOS[direction].ForEach(x => x.Direction = direction);
            }
        }
        /// <summary>
        /// Compares counts only, not contents. The result is true when every direction has as many
        /// POS records as images, including when both are empty.
        /// </summary>
        public virtual bool CheckImageMatch()
        {
            for (int i = 0; i < 5; i++)
            {
                var direction = (CameraDirection)i;
                if (DicPOS[direction].Count != DicImage[direction].Count) return false;
            }

            return true;
        }

        /// <summary>
        /// Flattens the lists in dictionary order. After ParserPOSFile, each direction holds the
        /// full parsed set, so the result is five times the parsed count.
        /// </summary>
        public virtual List<POSInfo> GetAllPOS()
        {
            return DicPOS.Values.SelectMany(x => x).ToList();
        }
        public virtual List<ImageInfo> GetAllImage()
        {
            return DicImage.Values.SelectMany(x => x).ToList();
        }

        /// <summary>
        /// 删除自己
        /// </summary>
        public void RemoveSelf()
        {
            // Manager must be non-null here.
            Manager.RemoveFlight(this);
        }

        public IFileParser GetFileParser()
        {
            // The extension is lowercased, so ".TXT" and ".txt" select the same parser. A new
            // parser is built on each call.
            string extension = Path.GetExtension(POSFilePath).ToLower();
            switch (extension)
            {
                case ".txt":
                case ".csv":
                    var posfile = new POSFileParser();
                    // Encrypted POS reading is turned on only when the device is a backup device
                    // and also allows decryption.
                    if (Manager.Device.IsBackupDevice && Manager.Device.AllowDecrept)
                    {
                        posfile.IsEncryptPOS = true;
                    }
                    return posfile;
                case ".mrk":
                    return new MarkFileParser();
                case ".xls":
                case ".xlsx":
                    return new ExcelFileParser();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="path"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ExportPOS(string path, CopyConfig CopyConfig, KMLFilter KMLFilter, out string msg)
        {
            msg = "";
            // Copies each image's TransferedPOS and skips images without one. Setting Group and Id
            // below therefore changes only these copies, not the images' own records.
            Dictionary<CameraDirection, List<POSInfo>> dicPOS = new Dictionary<CameraDirection, List<POSInfo>>
            {
                { CameraDirection.Front, FrontImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Back, BackImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Left, LeftImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Right, RightImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Down, DownImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() }
            };
            // When every record in a direction has Group 0, the records are numbered 1..n in image
            // order. The third Front and third Back images then share group 3. An empty direction
            // passes the All check but gets no numbers.
            dicPOS.ToList().ForEach(pair =>
           {
               if (pair.Value.All(x => x.Group == 0))
                   for (int i = 0; i < pair.Value.Count; i++)
                       if (pair.Value[i] != null)
                           pair.Value[i].Group = i + 1;
           });
            // The second OrderBy becomes the primary key. Because LINQ ordering is stable, the
            // records end up sorted by CreateTime, with ties kept in Group order.
            List<POSInfo> listPOS = dicPOS.Values.SelectMany(x => x).OrderBy(x => x.Group).OrderBy(x => x.CreateTime).ToList();
            // FindAll with an always-true predicate makes a separate list. Records can then be
            // removed from it while listPOS is being enumerated.
            var POSTemp = listPOS.FindAll(p => true);
            foreach (var item in listPOS)
            {
                // A record is kept when its RTK flag is at least the configured level, it is not
                // below the low-height limit (if IgnoreLow is set), and KMLFilter accepts it.
                if (item.RtkFlag >= (int)CopyConfig.CopyRtkLevel   //数据等级
                    && !(CopyConfig.IgnoreLow && item.RelativeAltitude < CopyConfig.IgnoreLowHeight) //相对高度
                    && KMLFilter.CheckInKML(item)   //区域
                    )
                {
                    continue;
                }
                // Records that fail the filters are dropped only when IgnoreRemove is set. Without
                // that setting, the filters leave the list unchanged.
                if (CopyConfig.IgnoreRemove)
                {
                    POSTemp.Remove(item);
                }
            }
            listPOS = POSTemp;
            // Ids are generated only when every record lacks one, as six-digit sequence numbers
            // such as "000001". If any single record has an id, none are filled.
            if (listPOS.All(x => string.IsNullOrWhiteSpace(x.Id)))
            {
                for (int i = 0; i < listPOS.Count; i++)
                {
                    listPOS[i].Id = (i + 1).ToString("D6");
                }
            }
            bool isSucess = false;
            string msg1 = "", msg2 = "", msg3 = "";

            // The three writes run in order and stop at the first one that fails. The messages
            // from the steps that ran are joined into msg.
            if (POSManager.SaveCCPOSToFile(listPOS, path, out msg1)
             && POSManager.SavePOSToFile(listPOS, path, out msg2)
             && POSManager.SavePOSCVS(path, out msg3)
                )
            {
                isSucess = true;
            }
            msg = msg1 + msg2 + msg3;
            return isSucess;
        }
        /// <summary>
        /// Follows the same copy, group and sort steps as ExportPOS, without the RTK, height or KML
        /// filters. Missing ids are taken from each record's TransferedId.
        /// </summary>
        public bool ExportSinglePOS(string path, out string msg)
        {
            msg = "";
            Dictionary<CameraDirection, List<POSInfo>> dicPOS = new Dictionary<CameraDirection, List<POSInfo>>
            {
                { CameraDirection.Front, FrontImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Back, BackImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Left, LeftImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Right, RightImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                { CameraDirection.Down, DownImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() }
            };
            dicPOS.ToList().ForEach(pair =>
            {
                if (pair.Value.All(x => x.Group == 0))
                    for (int i = 0; i < pair.Value.Count; i++)
                        if (pair.Value[i] != null)
                            pair.Value[i].Group = i + 1;
            });
            List<POSInfo> listPOS = dicPOS.Values.SelectMany(x => x).OrderBy(x => x.Group).OrderBy(x => x.CreateTime).ToList();
            if (listPOS.All(x => string.IsNullOrWhiteSpace(x.Id)))
            {
                for (int i = 0; i < listPOS.Count; i++)
                {
                    listPOS[i].Id = listPOS[i].TransferedId;
                }
            }
            bool isSucess = false;
            string msg1 = "", msg2 = "", msg3 = "";

            if (POSManager.SaveCCPOSToFile(listPOS, path, out msg1)
             && POSManager.SavePOSToFile(listPOS, path, out msg2)
             && POSManager.SavePOSCVS(path, out msg3)
                )
            {
                isSucess = true;
            }
            msg = msg1 + msg2 + msg3;
            return isSucess;
        }
        /// <summary>
        /// 导出原始POS
        /// </summary>
        /// <param name="path"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ExportOriginPOS(string path, out string msg)
        {
            msg = "";
            // Starts from the images' original POS instead of TransferedPOS. No filtering is
            // applied, and the grouping, sorting and id steps match ExportPOS.
            Dictionary<CameraDirection, List<POSInfo>> dicPOS = new Dictionary<CameraDirection, List<POSInfo>>
            {
                { CameraDirection.Front, FrontImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                { CameraDirection.Back, BackImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                { CameraDirection.Left, LeftImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                { CameraDirection.Right, RightImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                { CameraDirection.Down, DownImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() }
            };
            dicPOS.ToList().ForEach(pair =>
            {
                if (pair.Value.All(x => x.Group == 0))
                    for (int i = 0; i < pair.Value.Count; i++)
                        if (pair.Value[i] != null)
                            pair.Value[i].Group = i + 1;
            });
            List<POSInfo> listPOS = dicPOS.Values.SelectMany(x => x).OrderBy(x => x.Group).OrderBy(x => x.CreateTime).ToList();
            if (listPOS.All(x => string.IsNullOrWhiteSpace(x.Id)))
            {
                for (int i = 0; i < listPOS.Count; i++)
                {
                    listPOS[i].Id = (i + 1).ToString("D6");
                }
            }

            bool isSucess = false;
            string msg1 = "", msg2 = "", msg3 = "";

            if (POSManager.SaveCCPOSToFile(listPOS, path, out msg1)
             && POSManager.SavePOSToFile(listPOS, path, out msg2)
             && POSManager.SavePOSCVS(path, out msg3)
                )
            {
                isSucess = true;
            }
            msg = msg1 + msg2 + msg3;
            return isSucess;
        }
        /// <summary>
        /// 导出备份格式POS（可选原始POS）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ExportBackUpPOS(string path, out string msg, bool isOrigin = false)
        {
            // isOrigin chooses between the images' original POS and their TransferedPOS as the
            // source of the copies.
            Dictionary<CameraDirection, List<POSInfo>> dicPOS;
            if (isOrigin)
            {
                dicPOS = new Dictionary<CameraDirection, List<POSInfo>>
                {
                    { CameraDirection.Front, FrontImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                    { CameraDirection.Back, BackImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                    { CameraDirection.Left, LeftImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                    { CameraDirection.Right, RightImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() },
                    { CameraDirection.Down, DownImage.Where(x => x.POS != null).Select(x => x.POS.Copy()).ToList() }
                };
            }
            else
            {
                dicPOS = new Dictionary<CameraDirection, List<POSInfo>>
                {
                    { CameraDirection.Front, FrontImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                    { CameraDirection.Back, BackImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                    { CameraDirection.Left, LeftImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                    { CameraDirection.Right, RightImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() },
                    { CameraDirection.Down, DownImage.Where(x => x.TransferedPOS != null).Select(x => x.TransferedPOS.Copy()).ToList() }
                };
            }
            dicPOS.ToList().ForEach(pair =>
            {
                if (pair.Value.All(x => x.Group == 0))
                    for (int i = 0; i < pair.Value.Count; i++)
                        if (pair.Value[i] != null)
                            pair.Value[i].Group = i + 1;
            });
            List<POSInfo> listPOS = dicPOS.Values.SelectMany(x => x).OrderBy(x => x.Group).OrderBy(x => x.CreateTime).ToList();
            if (listPOS.All(x => string.IsNullOrWhiteSpace(x.Id)))
            {
                for (int i = 0; i < listPOS.Count; i++)
                {
                    listPOS[i].Id = (i + 1).ToString("D6");
                }
            }

            // Writes the sorted list in a single POSManager call, which also supplies msg
            // directly.
            return POSManager.SaveQXPOSToFile(listPOS, path, out msg);
        }

        /// <summary>
        /// 计算POS中的质量参数
        /// </summary>
        public void CalcPrecision()
        {
            // Works on every direction's records together. After ParserPOSFile, each parsed record
            // is counted once per direction.
            var all = GetAllPOS();
            List<int> rtklevels = all.Select(o => o.RtkFlag).ToList();
            // The share of records whose RTK flag equals 50. For example, 8 of 10 gives 0.8. With
            // no records the double division is 0/0, which gives NaN rather than an exception.
            int cnt50 = rtklevels.Where(o => o == 50).ToList().Count;
            double rate50 = (double)cnt50 / rtklevels.Count();

            List<double> latErrors = all.Select(o => o.RtkStdLat).ToList();
            // The latitude and longitude shares count standard deviations below 0.02, and the
            // height share below uses 0.04.
            int cntLatErr = latErrors.Where(o => o < 0.02).ToList().Count;
            double rateLat = (double)cntLatErr / latErrors.Count();

            List<double> lonErrors = all.Select(o => o.RtkStdLon).ToList();
            int cntLonErr = lonErrors.Where(o => o < 0.02).ToList().Count;
            double rateLon = (double)cntLonErr / lonErrors.Count();


            List<double> attErrors = all.Select(o => o.RtkStdHgt).ToList();
            int cntAttErr = attErrors.Where(o => o < 0.04).ToList().Count;
            double rateAtt = (double)cntAttErr / attErrors.Count();
        }
    }
}
