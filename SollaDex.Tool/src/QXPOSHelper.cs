/*
 * Keeps the merge tool's settings in the XML file other\qxTool.xml under the working directory.
 * The constructor loads the settings at once. SaveFile rewrites the whole file under a root named
 * PPK.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace SollaDex.Tool
{
    /// <summary>
    /// 帮助类
    /// </summary>
    public class QXPOSHelper
    {
        public int qxBefore { get; set; }
        public int qxAfter { get; set; }
        public double qxHeight { get; set; }
        public double qxX { get; set; }
        public double qxY { get; set; }
        public double qxZ { get; set; }
        public int qxAngle { get; set; }

        public readonly string filePath = Path.Combine(Directory.GetCurrentDirectory(), @"other\qxTool.xml");

        public QXPOSHelper()
        {
            ParseFile();
        }

        /// <summary>
        /// Each element is read in turn. If an element is missing or not a number, the exception is
        /// logged and the method stops. Values parsed before that point stay set, and later ones
        /// keep their defaults (0). The root element's name is not checked.
        /// </summary>
        public void ParseFile()
        {
            try
            {
                FileInfo f = new FileInfo(filePath);
                XElement root = XDocument.Load(filePath).Root;
                qxBefore = Int32.Parse(((XElement)root.Element("qxBefore")).Value);
                qxAfter = Int32.Parse(((XElement)root.Element("qxAfter")).Value);
                qxHeight = double.Parse(((XElement)root.Element("qxHeight")).Value);
                qxX = double.Parse(((XElement)root.Element("qxX")).Value);
                qxY = double.Parse(((XElement)root.Element("qxY")).Value);
                qxZ = double.Parse(((XElement)root.Element("qxZ")).Value);
                qxAngle = Int32.Parse(((XElement)root.Element("qxAngle")).Value);


            }
            catch (Exception ex)
            {
                Log.Warn($"解析qxTool文件（{filePath}）异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        public void SaveFile(int qb, int qa, double qx,double qy, double qz, int qangle)
        {
            try
            {
                XDocument doc = new XDocument();
                doc.Add(new XElement("PPK",
                        new XAttribute("version", "1.0"),
                        new XElement("qxBefore", qb.ToString()),
                        new XElement("qxAfter", qa.ToString()),
                        new XElement("qxHeight", qxHeight.ToString()),
                        new XElement("qxX", qx.ToString()),
                        new XElement("qxY", qy.ToString()),
                        new XElement("qxZ", qz.ToString()),
                        new XElement("qxAngle", qangle.ToString())
                        ));
                doc.Save(filePath);
            }
            catch (Exception ex)
            {
                Log.Warn($"保存qxTool文件（{filePath}）异常：" + ex.Message);

            }
        }

    }
}
