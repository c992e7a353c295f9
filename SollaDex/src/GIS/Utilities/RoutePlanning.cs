/*
 * Plans a back-and-forth survey route over a polygon and provides spherical-Earth helpers for
 * distances and destination points. CreateFlightLine trims the polygon and rotates it by the
 * negative heading around its bounding-box centre in the map's pixel space. It then slices the
 * rotated bounds into parallel rows spaced by the strip width and clips each row to the polygon's
 * edges. Finally it rotates the row endpoints back and passes them to the MarkerHelper as a line
 * route. The pixel conversions read the public map field, which must be set before any rotation.
 * The static GetDistance overloads use the haversine formula and also set the strip count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SollaDex.GIS.Source;

namespace SollaDex.GIS.Utilities
{
    public class RoutePlanning
    {
        /// <summary>
        /// Used for every conversion between lat/lng and local pixels. Rotation happens in this
        /// map's current view, so the result depends on its position and zoom at call time.
        /// </summary>
        public Map map;

        /// <summary>
        /// Earth radius in kilometres for the haversine distance; getBearingLatLng uses the same
        /// radius in metres.
        /// </summary>
        private const double EARTH_RADIUS = 6378.137;

        /// <summary>
        /// Helper that supplies default route names and receives the finished route.
        /// </summary>
        private MarkerHelper MH = MarkerHelper.GetInstence();

        public RoutePlanning()
        {

        }


        /// <summary>
        /// 生成航线
        /// </summary>
        /// <param name="polygon">航线范围点坐标</param>
        /// <param name="drgee">旋转角度</param>
        /// <param name="space">航带宽度</param>
        /// <param name="name">航线名</param>
        /// <param name="sign">标记方向</param>
        /// <param name="nodeIndex"></param>
        public bool CreateFlightLine(List<PointLatLng> polygon, float drgee, float space = 10, string name = "", int sign = 0, int nodeIndex = -1)
        {

            // A null or empty polygon returns false before anything else runs. A space of 0 falls
            // back to 10 metres, while a negative value is used as given.
            if (polygon == null || polygon.Count == 0) return false;
            if (space == 0) space = 10;
            if (string.IsNullOrWhiteSpace(name)) name = MH.GetFlyRouteName();

            //去除首位相同点
            while (true)
            {
                // The loop trims trailing points that repeat their neighbour or the first point,
                // such as a closing point, and it needs at least three points left to form an
                // area. It modifies the caller's list.
                if (polygon.Count < 3) return false;
                if (polygon[polygon.Count - 1] == polygon[polygon.Count - 2] || polygon[polygon.Count - 1] == polygon[0]) polygon.RemoveAt(polygon.Count - 1);
                else break;
            }

            //1. 计算原始多边形底图的边框
            OutRect bounds = GetPolygonBounds(polygon);

            //2. 计算多边形绕中心旋转后的点位
            List<PointLatLng> rlatlngs = GetRotatePointList(polygon, bounds.Center, -drgee);

            //3. 计算旋转后多边形的边框
            OutRect brot = GetPolygonBounds(rlatlngs);

            //4. 计算绘制的线段数量
            List<double> line = calcLatsInPolygon(brot.Rect, space);

            //5.绘制直线

            /*                   E
            * A ------------- B
            * |                |
            *  -------------- -
            * D               C
            */

            List<PointLatLng> prots = new List<PointLatLng>();

            //竖向绘制
            int linecount = (int)Math.Ceiling(line[0]);
            // Row i sits at the rotated box's top latitude minus i steps. For example, a 95 m tall
            // box with space 10 gives line[0] = 9.5, so ceil gives ten rows. They run from the top
            // edge down to 9 steps (90 m) below it, so the bottom edge itself gets no row.
            for (int i = 0; i < linecount; i++)
            {
                List<double> lats = new List<double>();
                double lat = brot.Rect[0].Lat - i * line[1];
                lats.Clear();
                // Every edge, including the closing edge from the last vertex back to the first,
                // adds the longitude where the row crosses it. The westmost and eastmost crossings
                // become the row's endpoints, so on a concave outline one segment spans any notch.
                for (int m = 0; m < rlatlngs.Count; m++)
                {
                    PointLatLng p1 = rlatlngs[m];
                    PointLatLng p2;
                    if (m + 1 >= rlatlngs.Count) p2 = rlatlngs[0];
                    else p2 = rlatlngs[m + 1];
                    double? pp = calcPointInLineWithY(p1, p2, lat);
                    if (pp.HasValue) lats.Add(pp.Value);
                }
                if (lats.Count >= 2)
                {
                    PointLatLng pos1 = new PointLatLng(lat, lats.Min());
                    PointLatLng pos2 = new PointLatLng(lat, lats.Max());
                    // Rows with fewer than two crossings, or with crossings that coincide, add
                    // nothing. A coincidence happens when the top row touches a single vertex that
                    // both adjacent edges report.
                    if (pos1.Lng != pos2.Lng)
                    {
                        // Any non-zero sign becomes 1. Rows where i % 2 equals sign run from the
                        // larger longitude to the smaller, and the others run the opposite way, so
                        // consecutive rows reverse. Parity follows i, so a skipped row does not
                        // shift the pattern.
                        if (sign != 0) sign = 1;
                        if (i % 2 == sign)
                        {
                            prots.Add(pos2);
                            prots.Add(pos1);
                        }
                        else
                        {
                            prots.Add(pos1);
                            prots.Add(pos2);
                        }
                    }
                }
            }
            Console.WriteLine("--------" + prots.Count.ToString());

            // Rotating by +drgee around the same original centre undoes the first rotation, so the
            // rows lie across the original polygon at the requested angle.
            List<PointLatLng> nlatlngs = GetRotatePointList(prots, bounds.Center, drgee);
            MH.AddRouteRange(nlatlngs, name, EnumHelper.ShapeLayer.Line, 1, "#FF0000", 5, 0, nodeIndex);
            return true;
        }

        /// <summary>  
        /// 根据起点、距离和方位角计算目标点  
        /// </summary>  
        /// <param name="latLng">起点</param> 
        /// <param name="distance">距离，单位 米</param> 
        /// <param name="bearing">方位角（度）</param> 
        /// <returns></returns>
        public static PointLatLng getBearingLatLng(PointLatLng latLng, int distance, double bearing)
        {
            // Spherical destination formula with the radius in metres: the angular distance is d =
            // distance / R, the new latitude comes from asin, and the longitude offset from atan2.
            // For example, 111319 m at bearing 0 from the equator gives about 1° of latitude and
            // an unchanged longitude. The longitude is not wrapped into ±180.
            double R = 6378137;
            double d = distance / R;
            double brng = toRadius(bearing);
            double latRad = toRadius(latLng.Lat);
            double lonRad = toRadius(latLng.Lng);
            double sll = Math.Sin(latRad) * Math.Cos(d) + Math.Cos(latRad) * Math.Sin(d) * Math.Cos(brng);
            double sradLat = Math.Asin(sll);
            double radLon = lonRad
                    + Math.Atan2(
                    Math.Sin(brng) * Math.Sin(d) * Math.Cos(latRad),
                    Math.Cos(d) - Math.Sin(latRad) * sll);
            double retLat = toDegree(sradLat);
            double retLng = toDegree(radLon);
            return new PointLatLng(retLat, retLng);
        }

        /// <param name="x">原坐标x</param>
        /// <param name="y">原坐标y</param>
        /// <param name="tx">中心坐标x</param>
        /// <param name="ty">中心坐标y</param>
        /// <param name="sx"></param>
        /// <param name="sy"></param>
        /// <param name="degree">旋转度数</param> 
        /// <returns></returns>
       public PointLatLng transform(double x,double y,double tx,double ty,double degree,double sx =1,double sy=1)
        {            

            // Rotates (x, y) about (tx, ty) by degree degrees and scales the offset by sx and sy.
            // The pixel result is stored with x in Lng and y in Lat, matching how px2latlng reads
            // it back. For example, (10, 0) about (0, 0) by 90 gives x ≈ 0 and y = 10.
            double d = degree * Math.PI / 180;
            PointLatLng p = new PointLatLng {
                Lng = sx * ((x - tx) * Math.Cos(d) - (y - ty) * Math.Sin(d)) + tx,
                Lat = sy * ((x - tx) * Math.Sin(d) + (y - ty) * Math.Cos(d)) + ty
            };
            return p;
        }

        /// <summary>
        /// 根据y坐标计算直线上的x
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="y"></param>
        /// <returns></returns>
       public double? calcPointInLineWithY(PointLatLng p1, PointLatLng p2, double y)
        {
            // A horizontal edge gives dp = 0 and is skipped; its endpoints are met by the
            // neighbouring edges.
            double dp = p1.Lat - p2.Lat;
            if (dp == 0) return new double?();
            // Linear interpolation along the edge. For example, p1 (lat 0, lng 0), p2 (lat 10, lng
            // 20) and y = 5 give dp = -10 and (5 - 0) × (0 - 20) / -10 + 0 = 10.
            double result = (y - p1.Lat) * (p1.Lng - p2.Lng) / dp + p1.Lng;
            // The value is accepted only if y falls between the edge's endpoint latitudes, which
            // includes the endpoints themselves.
            if (y > p1.Lat && y > p2.Lat) return new double?();
            if (y < p1.Lat && y < p2.Lat) return new double?();
            return new double?(result);
        }

        /// <summary>
        /// 计算矩形的长宽与延图片绘制的方向计算的步长
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="space"></param>
        /// <returns></returns>
       public List<double> calcLatsInPolygon(List<PointLatLng> rect, float space) {
            // rect[0] and rect[3] are the top-left and bottom-left corners from GetPolygonBounds.
            // mlat is the box height in metres divided by space, a possibly fractional strip
            // count, and flat is the latitude step per strip. For example, a 100 m tall box
            // spanning 0.0009° with space 10 gives mlat 10 and flat 0.00009.
            double mlat = GetDistance(rect[0], rect[3]) / space;
            double flat = (rect[0].Lat - rect[3].Lat) / mlat;
            return new List<double> { mlat, flat };
        }

        /// <summary>
        /// 得到一个矩形的边框
        /// </summary>
        /// <param name="latlngs"></param>
        /// <returns>
        /// 矩形的四个点
        ///   A--------------C
        ///   |              |  
        ///   ----------------
        /// 中心点
        ///    o (0 0)
        /// </returns>
        public OutRect GetPolygonBounds(List<PointLatLng> latlngs)
        {
            List<double> lats = new List<double>();
            List<double> lons = new List<double>();
            for (int i = 0; i < latlngs.Count; i++)
            {
                lats.Add(latlngs[i].Lat);
                lons.Add(latlngs[i].Lng);
            }
            // An empty list makes Max throw InvalidOperationException.
            double Ymax = lats.Max();//最大纬度
            double Xmax = lons.Max();//最大经度
            double Ymin = lats.Min();//最小纬度
            double Xmin = lons.Min();//最小经度

            List<PointLatLng> rect = new List<PointLatLng>();
            // Corners go clockwise from top-left: (Ymax, Xmin), (Ymax, Xmax), (Ymin, Xmax), (Ymin,
            // Xmin). calcLatsInPolygon and the row loop in CreateFlightLine rely on index 0 being
            // a top corner and index 3 the bottom-left.
            rect.Add(new PointLatLng(Ymax, Xmin));
            rect.Add(new PointLatLng(Ymax, Xmax));
            rect.Add(new PointLatLng(Ymin, Xmax));
            rect.Add(new PointLatLng(Ymin, Xmin));

            return new OutRect
            {
                Rect = rect,
                Center = new PointLatLng((Ymax + Ymin) / 2, (Xmax + Xmin) / 2),
                RectLatLng = new RectLatLng(new PointLatLng(Ymax, Xmin), new SizeLatLng(Ymax - Ymin, Xmax - Xmin))
            };
        }


        /// <summary>
        /// 计算旋转后的点位列表
        /// </summary>
        /// <param name="latlngs">原始点列表</param>
        /// <param name="bounds">旋转中心</param>
        /// <param name="rotate">旋转角度</param>
        /// <returns></returns>
        public List<PointLatLng> GetRotatePointList(List<PointLatLng> latlngs, PointLatLng bounds, float rotate)
        {
            List<PointLatLng> rlatlngs = new List<PointLatLng>();
            // Each point is projected to the map's local pixels, rotated about the projected
            // centre with transform, and projected back through px2latlng.
            GPoint center = latlng2px(bounds);
            for (int i = 0; i < latlngs.Count; i++)
            {
                GPoint temp = latlng2px(latlngs[i]);
                PointLatLng pp = transform(temp.X, temp.Y, center.X, center.Y, rotate);
                rlatlngs.Add(px2latlng(pp));
            }
            return rlatlngs;
        }

        /// <summary>
        /// 经纬度坐标转屏幕坐标
        /// </summary>
        /// <param name="latlng"></param>
        /// <returns></returns>
        public GPoint latlng2px(PointLatLng latlng)
        {
            return map.FromLatLngToLocal(latlng);
        }

        /// <summary>
        /// 屏幕坐标转经纬度坐标
        /// </summary>
        /// <param name="po"></param>
        /// <returns></returns>
        public PointLatLng px2latlng(PointLatLng po)
        {
            // po carries a pixel position, with x in Lng and y in Lat. The int casts drop the
            // fraction, so every point lands on a whole pixel of the current view.
            return map.FromLocalToLatLng((int)po.Lng, (int)po.Lat);
        }



        private static double rad(double d)
        {
            return d * Math.PI / 180.0;
        }


        /// <summary>  
        /// 计算点列表的总距离，单位 米  
        /// </summary>  
        /// <param name="points"></param> 
        /// <param name="isLoop"></param> 
        /// <returns></returns>  
        public static double GetDistance(List<PointLatLng> points, bool isLoop = false)
        {
            // Sums the lengths of consecutive segments; isLoop adds the closing segment from the
            // last point to the first. Lists with fewer than two points give 0.
            double result = 0;
            for (int i = 1; i < points.Count; i++)
            {
                result += GetDistance(points[i - 1], points[i]);
            }
            if (isLoop && points.Count > 1)
            {
                result += GetDistance(points[points.Count - 1], points[0]);
            }
            return result;
        }

        /// <summary>
        /// 获取地图距离
        /// </summary>
        /// <param name="points"></param>
        /// <param name="isLoop"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetDistance(List<PointLatLng> points, bool isLoop, EnumHelper.UnitType type)
        {
            double result = GetDistance(points, isLoop);
            switch (type)
            {
                case EnumHelper.UnitType.None: return result.ToString("f0");
                case EnumHelper.UnitType.Auto:
                    // Auto switches to kilometres at 1000 m. For example, 1234.6 formats as
                    // 1.23km, while 999.6 is below the threshold and rounds under f0 to 1000m. The
                    // number format follows the current culture.
                    if (result >= 1000) return (result / 1000).ToString("f2") + "km";
                    else return result.ToString("f0") + "m";
                case EnumHelper.UnitType.m: return result.ToString("f0") + "m";
                case EnumHelper.UnitType.km: return (result / 1000).ToString("f2") + "km";
                default: return result.ToString();
            }
        }

        #region 地图

        /// <summary>  
        /// 计算两点位置的距离，返回两点的距离，单位 米  
        /// </summary>  
        /// <param name="P1"></param> 
        /// <param name="P2"></param> 
        /// <returns></returns>  
        public static double GetDistance(PointLatLng P1, PointLatLng P2)
        {

            return GetDistance(P1.Lat, P1.Lng, P2.Lat, P2.Lng);
        }


        /// <summary>  
        /// 计算两点位置的距离，返回两点的距离，单位 米  
        /// </summary>  
        /// <param name="lat1"></param> 
        /// <param name="lng1"></param> 
        /// <param name="lat2"></param> 
        /// <param name="lng2"></param> 
        /// <returns></returns> 
        public static double GetDistance(double lat1, double lng1, double lat2, double lng2)
        {
            double radLat1 = rad(lat1);
            double radLng1 = rad(lng1);
            double radLat2 = rad(lat2);
            double radLng2 = rad(lng2);
            double a = radLat1 - radLat2;
            double b = radLng1 - radLng2;

            // Haversine distance in kilometres. The next line rounds to tenths of a metre: 1.23456
            // km × 10000 = 12345.6, which rounds to 12346 and divides by 10 to give 1234.6 m.
            double result = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2))) * EARTH_RADIUS;
            result = Math.Round(result * 10000) / 10;
            return result;
        }
        #endregion

        #region 辅助


        private static double toRadius(double value)
        {
            return value * Math.PI / 180;
        }

        private static double toDegree(double value)
        {
            return value * 180 / Math.PI;
        }

        private static bool PIP(PointLatLng point, List<PointLatLng> list)
        {
            bool flag = false;
            for (int i = 0; i < list.Count; i++)
            {
                if (point.Lat < list[i].Lat)
                {
                    if (point.Lat < list[(i + 1) % list.Count].Lat) continue;
                }
                if (list[i].Lng < point.Lng)
                {
                    if (list[(i + 1) % list.Count].Lng < point.Lng) continue;
                }
                double xad = list[(i + 1) % list.Count].Lng - list[i].Lng;
                double k = (float)((point.Lng - list[i].Lng) / xad);
                if (k * xad + list[i].Lat < point.Lat && k >= 0 && k <= 1)
                {
                    flag = !flag;
                }
            }
            return flag;
        }
        #endregion
    }

    /// <summary>
    /// Result of GetPolygonBounds. Rect holds the four corners starting at top-left, Center the
    /// midpoint of the latitude and longitude ranges, and RectLatLng the same box as a GMap
    /// rectangle anchored at the top-left corner.
    /// </summary>
    public class OutRect
    {
        /// <summary>
        /// 多边形四个点
        /// </summary>
        public List<PointLatLng> Rect;
        /// <summary>
        /// 中心点
        /// </summary>
        public PointLatLng Center;
        /// <summary>
        /// 边框矩形
        /// </summary>
        public RectLatLng RectLatLng;
    }
}
