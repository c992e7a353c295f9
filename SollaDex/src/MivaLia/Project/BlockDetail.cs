/*
 * Loads one block workbook into a list of photo poses, a list of camera groups and a
 * coordinate-system id, and packages them as a POSInfo. The constructor stores the project id and
 * path and calls ReadBlock at once. ReadBlock reads the photo sheet, then the group sheet, then
 * the coordinate sheet through ExcelHelper. Folder paths collected from the photo rows by group
 * name are then copied into each group's groupPath, so the photo sheet has to be read first.
 * PosCount and posInfo read the lists that ReadBlock fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// Block文件内容
    /// </summary>
    public class BlockDetail
    {
        /// <summary>
        /// 工程唯一Id
        /// </summary>
        public string projectId { get; set; }

        /// <summary>
        /// 块名称即文件名 不含扩展名
        /// </summary>
        public string name
        {
            get
            {
                // Returns an empty string when no path is set; for example "dir\blockA.xlsx" gives
                // "blockA".
                if(!string.IsNullOrEmpty(filePath))
                    return System.IO.Path.GetFileNameWithoutExtension(filePath);
                return "";
            }
        }

        /// <summary>
        /// 坐标系标识符
        /// </summary>
        public string crsId { get; set; }


        /// <summary>
        /// 文件名
        /// </summary>
        public string filePath { get; set; }

        /// <summary>
        /// pos条数
        /// </summary>
        public int PosCount
        {
            get
            {
                // ReadBlock leaves posList set, even when reading fails partway.
                return posList.Count;
            }
        }



        /// <summary>
        /// 像片集合
        /// </summary>
        public List<PhotoInfo> posList { get; set; }

        /// <summary>
        /// 镜头集合
        /// </summary>
        public List<PhotoGroup> photoGroupList { get; set; }

        /// <summary>
        /// POS文件信息
        /// </summary>
        public POSInfo posInfo
        {
            get
            {
                // Each read builds a new POSInfo with arrays copied from the current lists, so
                // ToArray throws if either list is still null.
                return new POSInfo()
                    {
                        posList = this.posList.ToArray(),
                        photoGroupList = this.photoGroupList.ToArray(),
                        crsId = this.crsId,
                        projectId =this.projectId
                    };
            }
        }



        /// <summary>
        /// Reads the workbook right away; errors are only logged, so the lists may be left
        /// partly filled or empty and crsId unset.
        /// </summary>
        public BlockDetail(string id, string path)
        {
            // filePath must be set before ReadBlock runs, because ReadBlock opens the workbook
            // from it.
            projectId = id;
            filePath = path;
            ReadBlock();
        }


        /// <summary>
        /// 读取block
        /// </summary>
        public void ReadBlock()
        {
            // This is created before the try, so an exception thrown here is not handled by the
            // catch below.
            ExcelHelper eh = new ExcelHelper(filePath);
            // These hold one folder per camera direction; they are filled from photo rows and
            // later copied into the matching groups.
            string xPath = "";
            string qPath = "";
            string hPath = "";
            string yPath = "";
            string zPath = "";
            string strName = "";
            try
            {
                //1.读取data工作簿
                System.Data.DataTable data = eh.ExcelToDataTable(1);
                // Sheet index 1 holds one photo per row. It is read before the group sheet (index
                // 0) because the groups take their folders from these rows.
                this.posList = new List<PhotoInfo>();
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        System.Data.DataRow rowItem = data.Rows[i];
                        PhotoInfo info = new PhotoInfo();
                        // Column 2 is the folder and column 0 the file name, so "dir" and
                        // "img.jpg" combine to "dir\img.jpg". Column 1 names the photo's camera
                        // group.
                        info.photoFileName = System.IO.Path.Combine(rowItem[2].ToString(), rowItem[0].ToString());
                        strName = rowItem[1].ToString();

                        // Column 4 goes to x0 and column 3 to y0. double.Parse uses the current
                        // culture and throws on non-numeric text, which stops reading at this row.
                        info.x0 = double.Parse(rowItem[4].ToString());
                        info.y0 = double.Parse(rowItem[3].ToString());
                        info.z0 = double.Parse(rowItem[5].ToString());
                        info.yaw = double.Parse(rowItem[6].ToString());
                        info.pitch = double.Parse(rowItem[7].ToString());
                        info.roll = double.Parse(rowItem[8].ToString());

                        this.posList.Add(info);

                        // Until all five folders are known, each matching row overwrites its slot.
                        // A slot therefore keeps the folder of the last matching row up to the row
                        // that fills the final empty slot. After that, the lookup is skipped.
                        if (string.IsNullOrEmpty(xPath) || string.IsNullOrEmpty(qPath) || string.IsNullOrEmpty(hPath) || string.IsNullOrEmpty(zPath) || string.IsNullOrEmpty(yPath))
                        {
                            // Each slot accepts either a short name or a direction word; for
                            // example, a row named "q" or "front" sets qPath. Other names change
                            // nothing.
                            switch (strName)
                            {
                                case "x":
                                case "down":
                                    xPath = rowItem[2].ToString();
                                    break;
                                case "q":
                                case "front":
                                    qPath = rowItem[2].ToString();
                                    break;
                                case "h":
                                case "back":
                                    hPath = rowItem[2].ToString();
                                    break;
                                case "y":
                                case "right":
                                    yPath = rowItem[2].ToString();
                                    break;
                                case "z":
                                case "left":
                                    zPath = rowItem[2].ToString();
                                    break;
                                default:
                                    //不添加
                                    break;
                            }
                        }



                    }
                }



                //2.读取groups工作簿
                //第一个工作簿的名称
                string worksheetName = "";
                // Sheet index 0 holds one camera group per row: column 0 is its name, and columns
                // 1 to 11 hold image size, focal length, sensor size, principal point and
                // distortion terms.
                System.Data.DataTable groups = eh.ExcelToDataTable(0);
                this.photoGroupList = new List<PhotoGroup>();
                if (groups != null)
                {
                    for (int i = 0; i < groups.Rows.Count; i++)
                    {
                        System.Data.DataRow rowItem = groups.Rows[i];
                        PhotoGroup group = new PhotoGroup();
                        worksheetName = rowItem[0].ToString();
                        group.width = double.Parse(rowItem[1].ToString());
                        group.height = double.Parse(rowItem[2].ToString());
                        group.focalLength = double.Parse(rowItem[3].ToString());
                        group.sensorSize = double.Parse(rowItem[4].ToString());
                        group.principalPointX = double.Parse(rowItem[5].ToString());
                        group.principalPointY = double.Parse(rowItem[6].ToString());
                        group.k1 = double.Parse(rowItem[7].ToString());
                        group.k2 = double.Parse(rowItem[8].ToString());
                        group.k3 = double.Parse(rowItem[9].ToString());
                        group.p1 = double.Parse(rowItem[10].ToString());
                        group.p2 = double.Parse(rowItem[11].ToString());

                        // The name selects a folder gathered from the photo sheet. A group whose
                        // name matches no case is still added, with groupPath left unassigned. A
                        // matched slot is still empty if no photo row carried that name.
                        switch (worksheetName)
                        {
                            case "x":
                            case "down":
                                group.groupPath = xPath;
                                break;
                            case "q":
                            case "front":
                                group.groupPath = qPath;
                                break;
                            case "h":
                            case "back":
                                group.groupPath = hPath;
                                break;
                            case "y":
                            case "right":
                                group.groupPath = yPath;
                                break;
                            case "z":
                            case "left":
                                group.groupPath = zPath;
                                break;
                            default:
                                //不添加
                                break;
                        }
                        this.photoGroupList.Add(group);
                    }
                }

                //3.读取坐标系信息cs
                System.Data.DataTable cs = eh.ExcelToDataTable(3);
                if (cs != null)
                {
                    // Only the second cell of the first row is used. crsId is the text after the
                    // first ':', so "ABC:123" gives "123". Text without ':' is kept whole, because
                    // IndexOf returns -1. A sheet with no rows makes Rows[0] throw into the catch.
                    string crs = cs.Rows[0][1].ToString();
                    this.crsId = crs.Substring(crs.IndexOf(':') + 1, crs.Length - crs.IndexOf(':') - 1);
                }
            }
            catch (Exception ex)
            {
                // Any failure stops reading partway, so lists already read stay filled and later
                // ones are left empty.
                Log.Error("读取Block出错" + ex.Message);
                // A list is null here only when a sheet read threw before that list was created;
                // this guarantees PosCount and posInfo find a list.
                if (this.posList == null)
                    this.posList = new List<PhotoInfo>();
                if (this.photoGroupList == null)
                    this.photoGroupList = new List<PhotoGroup>();
            }
        }
    }
}
