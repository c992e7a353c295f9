/*
 * Keeps the settings of the POS tools in other\qxTool.xml under the process's current directory:
 * ground-shot counts, flight height, camera offsets and camera choice. The constructor loads the
 * file at once, so the properties hold the saved values, or their defaults when loading fails.
 * SaveFile rewrites the whole document from its arguments plus the qxHeight property, so callers
 * set qxHeight before calling it.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// 保存记录前后镜头配置
    /// </summary>
    public class QXPOSHelper
    {       
        /// <summary>
        /// 照相前镜头
        /// </summary>
        public int qxBefore { get; set; }
        /// <summary>
        /// 照相后镜头
        /// </summary>
        public int qxAfter { get; set; }
        /// <summary>
        /// 航飞高度
        /// </summary>
        public double qxHeight { get; set; }
        /// <summary>
        /// X
        /// </summary>
        public double qxX { get; set; }
        /// <summary>
        /// Y
        /// </summary>
        public double qxY { get; set; }
        /// <summary>
        /// Z
        /// </summary>
        public double qxZ { get; set; }
        /// <summary>
        /// 相机选择
        /// </summary>
        public int qxAngle { get; set; }
        /// <summary>
        /// xml文件的路径
        /// </summary>
        public readonly string filePath = System.IO.Path.Combine(Directory.GetCurrentDirectory(), @"other\qxTool.xml");
        /// <summary>
        /// 默认构造，并解析
        /// </summary>
        public QXPOSHelper()
        {
            // Because loading happens here, each new instance reflects the file as it is at that
            // moment.
            ParseFile();
        }


        /// <summary>
        /// 解析xml获得配置信息
        /// </summary>
        public void ParseFile()
        {
            try
            {
                // Elements are read and assigned in sequence. If one is missing or unparsable, the
                // fields assigned before it keep their new values, the later ones keep what they
                // had, and only a warning is logged.
                var root = XDocument.Load(filePath).Root;

                this.qxBefore = int.Parse(root.Element("qxBefore").Value);
                this.qxAfter = int.Parse(root.Element("qxAfter").Value);
                this.qxHeight = double.Parse(root.Element("qxHeight").Value);
                this.qxX = double.Parse(root.Element("qxX").Value);
                this.qxY = double.Parse(root.Element("qxY").Value);
                this.qxZ = double.Parse(root.Element("qxZ").Value);
                this.qxAngle = int.Parse(root.Element("qxAngle").Value);
            }
            catch (Exception exe)
            {
                Log.Warn($"解析qxTool文件（{filePath}）异常：{exe.Message}");
                return;
            }
        }

        /// <summary>
        /// Height is not a parameter; the qxHeight element is written from the property. The other
        /// values come from the arguments, and none of the instance's other properties are updated
        /// by this call.
        /// </summary>
        public void SaveFile(int qb,int qa,double qx,double qy,double qz,int qangle)
        {
            try
            {
                var ppk = new System.Xml.Linq.XDocument();
                ppk.Add(new System.Xml.Linq.XElement("PPK",
                    new System.Xml.Linq.XAttribute("version", "1.0"),
                    new System.Xml.Linq.XElement("qxBefore",qb.ToString()),
                    new System.Xml.Linq.XElement("qxAfter", qa.ToString()),
                    new System.Xml.Linq.XElement("qxHeight", qxHeight.ToString()),
                    new System.Xml.Linq.XElement("qxX", qx.ToString()),
                    new System.Xml.Linq.XElement("qxY", qy.ToString()),
                    new System.Xml.Linq.XElement("qxZ", qz.ToString()),
                    new System.Xml.Linq.XElement("qxAngle", qangle.ToString())));
                // Saving replaces any existing file. Values are written with ToString in the
                // current culture, which matches the Parse calls in ParseFile.
                ppk.Save(filePath);
            }
            catch (Exception exe)
            {
                Log.Warn($"保存qxTool文件（{filePath}）异常：{exe.Message}");
                return;
            }
        }
    }
}
