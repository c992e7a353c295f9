/*
 * A route (polyline) overlay that keeps one Path across redraws with a configurable stroke. It can
 * be highlighted, or given a start marker at its first point. SetStartMarker builds a red,
 * labelled ShareMapMarker and adds it to the shared map in ShareMapHelper. Like the highlight
 * methods, it does nothing until CreatePath has created the path. ShareMap and Tag must both be
 * non-null when it runs.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SollaDex.GIS.CustomMarkers;
using SollaDex.Model.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SollaDex.GIS.Source
{
    public class ShareMapRoute : GMapRoute
    {
        Path path;
        /// <summary>
        /// The start marker made by SetStartMarker; while it exists, later calls do nothing.
        /// </summary>
        ShareMapMarker marker;
        private bool canSelected;
        private bool isSelected;
        /// <summary>
        /// The style for a newly created path, and the one UnselectedShape restores. The setters do
        /// not touch a path that already exists.
        /// </summary>
        Brush routeStrokeColor = System.Windows.Media.Brushes.Navy;
        double routeStrokeThickness = 4;

        public ShareMapRoute(IList<PointLatLng> list):base(list) { }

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
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
        }
        public Brush RouteStrokeColor
        {
            get
            {
                return routeStrokeColor;
            }
            set
            {
                routeStrokeColor = value;
            }
        }
        public double RouteStrokeThickness
        {
            get
            {
                return routeStrokeThickness;
            }
            set
            {
                routeStrokeThickness = value;
            }
        }

        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// The first call keeps the base class's Path and styles it. Later calls only replace its
        /// geometry, so the current stroke, including a highlight, is kept.
        /// </summary>
        public override Path CreatePath(List<System.Windows.Point> localPath, bool addBlurEffect)
        {
            if (path == null)
            {
                path = base.CreatePath(localPath, addBlurEffect);
                path.Stroke = routeStrokeColor;
                path.StrokeThickness = routeStrokeThickness;
            }
            else
            {
                Path p2 = base.CreatePath(localPath, addBlurEffect);
                path.Data = p2.Data;
            }
            return path;
        }

        public void SetStartMarker()
        {
            if (this.path==null || this.Points == null || this.Points.Count == 0)
                return;

            if (marker == null)
            {
                // The marker is placed on the first point, whatever the order of the route's
                // points.
                var temp = this.Points[0];
                marker = new ShareMapMarker(temp, "起点");
                marker.ShowRed();
                // The marker's Tag is the route's Tag text with the Route enum name replaced by
                // the Marker name.
                marker.Tag = this.Tag.ToString().Replace(ShapeEnum.Route.ToString(), ShapeEnum.Marker.ToString());
                ShareMapHelper.Instance.ShareMap.Markers.Add(marker);
            }
        }

        /// <summary>
        /// This highlight is an orange stroke of width 6; the click handler uses green of the same
        /// width.
        /// </summary>
        public void SelectedShape()
        {
            if (this.path == null || this.Points == null || this.Points.Count == 0)
                return;
            path.Stroke = new SolidColorBrush(Colors.Orange);
            path.StrokeThickness = 6;
        }
        
        public void UnselectedShape()
        {
            if (this.path == null || this.Points == null || this.Points.Count == 0)
                return;

            path.Stroke = routeStrokeColor;
            path.StrokeThickness = routeStrokeThickness;
        }

        /// <summary>
        /// Each left press on the path flips IsSelected and switches between green and the
        /// configured stroke; CanSelected is not consulted.
        /// </summary>
        private void Path_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && (sender is Path))
            {
                isSelected = !isSelected;
                if (isSelected)
                {
                    path.Stroke = new SolidColorBrush(Colors.Green);
                    path.StrokeThickness = 6;
                }
                else
                {
                    path.Stroke = routeStrokeColor;
                    path.StrokeThickness = routeStrokeThickness;
                }
            }
        }
    }
}
