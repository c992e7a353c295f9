using SollaDex.Device;
using SollaDex.KML;
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SollaDex.UI.Control
{
    /// <summary>
    /// Plots the flights' POS tracks and the KML borders on a canvas, fitted to the control
    /// (longitude scaled by the cosine of the mid latitude).
    /// </summary>
    public class PlotMap : UserControl
    {
        private static readonly Brush[] colors = { Brushes.Red, Brushes.DodgerBlue, Brushes.LimeGreen, Brushes.Orange, Brushes.Magenta };
        private readonly Canvas canvas = new Canvas { ClipToBounds = true, Background = Brushes.White };

        public IDevice Device { get; set; }
        public List<List<POSInfo>> POSList { get; set; } = new List<List<POSInfo>>();
        public List<List<POSInfo>> ori_POSList { get; set; } = new List<List<POSInfo>>();
        public List<KMLRegion> KMLList { get; set; } = new List<KMLRegion>();

        public PlotMap()
        {
            Content = canvas;
            SizeChanged += (s, e) => RefreshMap();
        }

        public void RefreshMap()
        {
            canvas.Children.Clear();
            // Each layer: its points as (lat, lon), stroke, closed border, dots at the points.
            var layers = new List<Tuple<List<Point>, Brush, bool, bool>>();
            foreach (var kml in KMLList)
            {
                kml.OriginBorders.ForEach(b => layers.Add(Tuple.Create(ToLatLon(b, kml.Median), (Brush)Brushes.SteelBlue, true, false)));
                kml.ExpandBorders.ForEach(b => layers.Add(Tuple.Create(ToLatLon(b, kml.Median), (Brush)Brushes.Goldenrod, true, false)));
            }
            ori_POSList.ForEach(l => layers.Add(Tuple.Create(ToLatLon(l), (Brush)Brushes.Gray, false, false)));
            for (int i = 0; i < POSList.Count; i++)
            {
                layers.Add(Tuple.Create(ToLatLon(POSList[i]), colors[i % colors.Length], false, true));
            }
            var all = layers.SelectMany(x => x.Item1).ToList();
            if (all.Count == 0 || ActualWidth < 20 || ActualHeight < 20)
            {
                return;
            }
            double minLat = all.Min(p => p.X), maxLat = all.Max(p => p.X), minLon = all.Min(p => p.Y), maxLon = all.Max(p => p.Y);
            double k = Math.Cos((minLat + maxLat) / 2 * Math.PI / 180);
            double w = Math.Max((maxLon - minLon) * k, 1e-9), h = Math.Max(maxLat - minLat, 1e-9);
            double scale = Math.Min((ActualWidth - 20) / w, (ActualHeight - 20) / h);
            double offX = (ActualWidth - w * scale) / 2, offY = (ActualHeight - h * scale) / 2;
            Func<Point, Point> toScreen = p => new Point(offX + (p.Y - minLon) * k * scale, offY + (maxLat - p.X) * scale);

            foreach (var layer in layers)
            {
                var points = new PointCollection(layer.Item1.Select(toScreen));
                Shape line = layer.Item3 ? (Shape)new Polygon { Points = points } : new Polyline { Points = points };
                line.Stroke = layer.Item2;
                line.StrokeThickness = 1;
                canvas.Children.Add(line);
                if (layer.Item4)
                {
                    foreach (var p in points)
                    {
                        var dot = new Ellipse { Width = 4, Height = 4, Fill = layer.Item2 };
                        Canvas.SetLeft(dot, p.X - 2);
                        Canvas.SetTop(dot, p.Y - 2);
                        canvas.Children.Add(dot);
                    }
                }
            }
        }

        private static List<Point> ToLatLon(List<POSInfo> list)
        {
            return list.Where(x => x != null && x.Latitude != null && x.Longitude != null).Select(x => new Point(x.Latitude.Value, x.Longitude.Value)).ToList();
        }

        private static List<Point> ToLatLon(List<System.Drawing.PointF> border, int median)
        {
            return border.Select(p =>
            {
                GaussProjection.InverseProjection(p.X, p.Y, median, out double lat, out double lng);
                return new Point(lat, lng);
            }).ToList();
        }
    }
}
