/*
 * A polygon overlay that keeps one WPF Path across redraws, styles it with a configurable stroke
 * and fill, and can highlight it or label it with its area. Area computes a spherical area in
 * square metres from the vertices and caches the result. ShowTip turns that area into a text
 * marker placed near the shape and adds it to the shared map in ShareMapHelper. CreatePath must
 * have run before ShowTip, SelectedShape or UnselectedShape, because each of them returns early
 * while path is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


using GMap.NET;
using GMap.NET.WindowsPresentation;
using SollaDex.Model.Mvvm;

namespace SollaDex.GIS.Source
{
    public class ShareMapPolygon : GMapPolygon
    {
        /// <summary>
        /// The area label made by ShowTip; while it exists, later calls add no second label.
        /// </summary>
        GMapMarker marker;
        /// <summary>
        /// Cached result of CalculateArea. 0 means "not yet computed", so a ring whose area really
        /// is 0 is recomputed on every read.
        /// </summary>
        double area;
        Path path;
        private bool isSelected;
        private bool canSelected;
        /// <summary>
        /// These values style a newly created path, and UnselectedShape restores the stroke ones.
        /// Changing them later leaves the path as it is until the next unselect, and the fill is
        /// never reapplied.
        /// </summary>
        double polygonStrokeThickness = 3;
        Brush polygonStrokeColor = Brushes.MidnightBlue;
        Brush polygonFill = Brushes.AliceBlue;

        public ShareMapPolygon(IList<PointLatLng> list) : base(list){ }

        /// <summary>
        /// Fewer than 3 points gives 0 and leaves the cache alone. Once the cached value is
        /// nonzero, it is returned as is, even if Points change.
        /// </summary>
        public double Area
        {
            get
            {
                if (this.Points?.Count >= 3)
                {
                    var lons = this.Points.Select(x=>x.Lng).ToList();
                    var lats = this.Points.Select(x => x.Lat).ToList(); ;
                    if (area == 0)
                    {
                        area = CalculateArea(lons, lats);
                    }
                    return area;
                }
                else
                    return 0;
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
        }

        public bool CanSelected
        {
            get
            {
                return canSelected;
            }
            set
            {
                canSelected = value;
            }
        }

        public double PolygonStrokeThickness
        {
            get
            {
                return polygonStrokeThickness;
            }
            set
            {
                polygonStrokeThickness = value;
            }
        }
        public Brush PolygonStrokeColor
        {
            get
            {
                return polygonStrokeColor;
            }
            set
            {
                polygonStrokeColor = value;
            }
        }
        public Brush PolygonFill
        {
            get
            {
                return polygonFill;
            }
            set
            {
                polygonFill = value;
            }
        }

        /// <summary>
        /// The label sits midway between vertex 0 and vertex Count/2; with 6 points that is the
        /// midpoint of points 0 and 3. Tag must be non-null and ShareMap must be set, or this
        /// throws.
        /// </summary>
        public void ShowTip()
        {
            if (this.path == null || this.Points == null || this.Points.Count == 0)
                return;

            if (marker == null)
            {
                var index = this.Points.Count / 2;
                double lon_temp = (this.Points[0].Lng + this.Points[index].Lng) / 2;
                double lat_temp = (this.Points[0].Lat + this.Points[index].Lat) / 2;
                marker = new GMapMarker(new GMap.NET.PointLatLng(lat_temp, lon_temp));
                var text = new TextBlock();
                text.FontSize = 15;

                // Units switch at 10,000 and 1,000,000 m². For example, 25,000 m² is shown as 2.5
                // in units of ten thousand square metres, and 3,000,000 m² as 3 square kilometres.
                if (Area < 10000)
                {
                    text.Text = string.Format("面积：{0}平方米", Math.Round(Area, 3));
                }
                else if (Area >= 10000 && Area < 1000000)
                {
                    text.Text = string.Format("面积：{0}万平方米", Math.Round(Area / 10000, 3));
                }
                else
                {
                    text.Text = string.Format("面积：{0}平方千米", Math.Round(Area / 1000000, 3));
                }
                marker.Shape = text;
                // The label's Tag is the polygon's Tag text with the Polygon enum name replaced by
                // the Marker name, which links the two tags.
                marker.Tag = this.Tag.ToString().Replace(ShapeEnum.Polygon.ToString(), ShapeEnum.Marker.ToString());

                ShareMapHelper.Instance.ShareMap.Markers.Add(marker);
            }
        }

        /// <summary>
        /// 计算多边形的面积，面积为0表示无法构成面
        /// </summary>
        /// <returns></returns>
        private double CalculateArea(List<double> lons,List<double> lats)
        {
            // Each vertex is reduced to its angular distance (arc) and its bearing (azimuth) from
            // the point at latitude 0, longitude 0, using the haversine form with that point as
            // origin. Each edge then adds (1 − cos of the mean of its two arcs) times its change
            // in bearing. This is the signed area of the wedge the edge sweeps around the origin
            // on a unit sphere, and the parts outside the ring cancel out.
            double sum = 0;
            double prevArc = 0;
            double prevAzimuth = 0;
            double firstArc = 0;
            double firstAzimuth = 0;

            for (int i = 0; i < lats.Count; i++)
            {
                double latRad = lats[i] * Math.PI / 180.0;
                double lonRad = lons[i] * Math.PI / 180.0;
                double sinHalfLat2 = Math.Pow(Math.Sin(latRad / 2), 2);
                double cosLatSinHalfLon2 = Math.Cos(latRad) * Math.Pow(Math.Sin(lonRad / 2), 2);

                double arc = 2 * Math.Atan2(Math.Sqrt(sinHalfLat2 + cosLatSinHalfLon2), Math.Sqrt(1 - sinHalfLat2 - cosLatSinHalfLon2));

                double azimuth;
                // The poles get a fixed bearing: 0 at the north pole and π at the south pole.
                if (lats[i] >= 90)
                {
                    azimuth = 0;
                }
                else if (lats[i] <= -90)
                {
                    azimuth = Math.PI;
                }
                else
                {
                    azimuth = Math.Atan2(Math.Cos(latRad) * Math.Sin(lonRad), Math.Sin(latRad)) % (2 * Math.PI);
                }

                if (i == 0)
                {
                    firstArc = arc;
                    firstAzimuth = azimuth;
                }
                if (i > 0 && i < lats.Count)
                {
                    // The change in bearing is wrapped into [−π, π], so an edge across the ±π seam
                    // is measured the short way. For example, a jump of +1.5π becomes −0.5π.
                    sum += (1 - Math.Cos(prevArc + (arc - prevArc) / 2)) * Math.PI * (Math.Abs(azimuth - prevAzimuth) / Math.PI - 2 * Math.Ceiling((Math.Abs(azimuth - prevAzimuth) / Math.PI - 1) / 2)) * Math.Sign(azimuth - prevAzimuth);
                }

                prevArc = arc;
                prevAzimuth = azimuth;
            }
            // This adds the closing edge, from the last vertex back to the first. The whole unit
            // sphere is 4π, so |sum|/4π is the ring's share of it. The smaller of that share and
            // its complement is used, so vertex order does not matter. Example: |sum| = 0.001
            // gives 0.001/12.566 × 5.10072e14 ≈ 4.06e10 m².
            sum += (1 - Math.Cos(prevArc + (firstArc - prevArc) / 2)) * (firstAzimuth - prevAzimuth);

            //地球表面积
            return 5.10072e+14 * Math.Min(Math.Abs(sum) / 4 / Math.PI, 1 - Math.Abs(sum) / 4 / Math.PI);
        }

        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// The first call keeps and styles the base Path. Later calls copy only the new geometry
        /// into it, so the style and any highlight survive pans and zooms.
        /// </summary>
        public override Path CreatePath(List<System.Windows.Point> localPath, bool addBlurEffect)
        {
            if (path == null)
            {
                path = base.CreatePath(localPath, addBlurEffect);
                path.StrokeThickness = polygonStrokeThickness;
                path.Stroke = polygonStrokeColor;
                path.Fill = polygonFill;
            }
            else
            {
                Path p2 = base.CreatePath(localPath, addBlurEffect);
                path.Data = p2.Data;
            }

            return path;
        }

        /// <summary>
        /// The highlight is a green stroke of width 5; UnselectedShape restores the configured
        /// stroke.
        /// </summary>
        public void SelectedShape()
        {
            if (this.path == null || this.Points == null || this.Points.Count == 0)
                return;
            path.Stroke = Brushes.Green;
            path.StrokeThickness = 5;
        }
        
        public void UnselectedShape()
        {
            if (this.path == null || this.Points == null || this.Points.Count == 0)
                return;

            path.Stroke = polygonStrokeColor;
            path.StrokeThickness = polygonStrokeThickness;
        }

        /// <summary>
        /// Each left press on the path flips IsSelected and switches between the green highlight
        /// and the configured stroke; CanSelected is not consulted.
        /// </summary>
        private void Path_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && (sender is Path))
            {
                isSelected = !isSelected;
                if (isSelected)
                {
                    path.Stroke = Brushes.Green;
                    path.StrokeThickness = 5;
                }
                else
                {
                    path.Stroke = polygonStrokeColor;
                    path.StrokeThickness = polygonStrokeThickness;
                }
            }
        }

    }
}
