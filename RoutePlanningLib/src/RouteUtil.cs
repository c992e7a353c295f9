/*
 * Computes flight routes over map coordinates, treating latitude and longitude as a flat plane
 * except where distances are turned into metres. CreateRoute rotates a polygon about its
 * bounding-box centre so that sweep lines run along latitude. It then cuts the polygon with evenly
 * spaced lines found through GetPolygonBounds, calcLatsInPolygon and calcPointInLineWithY, and
 * rotates the resulting zigzag back. getCircleIntersectionCoordinate places rings of points at
 * steps along a segment, and CaculFacadeRoute stacks copies of a path at rising heights. All
 * methods are static and share no mutable state; of them, only CreateRoute changes its input list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoutePlanningLib
{
    public class RouteUtil
    {
        //long 经度
        //lat 纬度
        const double EARTH_RADIUS = 6371.137;
        static double rad(double d)
        {
            return d * Math.PI / 180.0;
        }
        /**
    * 通过经纬度获取距离(单位：米)
    * @param lat1 纬度1
    * @param lng1 经度1
    * @param lat2 纬度2
    * @param lng2 经度2
    * @return 距离，单位米
    */
        public static double GetDistance(double lat1, double lng1, double lat2, double lng2)
        {
            double radLat1 = rad(lat1);
            double radLat2 = rad(lat2);
            double a = radLat1 - radLat2;
            double b = rad(lng1) - rad(lng2);

            // Haversine formula: a and b are the latitude and longitude differences in radians,
            // and the central angle is multiplied by the radius in km and by 1000 for metres; e.g.
            // one degree of latitude apart gives about 111,197 m.
            double result = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2))) * EARTH_RADIUS * 1000;
            return result;
        }
        public static OutRect GetPolygonBounds(List<PointLatLngEx> latlngs)
        {
            List<double> lats = new List<double>();
            List<double> lngs = new List<double>();
            for (int i = 0; i < latlngs.Count; i++)
            {
                lats.Add(latlngs[i].Lat);
                lngs.Add(latlngs[i].Lng);
            }
            // An empty list makes Max throw InvalidOperationException.
            double LatMax = lats.Max();
            double LngMax = lngs.Max();
            double LatMin = lats.Min();
            double LngMin = lngs.Min();

            // Corners run clockwise from the north-west: [0] (max lat, min lng), [1] north-east,
            // [2] south-east, [3] south-west; calcLatsInPolygon relies on [0] and [3] sharing a
            // longitude.
            List<PointLatLngEx> rect = new List<PointLatLngEx>();
            rect.Add(new PointLatLngEx(LatMax,LngMin));
            rect.Add(new PointLatLngEx(LatMax, LngMax));
            rect.Add(new PointLatLngEx(LatMin, LngMax));
            rect.Add(new PointLatLngEx(LatMin, LngMin));

            // The centre is the box midpoint, not the polygon's centroid; e.g. lats 10 to 20 give
            // 15.
            return new OutRect() { Rect = rect, Center = new PointLatLngEx((LatMax + LatMin) / 2, (LngMax + LngMin) / 2) };
            
               
        }
        /// <summary>
        /// Rotates (x, y) counter-clockwise by degree about (tx, ty), then scales the offset by sx
        /// and sy; x goes to Lng and y to Lat, and Height stays 0. E.g. (1, 0) about (0, 0) by 90
        /// gives (0, 1) up to rounding.
        /// </summary>
        public static PointLatLngEx transform(double x, double y, double tx, double ty, double degree, double sx = 1, double sy = 1)
        {

            double radian = degree * Math.PI / 180;
            double newx = sx * ((x - tx) * Math.Cos(radian) - (y - ty) * Math.Sin(radian)) + tx;
            double newy = sy * ((x - tx) * Math.Sin(radian) + (y - ty) * Math.Cos(radian)) + ty;
            return new PointLatLngEx() { Lng = newx, Lat = newy };
        }
        public static List<PointLatLngEx> GetRotatePointList(List<PointLatLngEx> latlngs, PointLatLngEx bounds,float rotate)
        {
            List<PointLatLngEx> listll = new List<PointLatLngEx>();
            for (int i = 0; i < latlngs.Count; i++)
            {
                // Heights are not carried over to the rotated points.
                PointLatLngEx pll = transform(latlngs[i].Lng, latlngs[i].Lat, bounds.Lng, bounds.Lat,rotate);
                listll.Add(pll);
            }
            return listll;
        }

        public static List<double> calcLatsInPolygon(List<PointLatLngEx> rect, float space)
        {
            // Corners [0] and [3] share a longitude, so this is the box's north-south extent in
            // metres; CreateRoute replaces a zero space with 10, since space 0 would make
            // latDistance infinite.
            double distance = GetDistance(rect[0].Lat, rect[0].Lng, rect[3].Lat, rect[3].Lng);
            double latDistance = distance / space;

            double lat = (rect[0].Lat - rect[3].Lat) / latDistance;
            // Returns [number of sweep lines as a fraction, latitude degrees between lines]; e.g.
            // 95 m at space 10 gives 9.5 lines, each a 9.5th of the latitude span apart.
            return new List<double>() { latDistance, lat };
        }
        /// <summary>
        /// Returns the longitude where segment p1-p2 crosses latitude y, or null if the segment is
        /// horizontal or the crossing falls outside the segment's latitude or longitude range.
        /// </summary>
        public static double? calcPointInLineWithY(PointLatLngEx p1, PointLatLngEx p2, double y)
        {


            double tmps = p1.Lat - p2.Lat;
            if (tmps == 0)
            {
                return null;
            }
            // Linear interpolation of longitude along the edge; e.g. p1 (0, 0), p2 (2, 4) as (lat,
            // lng) and y 1 give x 2.
            double x = ((y - p1.Lat) * (p1.Lng - p2.Lng)) / tmps + p1.Lng;

            // The bounds are inclusive, so a line through a shared vertex yields the same x from
            // both edges; CreateRoute uses only the min and max, so repeats do not change its
            // segment.
            if (x > p1.Lng && x > p2.Lng)
            {
                return null;
            }
            if (x < p1.Lng && x < p2.Lng)
            {
                return null;
            }
            if ((y > p1.Lat && y > p2.Lat) || (y < p1.Lat && y < p2.Lat))
            {
                return null;
            }
            return x;

        }

        /// <summary>
        /// drgee is the sweep direction in degrees and space the gap between lines in metres.
        /// </summary>
        public static List<PointLatLngEx> CreateRoute(List<PointLatLngEx> polygon, float drgee, float space = 10, int sign = 0, int nodeIndex = -1)
        {
           
            // Null or empty input comes back as it is.
            if (polygon == null || polygon.Count == 0)
            {
                return polygon;
            }
            if (space == 0)
            {
                space = 10;
            }
            // Trailing points are removed from the caller's list while the last two are the same
            // object, since == compares references here; fewer than 3 points, before or after
            // this, are returned unchanged.
            while (true)
            {
                if (polygon.Count < 3)
                {
                    return polygon;
                }
                if (polygon[polygon.Count - 1] == polygon[polygon.Count - 2])
                {
                    polygon.Remove(polygon.Last());
                }
                else
                {
                    break;
                }
            }
       


            // bound.Center is the pivot for both rotations, so the output lands back over the
            // original polygon.
            var bound = GetPolygonBounds(polygon);
      
            // Rotating by -drgee turns the sweep direction onto constant latitude, so each sweep
            // line is just a latitude value in this frame.
            var polygonOriginal = GetRotatePointList(polygon, bound.Center, -drgee);
            var rect = GetPolygonBounds(polygonOriginal);
          
            List<double> list = calcLatsInPolygon(rect.Rect, space);
            List<PointLatLngEx> newPolygain = new List<PointLatLngEx>();
           
            
            // Rounding up keeps a partial last gap; e.g. 9.5 gives lines i 0 to 9, the last nine
            // steps below the top edge.
            int forint = (int)Math.Ceiling(list[0]);
   
            for (int i = 0; i < forint; i++)
            {
                List<double> x = new List<double>();
                // Lines start on the top edge of the rotated box and move south by list[1] each
                // time.
                double y = rect.Rect[0].Lat - i * list[1];

                x.Clear();
                for(int j=0;j< polygonOriginal.Count;j++)
                {
                    
                        var p1 = polygonOriginal[j];
                        PointLatLngEx p2=new PointLatLngEx ();
                    // Wrapping to index 0 includes the closing edge from the last vertex back to
                    // the first.
                    if (j + 1 >= polygonOriginal.Count)
                    {

                        p2 = polygonOriginal[0];
                    }
                    else
                    {
                       
                        p2 = polygonOriginal[j+1];
                    }
                        var tmpX = calcPointInLineWithY(p1, p2, y);
                        if (tmpX != null)
                        {
                            x.Add((double)tmpX);
                        }
                    
                    }

                // Fewer than two crossings, or one repeated longitude where a line only touches a
                // vertex, adds nothing; the alternation still follows i, so a skipped line shifts
                // the pattern.
                if (x.Count >= 2)
                {
                    var start = new PointLatLngEx ( y, x.Min(), 0 );
                    var end = new PointLatLngEx ( y, x.Max(), 0 );
                    if (start.Lng != end.Lng)
                    {
                        // Any nonzero sign is treated as 1, so sign 0 flies even lines from the
                        // larger-longitude end and odd lines back, and any other sign flips this.
                        if (sign != 0)
                        {
                            sign = 1;
                        }
                        if (i % 2 == sign)
                        {
                            newPolygain.Add(end);
                            newPolygain.Add(start);
                          
                        }
                        else
                        {
                            newPolygain.Add(start);
                            newPolygain.Add(end);
                        }
                    }
                }
            }
            
            Console.WriteLine("--------" + newPolygain.Count);
            // Rotating back by +drgee about the same centre restores the original orientation;
            // output points carry height 0.
            var nny = GetRotatePointList(newPolygain, bound.Center,  drgee);
            return nny;

        }

        /// <summary>
        /// 根据输入的角数获取每个角的角度n>=4
        /// </summary>
        /// <param name="n">角数</param>
        /// <returns>输出每个角的角度</returns>
        public static double getAngle(double n)
        {
            // Both checks only print a warning, and the division runs regardless: 6 gives 60, 5
            // gives 72, and 0 gives positive infinity because n is a double.
            if (n < 4)
            {
                Console.WriteLine("多边形不能少于4各边");
            }
            if ((n % 2) != 0)
            {
                Console.WriteLine("多边形只能是双数多边形");
            }
            double angle = 360 / n;
            return angle;
        }

        /// <summary>
        /// 获取某向量根据原点的转角之后坐标
        /// </summary>
        /// <param name="x1">原点x</param>
        /// <param name="y1">原点y</param>
        /// <param name="r">向量长度</param>
        /// <param name="angle">转角（角度）</param>
        private static double[] getCircleCoordinates(double x1, double y1, double r, double angle)
        {
            const double R = 6371137;
            // x1 is longitude and y1 latitude; angle is a bearing clockwise from north, so sine
            // gives the east offset and cosine the north offset. Metres become degrees by dividing
            // by R·2π/360, about 111,197 m per degree, and the longitude offset is also divided by
            // the cosine of the latitude.
            double x2 = x1 + r * Math.Sin(angle * Math.PI / 180.0) / (R * Math.Cos(y1 * Math.PI / 180.0) * 2 * Math.PI / 360.0);
            double y2 = y1 + r * Math.Cos(angle * Math.PI / 180.0) / (R * 2 * Math.PI / 360.0);

            return new double[] { x2, y2};
        }
        private static void getCircleCoordinates(double x1, double y1, double r, double angle, out double x2, out double y2)
        {
            // Planar polar offset with angle counter-clockwise from the x axis; e.g. r 1 at 90
            // degrees adds 1 to y1 only.
            x2 = Math.Round(r, 15) * Math.Cos(angle * Math.PI / 180.0) + x1;
            y2 = Math.Round(r, 15) * Math.Sin(angle * Math.PI / 180.0) + y1;
        }
       

        /// <summary>
        /// 获取覆盖任意区域的圆的坐标对集合
        /// </summary>
        /// <param name="coordinateList">区域点对集合</param>
        /// <param name="r">圆的半径</param>
        /// <param name="angle">圆的多边形边数</param>
        /// <param name="m">覆盖倍数</param>
        /// <param name="d">用已知半径圆覆盖时的长度倍数</param>
        /// <returns></returns>
        public static List<PointLatLngEx> getCircleIntersectionCoordinate(List<double[][]> coordinateList, double r, double angle, double m,double d)
        {
            List<PointLatLngEx> resultList = new List<PointLatLngEx>();
            // Each item holds two points as [lat, lng]; centres keep item[0]'s latitude and move
            // in longitude by the share of the longitude gap that d metres is of the length.
            foreach (var item in coordinateList)
            {
                //区域的长
                var length = RouteUtil.GetDistance(item[0][0], item[0][1], item[1][0], item[1][1]);

                //得到在已知半径情况下y方向的变化
                var lx = (item[1][1] - item[0][1]) / (length / d);
                var lx2 = (item[1][1] - item[0][1]) / (length / r);

                //得到高度个数
                var count = length / d;
                // floor(length / d) + 1 centres; e.g. length 100 and d 30 give 4, at 0, 30, 60 and
                // 90 hundredths of the longitude gap.
                count = Math.Floor(count);
                count++;
                for (int j = 0; j < count; j++)
                {
                    double S;
                    if(j==0)
                    {
                        // At j 0 the product is zero, so the first centre sits on item[0]'s
                        // longitude.
                        S = lx2 * j;
                    }
                    else
                    {
                        S = lx * j;
                    }
                    
                    // y1 holds the centre's longitude and x1 its latitude, matching
                    // getCircleCoordinates' (longitude, latitude) order.
                    double y1 = item[0][1] + S;
                    double x1 = item[0][0];
                    // These start as item[0]'s coordinates and are replaced by the ring's first
                    // point when m is above 0; with m 0 or less, item[0] is the only point added
                    // for this centre.
                    double tmpX1= item[0][1];
                    double tmpY1= item[0][0];
                    // Places points r metres from the centre, spaced angle degrees apart; e.g.
                    // angle 60 and m 6 give a hexagon, and Math.Abs lets a negative r count as its
                    // size.
                    for (int i = 0; i < m; i++)
                    {
                        var newCirclePosition = getCircleCoordinates(y1, x1, Math.Abs(r), angle * i);
                        // The array is [lng, lat], so it is swapped back into (lat, lng).
                        resultList.Add(new PointLatLngEx(newCirclePosition[1], newCirclePosition[0]));
                        if(i==0)
                        {
                            tmpX1 = newCirclePosition[0];
                            tmpY1 = newCirclePosition[1];
                        }
                    }
                    // Repeating the first ring point closes the ring, so for a whole positive m
                    // each centre adds m + 1 points.
                    resultList.Add(new PointLatLngEx(tmpY1, tmpX1));
                }

            }

            return resultList;
        }

        public static List<PointLatLngEx> CaculFacadeRoute(List<PointLatLngEx> arr, double flightHeight, double take_height, double H, double oy)
        {


            int n = arr.Count;
            // oy arrives as a percentage; e.g. 20 becomes 0.2.
            oy = oy * 1.0 / 100;
            double angle = 45;
   
            double step;
            // Height gained per layer; e.g. H 10 and oy 20 give 0.8 × 20 × tan 22.5°, about 6.63.
            step = (1 - oy) * 2 * H * Math.Tan(angle / 2 * Math.PI / 180);


            bool tmp = true;
            List<PointLatLngEx> list = new List<PointLatLngEx>();
            // Each pass adds a layer and only then checks the height, so the last layer can
            // overshoot: start 0, flight 10 and step 6.63 give 0, 6.63 and 13.25. Unless the start
            // already reaches flightHeight, the loop ends only with a positive step.
            while (true)
            {
                int j;
                // With two points the line is flown back and forth, and tmp flips the direction
                // each layer: A,B then B,A.
                if (n == 2)
                {

                    if (tmp)
                    {
                        for (j = 0; j < n; j++)
                        {
                            list.Add(new PointLatLngEx ( arr [j].Lat,arr[j].Lng,take_height ));
                        }
                        tmp = false;
                    }
                    else
                    {
                        for (j = n - 1; j >= 0; j--)
                        {
                            list.Add(new PointLatLngEx ( arr [j].Lat,arr [j].Lng,take_height ));
                        }
                        tmp = true;
                    }
                }
                else
                {
                    // Any other count is flown in order and closed by repeating the first point;
                    // an empty arr throws at arr[0].
                    for (j = 0; j < n; j++)
                    {
                        list.Add(new PointLatLngEx ( arr [j].Lat,arr [j].Lng,take_height ));
                    }
                    list.Add(new PointLatLngEx ( arr [0].Lat,arr [0].Lng,take_height ));
                }
                if (take_height >=flightHeight)
                {
                    break;
                }
                else
                {
                    take_height += step;
                }
            }
            return list;
        }

     
    }
}
