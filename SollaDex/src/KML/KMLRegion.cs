/*
 * Turns polygons into a plane region that can test where a camera points. Borders are projected
 * with GaussProjection using one Median value and held as OriginBorders. Clip offsets them through
 * Clipper into ExpandBorders and ExpandPloygons, and CreateRegion draws them into a GDI+ Region.
 * ReadFile and CreateByPOS both build OriginBorders and then call Clip(0), so Region and Median
 * are set before CheckInRegion uses them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SollaDex.Util;
using SollaDex.POS;
using System.Drawing.Drawing2D;
using System.Xml.Linq;

namespace SollaDex.KML
{
    public class KMLRegion : BaseKML
    {
        public List<List<PointF>> OriginBorders { get; set; } = new List<List<PointF>>();
        public List<List<PointF>> ExpandBorders { get; set; } = new List<List<PointF>>();
        /// <summary>
        /// ExpandBorders mapped back to latitude and longitude with the same Median; altitude is
        /// left unset.
        /// </summary>
        public List<List<POSInfo>> ExpandPloygons { get; set; } = new List<List<POSInfo>>();
        public Region Region { get; set; }

        public int Median { get; set; }
        public double ExpandWidth { get; set; }

        /// <summary>
        /// Clipper works on integer coordinates, so plane values are scaled by 100 to keep
        /// hundredths; for example 1234.56 becomes 123456 and divides back to 1234.56.
        /// </summary>
        static IntPoint ConvertToIntPoint(PointF p)
        {
            return new IntPoint(p.X * 100, p.Y * 100);
        }
        static PointF ConvertToPointF(IntPoint p)
        {
            return new PointF((float)p.X / 100, (float)p.Y / 100);
        }

        public override bool ReadFile(string filePath, out string msg)
        {
            if (!base.ReadFile(filePath, out msg))
                return false;

            if (Polygons.Count == 0)
            {
                msg = "KML文件中没有可用区域";
                return false;
            }

            // Median comes from the first vertex of the first polygon and is reused for every
            // vertex of every polygon, so all borders share one projection.
            Median = GaussProjection.GetCM(Polygons.First().First().Longitude.Value);

            Polygons.ForEach(x =>
            {
                List<PointF> border = new List<PointF>();

                x.ForEach(y =>
                {
                    double projX, projY;
                    GaussProjection.Projection(y.Latitude.Value, y.Longitude.Value, Median, out projX, out projY);
                    border.Add(new PointF((float)projX, (float)projY));
                });

                OriginBorders.Add(border);
            });

            // Clip(0) merges the borders without offsetting them. Clip already rebuilds Region,
            // and CreateRegion runs once more here.
            if (!Clip(0, out msg))
                return false;

            CreateRegion();
            return true;
        }

        public bool CreateByPOS(List<POSInfo> lstPOS, out string msg)
        {
            Log.Info("由POS生成测区");
            FilePath = Config.Language == Language.Chinese ? "自动测区" : "Auto Region";

            // A position needs latitude, longitude and a relative altitude above 10; a null
            // altitude compares false and is dropped.
            lstPOS = lstPOS.Where(x => x.Longitude != null && x.Latitude != null && x.RelativeAltitude > 10).ToList();
            lstPOS = lstPOS.Distinct(new POSEqualityComparer()).ToList();
            if (lstPOS.Count < 3)
            {
                msg = "POS有效数量不够";
                return false;
            }

            List<POSInfo> lstBorder = new List<POSInfo>();

            // The later OrderByDescending becomes the main sort, and because LINQ ordering is
            // stable the longitude order only breaks ties. The start is therefore the northernmost
            // position, and the westernmost among equals.
            POSInfo newest = lstPOS.OrderBy(x => x.Longitude).OrderByDescending(x => x.Latitude).First();
            POSInfo current = newest;
            POSInfo lastClosePOS = null;

            //寻找边缘POS
            while (true)
            {
                //一直保持左转来获取边缘POS
                var lstLeft = lstPOS.Where(x => !lstBorder.Contains(x)).ToList();
                if (lstLeft.Count == 0)
                {
                    break;
                }

                // angleLast starts at -10, below any Atan2 result, so on the first step every
                // difference is non-negative and the smallest angle wins. Later steps measure
                // against the heading of the previous move.
                double angleLast = -10;
                if (lastClosePOS != null)
                {
                    angleLast = Math.Atan2(current.Latitude.Value - lastClosePOS.Latitude.Value, current.Longitude.Value - lastClosePOS.Longitude.Value);
                }

                // Candidates at the current spot, or whose direction falls below the last heading,
                // get key 10, larger than any real difference, so they are picked only when
                // nothing else remains.
                var posClosest = lstLeft.OrderBy(x =>
                {
                    if (x.Latitude == current.Latitude && x.Longitude == current.Longitude)
                        return 10;
                    var angle = Math.Atan2(x.Latitude.Value - current.Latitude.Value, x.Longitude.Value - current.Longitude.Value);
                    angle = angle - angleLast;
                    if (angle >= 0)
                        return angle;
                    else
                        return 10;
                }).First();

                lstBorder.Add(posClosest);

                //已经走完一周 回到起点
                if (posClosest.Latitude == newest.Latitude && posClosest.Longitude == newest.Longitude)
                    break;

                lastClosePOS = current;
                current = posClosest;
            }

            // The start position is never added to lstBorder inside the loop, so it stays a
            // candidate. The walk stops when the start is picked again or every position is used,
            // and the start is then placed at the front.
            lstBorder.Insert(0, newest);

            if (lstBorder.Count < 3)
            {
                msg = "边缘POS数量不够";
                return false;
            }

            Polygons.Add(lstBorder);
            // The border is also written to a timestamped KML file through the three-argument
            // overload.
            CreateKMLFile(null, new List<List<POSInfo>> { lstBorder }, null);

            Median = GaussProjection.GetCM(lstBorder.First().Longitude.Value);

            var temp = lstBorder.Select(p =>
            {
                double projX, projY;
                GaussProjection.Projection(p.Latitude.Value, p.Longitude.Value, out projX, out projY);
                return new PointF((float)projX, (float)projY);
            }).ToList();

            OriginBorders.Add(temp);

            if (!Clip(0, out msg))
                return false;

            CreateRegion();
            msg = "";
            return true;
        }

        public bool Clip(double delta, out string msg)
        {
            // Delta is scaled by 100 to match the integer coordinates.
            delta = delta * 100;
            var origin = OriginBorders.Select(x =>
            {
                return x.Select(y =>
                {
                    return ConvertToIntPoint(y);
                }).ToList();
            }).ToList();

            Clipper clipper = new Clipper(0);
            clipper.AddPaths(origin, PolyType.ptSubject, true);

            List<List<IntPoint>> tempResult = new List<List<IntPoint>>();
            List<List<IntPoint>> expandResult = new List<List<IntPoint>>();

            // A union with even-odd filling merges the borders before any offset.
            if (!clipper.Execute(ClipType.ctUnion, tempResult, PolyFillType.pftEvenOdd))
            {
                msg = FileName + " clip failed";
                return false;
            }

            // ClipperOffset takes a miter limit of 2 and an arc tolerance of 0.25. With miter
            // joins corners stay sharp, and a positive delta grows each closed polygon outward
            // while a negative one shrinks it.
            ClipperOffset offset = new ClipperOffset(2, 0.25);
            offset.AddPaths(tempResult, JoinType.jtMiter, EndType.etClosedPolygon);
            offset.Execute(ref expandResult, delta);

            ExpandBorders = expandResult.Select(x =>
            {
                return x.Select(y =>
                {
                    return ConvertToPointF(y);
                }).ToList();
            }).ToList();

            CreateRegion();

            ExpandPloygons = ExpandBorders.Select(x =>
            {
                return x.Select(y =>
                {
                    double latitude, longitude;
                    GaussProjection.InverseProjection(y.X, y.Y, Median, out latitude, out longitude);
                    return new POSInfo { Latitude = latitude, Longitude = longitude };
                }).ToList();
            }).ToList();

            // Each clip writes the result polygons to a new timestamped KML file.
            CreateKMLFile(null, ExpandPloygons, null);

            msg = FileName + " clip successed";
            return true;
        }

        public void CreateRegion()
        {
            // ExpandBorders take precedence; OriginBorders are drawn only while no clip output
            // exists.
            GraphicsPath gp = new GraphicsPath();
            gp.Reset();

            //根据裁切结果将折线位置改变
            if (ExpandBorders == null || ExpandBorders.Count == 0)
            {
                OriginBorders.ForEach(x =>
                {
                    gp.AddPolygon(x.ToArray());
                });
            }
            else
            {
                ExpandBorders.ForEach(x =>
                {
                    gp.AddPolygon(x.ToArray());
                });
            }

            Region = new Region(gp);
        }

        public bool CheckInRegion(POSInfo pos)
        {
            // Every listed field must be present, or the answer is false.
            if (pos.Latitude == null || pos.Longitude == null || pos.AbsoluteAltitude == null || pos.RelativeAltitude == null || pos.Pitch == null || pos.Yaw == null)
                return false;

            double projX, projY;
            GaussProjection.Projection(pos.Latitude.Value, pos.Longitude.Value, Median, out projX, out projY);

            // The tested point is moved from the projected position along the yaw direction by
            // RelativeAltitude times the cosine of pitch. For example, altitude 100 with a Cos
            // result of 0.5 moves it 50 plane units, all along X when the Sin of yaw is 0.
            double rr = pos.RelativeAltitude.Value * POSManager.Cos(pos.Pitch.Value);

            var delta_x = rr * POSManager.Cos(pos.Yaw.Value);
            var delta_y = rr * POSManager.Sin(pos.Yaw.Value);

            float x = (float)(projX + delta_x);
            float y = (float)(projY + delta_y);

            PointF cameraCenterProj = new PointF(x, y);
            // The test runs against Region as last built by CreateRegion, without a Graphics
            // context.
            return this.Region.IsVisible(cameraCenterProj);
        }

    }
}
