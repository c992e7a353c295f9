/*
 * Draws KML borders and POS tracks as WPF shapes on a white canvas that fills the control.
 * RefreshMap rebuilds everything from KMLList, ori_POSList and POSList, turning each list into a
 * layer of (lat, lon) points. It fits the bounding box of all layers into the control with a
 * 10-pixel margin, then draws each layer as a polygon or polyline. It runs on every size change;
 * after changing the lists, callers must call it themselves.
 */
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
        /// <summary>
        /// Track colours are picked by track index modulo five, so the sixth track reuses red.
        /// </summary>
        private static readonly Brush[] colors = { Brushes.Red, Brushes.DodgerBlue, Brushes.LimeGreen, Brushes.Orange, Brushes.Magenta };
        private readonly Canvas canvas = new Canvas { ClipToBounds = true, Background = Brushes.White };

        public IDevice Device { get; set; }
        public List<List<POSInfo>> POSList { get; set; } = new List<List<POSInfo>>();
        /// <summary>
        /// These tracks are drawn in gray without dots and before POSList, so the coloured tracks
        /// lie on top of them.
        /// </summary>
        public List<List<POSInfo>> ori_POSList { get; set; } = new List<List<POSInfo>>();
        public List<KMLRegion> KMLList { get; set; } = new List<KMLRegion>();

        public PlotMap()
        {
            Content = canvas;
            SizeChanged += (s, e) => RefreshMap();
        }

        public void RefreshMap()
        {
            // Clearing first makes each refresh a full redraw, so shapes never pile up.
            canvas.Children.Clear();
            List<PlotLayer> layers = new List<PlotLayer>();
            // Layer order is drawing order: borders first, then gray tracks, then coloured tracks
            // with dots, each drawn over the earlier ones.
            foreach (var kml in KMLList)
            {
                foreach (var border in kml.OriginBorders)
                {
                    layers.Add(new PlotLayer { Points = ToLatLon(border, kml.Median), Stroke = Brushes.SteelBlue, Closed = true });
                }
                foreach (var border in kml.ExpandBorders)
                {
                    layers.Add(new PlotLayer { Points = ToLatLon(border, kml.Median), Stroke = Brushes.Goldenrod, Closed = true });
                }
            }
            foreach (var list in ori_POSList)
            {
                layers.Add(new PlotLayer { Points = ToLatLon(list), Stroke = Brushes.Gray });
            }
            for (int i = 0; i < POSList.Count; i++)
            {
                layers.Add(new PlotLayer { Points = ToLatLon(POSList[i]), Stroke = colors[i % colors.Length], Dots = true });
            }
            List<Point> all = layers.SelectMany(x => x.Points).ToList();
            // Nothing is drawn when there are no points, or when either side is under 20 pixels,
            // since the 20-pixel margin would leave a non-positive scale.
            if (all.Count == 0 || ActualWidth < 20 || ActualHeight < 20)
            {
                return;
            }
            double minLat = all.Min(p => p.X);
            double maxLat = all.Max(p => p.X);
            double minLon = all.Min(p => p.Y);
            double maxLon = all.Max(p => p.Y);
            // Example: latitudes 30 to 31 and longitudes 120 to 121 give k = cos(30.5°) ≈ 0.862, w
            // ≈ 0.862 and h = 1; in a 420 by 320 control scale = min(400/0.862, 300/1) = 300, offX
            // ≈ (420 - 258.6)/2 ≈ 80.7 and offY = 10.
            double k = Math.Cos((minLat + maxLat) / 2 * Math.PI / 180);
            // The 1e-9 floor keeps the divisions finite when all points share one longitude or
            // latitude, as with a single point.
            double w = Math.Max((maxLon - minLon) * k, 1e-9);
            double h = Math.Max(maxLat - minLat, 1e-9);
            double scale = Math.Min((ActualWidth - 20) / w, (ActualHeight - 20) / h);
            double offX = (ActualWidth - w * scale) / 2;
            double offY = (ActualHeight - h * scale) / 2;

            foreach (var layer in layers)
            {
                // North up, longitude scaled to the mid latitude
                PointCollection points = new PointCollection();
                foreach (Point p in layer.Points)
                {
                    // X grows with longitude and Y grows as latitude falls, so the northernmost
                    // point sits at the top.
                    points.Add(new Point(offX + (p.Y - minLon) * k * scale, offY + (maxLat - p.X) * scale));
                }
                Shape line;
                if (layer.Closed)
                {
                    line = new Polygon { Points = points };
                }
                else
                {
                    line = new Polyline { Points = points };
                }
                line.Stroke = layer.Stroke;
                line.StrokeThickness = 1;
                canvas.Children.Add(line);
                if (layer.Dots)
                {
                    foreach (var p in points)
                    {
                        // Each dot is a 4-pixel circle centred on its point, hence the 2-pixel
                        // shift.
                        var dot = new Ellipse { Width = 4, Height = 4, Fill = layer.Stroke };
                        Canvas.SetLeft(dot, p.X - 2);
                        Canvas.SetTop(dot, p.Y - 2);
                        canvas.Children.Add(dot);
                    }
                }
            }
        }

        private static List<Point> ToLatLon(List<POSInfo> list)
        {
            // Null records and records missing latitude or longitude are skipped, so a track can
            // yield fewer points than records, or none.
            return list.Where(x => x != null && x.Latitude != null && x.Longitude != null).Select(x => new Point(x.Latitude.Value, x.Longitude.Value)).ToList();
        }

        private static List<Point> ToLatLon(List<System.Drawing.PointF> border, int median)
        {
            return border.Select(p =>
            {
                // Border points go back to latitude and longitude through the region's Median, so
                // they share the tracks' coordinate space.
                GaussProjection.InverseProjection(p.X, p.Y, median, out double lat, out double lng);
                return new Point(lat, lng);
            }).ToList();
        }
    }

    /// <summary>
    /// One line on the map: its points as (lat, lon), its colour, whether it closes into a border
    /// and whether each point gets a dot.
    /// </summary>
    public class PlotLayer
    {
        public List<Point> Points { get; set; }
        public Brush Stroke { get; set; }
        public bool Closed { get; set; }
        public bool Dots { get; set; }
    }
}
