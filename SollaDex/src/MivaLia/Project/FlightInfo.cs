/*
 * Builds the record for one flight from a folder on disk. The constructor stores the id and path,
 * wraps the first file whose path contains "BlockImport" in a BlockDetail, and then collects the
 * JPG images from subfolders with one of ten fixed names as ImageDetail objects. Those subfolders
 * are scanned by parallel tasks, which append to one shared list under objLock. After every task
 * finishes, the first image in the list is opened to read FlightTime from its EXIF capture time.
 * PhotoCount and Sizes are recomputed from imageDetails on each read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text;
namespace SollaDex.MivaLia.Project
{
    public class FlightInfo
    {
        /// <summary>
        /// 强制固定使用此格式
        /// </summary>
        public string projectId { get; set; }

        /// <summary>
        /// 架次文件夹名称
        /// </summary>
        public string name { get { if (!string.IsNullOrEmpty(folderPath)) {
                    // Takes the text after the last backslash, so "D:\Data\F01" gives "F01". With
                    // no backslash, LastIndexOf is -1 and the whole path is returned. A trailing
                    // backslash gives an empty name.
                    return folderPath.Substring(folderPath.LastIndexOf('\\') + 1, folderPath.Length - folderPath.LastIndexOf('\\') - 1);
                } return ""; } }
        /// <summary>
        /// 架次路径
        /// </summary>
        public string folderPath { get; set; }

        public BlockDetail blockDetail { get; set; }

        /// <summary>
        /// 架次图片集合
        /// </summary>
        public List<ImageDetail> imageDetails { get; set; }

        /// <summary>
        /// 架次POS点数
        /// </summary>
        public int PhotoCount
        {
            get
            {
                // imageDetails stays null when the constructor fails before GetImages returns, so
                // the count falls back to 0.
                if (imageDetails == null)
                {
                    return 0;
                }
                return imageDetails.Count;
            }
        }

        /// <summary>
        /// 架次航片总大小
        /// </summary>
        public double Sizes { get { if (imageDetails == null) return 0; return imageDetails.Sum(o => o.fileSize); } }
        /// <summary>
        /// 架次时间
        /// </summary>
        public DateTime FlightTime { get; set; }
        /// <summary>
        /// Guards the shared images list that the parallel tasks in GetImages append to.
        /// </summary>
        private object objLock=new object();
        public FlightInfo(string id,string path)
        {
            try
            {
                projectId = id;
                folderPath = path;
                // Contains is tested against the full file path, not only the file name, and only
                // the first match is used.
                var q = Directory.GetFiles(folderPath).ToList().Where(o => o.Contains("BlockImport")).FirstOrDefault();
                if (!string.IsNullOrEmpty(q))
                {
                    blockDetail = new BlockDetail(this.projectId, q);
                }
                // Any exception here, or one from a scan task that Task.WaitAll rethrows, lands in
                // the catch below. That leaves imageDetails null and FlightTime at its default.
                imageDetails = GetImages();
            }
            catch (Exception ex)
            {

                Log.Error("MivaLia：生成架次失败" + ex.Message);
            }
        }


        private List<ImageDetail> GetImages()
        {
            List<ImageDetail> images = new List<ImageDetail>();
            var dirs = Directory.GetDirectories(this.folderPath);
            var ts = new List<Task>();
            foreach (var item in dirs)
            {
                if (Directory.Exists(item))
                {
                    // Only subfolders whose last path segment is one of these ten names are
                    // scanned; any other subfolder is ignored.
                    switch (item.Split('\\').Last())
                    {
                        case "left":
                        case "q":
                        case "right":
                        case "h":
                        case "front":
                        case "x":
                        case "back":
                        case "y":
                        case "down":
                        case "z":
                            var task = new Task(() => {
                                // Searches recursively and sorts by file name within this folder
                                // only. Folders are appended in the order their tasks finish, so
                                // the combined list is not ordered across folders.
                                var imgs = Directory.GetFiles(item, "*.JPG", SearchOption.AllDirectories).Select(x => new ImageDetail(projectId, new FileInfo(x))).OrderBy(x=>x.name).ToList();
                                lock (objLock)
                                {
                                    images.AddRange(imgs);
                                }
                            });
                            ts.Add(task);
                            task.Start();
                            break;
                    }
                }
            }
            // Blocks until every folder scan has finished; a failure in any task surfaces here as
            // an AggregateException.
            Task.WaitAll(ts.ToArray());
            // FlightTime comes from whichever image ends up first, which depends on the order in
            // which the tasks completed.
            GetTime(images.FirstOrDefault());
            return images;
        }

        private void GetTime(ImageDetail imageDetail)
        {
            try
            {
                // An empty flight leaves FlightTime at default(DateTime).
                if (imageDetail == null) return;
                Image img = Image.FromFile(imageDetail.fullName);
                var properties = img.PropertyItems;
                // 36867 is the EXIF DateTimeOriginal tag. GetPropertyItem throws if the image
                // lacks it, and the catch then leaves FlightTime unchanged.
                var dateTimeOriginal = img.GetPropertyItem(36867).Value;
                // EXIF stores this time as ASCII "yyyy:MM:dd HH:mm:ss" followed by a null byte,
                // which is trimmed before exact parsing with the invariant culture.
                var dataTime = DateTime.ParseExact(Encoding.ASCII.GetString(dateTimeOriginal).Trim('\0'), "yyyy:MM:dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                FlightTime = dataTime;
                img.Dispose();
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }
}
    }
}
