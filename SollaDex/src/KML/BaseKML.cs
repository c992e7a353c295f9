/*
 * Writes lists of positions out as KML documents and reads KML text back into Points, Polygons and
 * LineStrings. The static CreateKMLFile overloads turn each input shape into a Style with a random
 * color plus a Placemark that refers to it by id. They then save all styles followed by all
 * placemarks under one Document element. ReadFile works on raw text rather than parsed XML: it
 * pairs placemark tags by position, cuts each one out and hands it to ParsePlacemark, which sorts
 * its first coordinates block into one of the three lists.
 */
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SollaDex.KML
{
    public class BaseKML
    {
        public static void CreateKMLFile(List<POSInfo> points, List<List<POSInfo>> polygons, List<List<POSInfo>> lineStrings)
        {
            // The file name embeds the current time down to ten-thousandths of a second, so calls
            // made at different moments get different files under other\kml beneath the current
            // directory.
            var path = Path.Combine(Directory.GetCurrentDirectory(), string.Format(@"other\kml\share_{0:yyyyMMdd-HHmmss-ffff}.kml", DateTime.Now));
            CreateKMLFile(path, points, polygons, lineStrings);
        }

        public static void CreateKMLFile(string path, List<POSInfo> points, List<List<POSInfo>> polygons, List<List<POSInfo>> lineStrings)
        {
            // The target folder is created on demand so that a first save into a fresh tree
            // succeeds.
            string directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // Styles and placemarks are collected separately so that every Style is written before
            // any Placemark in the final document.
            List<XElement> styles = new List<XElement>();
            List<XElement> placemarks = new List<XElement>();

            if (points != null)
            {
                points.ForEach(x =>
                {
                    // Each shape gets its own six-hex-digit color. The style id is taken from
                    // styles.Count before the add, so ids run Style0, Style1 and so on across
                    // points, then polygons, then line strings.
                    string color = RandomColorString();

                    // KML coordinate order is longitude, latitude, altitude, and a missing
                    // relative altitude is written as 0; for example lon 116.5, lat 39.9, null
                    // altitude becomes 116.50000000,39.90000000,0.000.
                    var content = string.Format("{0:F8},{1:F8},{2:F3}",
                        x.Longitude,
                        x.Latitude,
                        x.RelativeAltitude ?? 0
                        );

                    // KML colors put alpha first, so FF gives an opaque line and AA a partly
                    // transparent fill of the same color.
                    var style = new XElement("Style",
                        new XAttribute("id", string.Format("Style{0}", styles.Count)),
                        new XElement("LineStyle",
                            new XElement("width", 4),
                            new XElement("color", "FF" + color)
                            ),
                        new XElement("PolyStyle",
                            new XElement("color", "AA" + color)
                            )
                        );
                    styles.Add(style);

                    // IndexOf finds the first matching element, so the same POSInfo object listed
                    // twice gets the first position's name both times.
                    var placemark = new XElement("Placemark",
                        new XElement("name", string.Format("point{0}", points.IndexOf(x))),
                        new XElement("styleUrl", "#" + style.Attribute("id").Value),
                        new XElement("Point",
                            new XElement("coordinates", content)
                            )
                        );
                    placemarks.Add(placemark);
                });
            }

            if (polygons != null)
            {
                polygons.ForEach(x =>
                {
                    string color = RandomColorString();

                    string content = "";
                    // Each vertex is followed by a space, the separator KML expects between
                    // coordinate tuples, and the trailing space is left in.
                    x.ForEach(y =>
                    {
                        content += string.Format("{0:F8},{1:F8},{2:F3} ",
                            y.Longitude,
                            y.Latitude,
                            y.RelativeAltitude ?? 0
                            );
                    });

                    var style = new XElement("Style",
                        new XAttribute("id", string.Format("Style{0}", styles.Count)),
                        new XElement("LineStyle",
                            new XElement("width", 4),
                            new XElement("color", "FF" + color)
                            ),
                        new XElement("PolyStyle",
                            new XElement("color", "AA" + color)
                            )
                        );
                    styles.Add(style);

                    // The vertices become the outer ring only; tessellate lets edges follow the
                    // ground surface in viewers.
                    var placemark = new XElement("Placemark",
                        new XElement("name", string.Format("polygon{0}", polygons.IndexOf(x))),
                        new XElement("styleUrl", "#" + style.Attribute("id").Value),
                        new XElement("Polygon",
                            new XElement("tessellate", 1),
                            new XElement("outerBoundaryIs",
                                new XElement("LinearRing",
                                    new XElement("coordinates", content)
                                    )
                                )
                            )
                        );
                    placemarks.Add(placemark);
                });
            }

            if (lineStrings != null)
            {
                lineStrings.ForEach(x =>
                {
                    string color = RandomColorString();

                    string content = "";
                    x.ForEach(y =>
                    {
                        content += string.Format("{0:F8},{1:F8},{2:F3} ",
                            y.Longitude,
                            y.Latitude,
                            y.RelativeAltitude ?? 0
                            );
                    });

                    var style = new XElement("Style",
                        new XAttribute("id", string.Format("Style{0}", styles.Count)),
                        new XElement("LineStyle",
                            new XElement("width", 4),
                            new XElement("color", "FF" + color)
                            ),
                        new XElement("PolyStyle",
                            new XElement("color", "AA" + color)
                            )
                        );
                    styles.Add(style);
                    
                    // Line strings reuse the same style layout, so their PolyStyle is present but
                    // has no area to fill.
                    var placemark = new XElement("Placemark",
                        new XElement("name", string.Format("lineString{0}", lineStrings.IndexOf(x))),
                        new XElement("styleUrl", "#" + style.Attribute("id").Value),
                        new XElement("LineString",
                            new XElement("tessellate", 1),
                            new XElement("coordinates", content)
                            )
                        );

                    placemarks.Add(placemark);
                });
            }

            // The document name is the file name without its extension.
            XDocument doc = new XDocument(
                new XElement("kml", 
                    new XElement("Document", 
                        new XElement("name", Path.GetFileNameWithoutExtension(path))
                    )
                )
            );

            var xDoc = doc.Root.Element("Document");
            styles.ForEach(x => xDoc.Add(x));
            placemarks.ForEach(x => xDoc.Add(x));

            doc.Save(path);
        }

        /// <summary>
        /// A single shared instance, so each call continues the same random sequence.
        /// </summary>
        static Random random = new Random();
        /// <summary>
        /// Builds six lowercase hex digits, each drawn from 0 to 15 (for example 3a0fc7), and
        /// callers prefix the alpha byte.
        /// </summary>
        public static string RandomColorString()
        {
            string str = "";
            for (int i = 0; i < 6; i++)
            {
                str += ((int)random.Next(0, 16)).ToString("x");
            }

            return str;
        }

        /// <summary>
        /// These lists are filled by ReadFile and cleared at its start; each polygon or line string
        /// is its vertex list in file order.
        /// </summary>
        public List<POSInfo> Points = new List<POSInfo>();
        public List<List<POSInfo>> Polygons = new List<List<POSInfo>>();
        public List<List<POSInfo>> LineStrings = new List<List<POSInfo>>();

        public string FilePath { get; set; }
        /// <summary>
        /// Only the last path segment; with FilePath unset, Path.GetFileName returns null.
        /// </summary>
        public string FileName
        {
            get
            {
                return Path.GetFileName(FilePath);
            }
        }

        public virtual bool ReadFile(string filePath, out string msg)
        {
            try
            {
                Log.Info("读取KML文件");
                FilePath = filePath;
                // All three lists are cleared first, so a second ReadFile replaces earlier results
                // instead of appending to them.
                Points.Clear();
                Polygons.Clear();
                LineStrings.Clear();

                string content = "";
                using (StreamReader sr = new StreamReader(FilePath))
                {
                    content = sr.ReadToEnd();
                }

                // Placemarks are located by a plain text search for the exact tag text, so a tag
                // written with attributes or different spacing is not counted.
                List<int> iPlacemarkStart = new List<int>();
                List<int> iPlacemarkEnd = new List<int>();

                int index = 0;
                while (true)
                {
                    var idx = content.IndexOf("<Placemark>", index);
                    if (idx == -1)
                        break;

                    iPlacemarkStart.Add(idx);
                    // Searching resumes past the match so that the same tag is not found again.
                    index = idx + 11;
                }

                index = 0;
                while (true)
                {
                    var idx = content.IndexOf("</Placemark>", index);
                    if (idx == -1)
                        break;

                    iPlacemarkEnd.Add(idx);
                    index = idx + 11;
                }

                // Start and end tags are paired by order, the i-th with the i-th, so the counts
                // must match and be non-zero; for example 3 starts and 2 ends return false.
                if (iPlacemarkStart.Count == 0 || iPlacemarkEnd.Count == 0 || iPlacemarkStart.Count != iPlacemarkEnd.Count)
                {
                    msg = "文件格式错误";
                    return false;
                }

                for (int i = 0; i < iPlacemarkStart.Count; i++)
                {
                    var start = iPlacemarkStart[i];
                    var end = iPlacemarkEnd[i];

                    // The slice runs from the start tag up to, but not including, the closing tag.
                    var placemark = content.Substring(start, end - start);

                    ParsePlacemark(placemark);
                }

                msg = "";
                return true;
            }
            catch (Exception e)
            {
                // Any exception ends up here and is returned through msg, including a missing file
                // or a malformed placemark in ParsePlacemark.
                Log.Error("读取KML文件异常");
                Log.Exception(e);
                msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Only the first coordinates block in the placemark is read. If there is none, IndexOf
        /// gives -1, the Substring length goes negative and throws, and ReadFile catches that.
        /// </summary>
        void ParsePlacemark(string placemark)
        {
            int start = placemark.IndexOf("<coordinates>") + 13;
            int end = placemark.IndexOf("</coordinates>");

            // Tuples are separated by any mix of tabs, spaces and line breaks, and empty pieces
            // from repeated separators are dropped.
            var points = placemark.Substring(start, end - start)
                .Split(new char[] { '\t', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            List<POSInfo> lstPOS = new List<POSInfo>();
            points.ToList().ForEach(x =>
            {
                var info = x.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Tuples with two or three parts are kept, and a missing altitude becomes 0.
                // A part that will not parse becomes 0.
                if (info.Length < 2 || info.Length > 3)
                    return;

                double longitude;
                if (!double.TryParse(info[0], out longitude))
                    longitude = 0;

                double latitude;
                if (!double.TryParse(info[1], out latitude))
                    latitude = 0;

                double height;
                if (info.Length < 3 || !double.TryParse(info[2], out height))
                    height = 0;

                lstPOS.Add(new POSInfo
                {
                    Latitude = latitude,
                    Longitude = longitude,
                    RelativeAltitude = height,
                });
            });

            // The geometry tag decides the list. Polygon is checked first, so a placemark
            // containing several kinds goes to the first match.
            if (placemark.Contains("<Polygon>"))
            {
                Polygons.Add(lstPOS);
            }
            else if (placemark.Contains("<LineString>"))
            {
                LineStrings.Add(lstPOS);
            }
            else if (placemark.Contains("<Point>"))
            {
                // A point keeps only its first tuple; if no tuple survived parsing, First throws
                // and ReadFile reports the error.
                Points.Add(lstPOS.First());
            }
            else
            {
                Log.Warn("未知Placemark");
            }
        }

    }
}
