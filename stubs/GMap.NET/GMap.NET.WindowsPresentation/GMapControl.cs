// Stand-in for GMap.NET.WindowsPresentation's GMapControl (not served): a WPF control that places its markers by the
// Web-Mercator projection around Position at Zoom, pans by dragging and zooms by the wheel. It draws no tiles.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GMap.NET.MapProviders;
using GMap.NET.Projections;

namespace GMap.NET.WindowsPresentation
{
    public class GMapControl : ItemsControl
    {
        static readonly MercatorProjection Projection = MercatorProjection.Instance;

        public readonly ObservableCollection<GMapMarker> Markers = new ObservableCollection<GMapMarker>();
        /// <summary>
        /// ShowCenter is read nowhere in this stub, so no centre mark appears, whereas GMap.NET
        /// draws a cross at the map centre while it is true.
        /// </summary>
        public bool ShowCenter;
        public MouseButton DragButton = MouseButton.Right;

        PointLatLng position;
        double zoom;
        Point? dragFrom;

        public GMapControl()
        {
            ItemsSource = Markers;
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
            Background = Brushes.Transparent;
            ClipToBounds = true;
            Markers.CollectionChanged += Markers_CollectionChanged;
            SizeChanged += (s, e) => UpdateMarkers(false);
        }

        /// <summary>
        /// CacheLocation is only stored. This stub keeps no tile cache, unlike GMap.NET, which
        /// keeps its tile cache in this folder.
        /// </summary>
        public string CacheLocation { get; set; }
        /// <summary>
        /// Each control gets its own GMaps here, and setting its Mode changes nothing; in GMap.NET,
        /// Manager returns the shared GMaps.Instance.
        /// </summary>
        public GMaps Manager { get; } = new GMaps();
        /// <summary>
        /// Setting MapProvider changes nothing here: no tiles are loaded and markers are always
        /// placed by Web Mercator. GMap.NET loads the provider's tiles and uses its projection.
        /// </summary>
        public GMapProvider MapProvider { get; set; }
        public bool CanDragMap { get; set; } = true;
        public int MaxZoom { get; set; } = 18;

        /// <summary>The geographic point at the centre of the control.</summary>
        public PointLatLng Position
        {
            get => position;
            set { position = value; UpdateMarkers(false); }
        }

        public double Zoom
        {
            get => zoom;
            set { zoom = Math.Max(0, Math.Min(MaxZoom, value)); UpdateMarkers(true); }
        }

        public PointLatLng FromLocalToLatLng(int x, int y) => FromLocal(x, y);

        /// <summary>Local pixel of a point, truncated to whole pixels.</summary>
        public GPoint FromLatLngToLocal(PointLatLng point)
        {
            Point p = ToLocal(point);
            return new GPoint((long)p.X, (long)p.Y);
        }

        /// <summary>Centres the rectangle at the largest whole zoom that shows it whole; false while the control has no size.</summary>
        public bool SetZoomToFitRect(RectLatLng rect)
        {
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return false;
            var topLeft = rect.LocationTopLeft;
            var bottomRight = new PointLatLng(topLeft.Lat - rect.Size.HeightLat, topLeft.Lng + rect.Size.WidthLng);
            int z = MaxZoom;
            (double X, double Y) a, b;
            while (true)
            {
                a = Projection.ToPixel(topLeft, z);
                b = Projection.ToPixel(bottomRight, z);
                if (z == 0 || (b.X - a.X <= ActualWidth && b.Y - a.Y <= ActualHeight))
                    break;
                z--;
            }
            position = Projection.FromPixel((a.X + b.X) / 2, (a.Y + b.Y) / 2, z);
            Zoom = z;
            return true;
        }

        /// <summary>Moves the shape to Points[0] and rebuilds its path in pixels from there. A Path already set as
        /// the Shape keeps its style and takes the new geometry.</summary>
        public virtual void RegenerateShape(IShapable shapable)
        {
            var marker = (GMapMarker)shapable;
            if (shapable.Points.Count == 0)
                return;
            marker.Position = shapable.Points[0];
            Point origin = ToLocal(shapable.Points[0]);
            var local = shapable.Points.Select(p => { Point l = ToLocal(p); return new Point(l.X - origin.X, l.Y - origin.Y); }).ToList();
            Path path = shapable.CreatePath(local, true);
            if (marker.Shape is Path old && old != path)
                old.Data = path.Data;
            else
                marker.Shape = path;
        }

        Point ToLocal(PointLatLng point)
        {
            var p = Projection.ToPixel(point, zoom);
            var c = Projection.ToPixel(position, zoom);
            return new Point(p.X - c.X + ActualWidth / 2, p.Y - c.Y + ActualHeight / 2);
        }

        PointLatLng FromLocal(double x, double y)
        {
            var c = Projection.ToPixel(position, zoom);
            return Projection.FromPixel(c.X + x - ActualWidth / 2, c.Y + y - ActualHeight / 2, zoom);
        }

        void UpdateMarkers(bool zoomed)
        {
            foreach (var marker in Markers.ToList())
            {
                if (zoomed && marker is IShapable shapable)
                    RegenerateShape(shapable);
                Place(marker);
            }
        }

        void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GMapMarker marker in e.OldItems ?? new GMapMarker[0])
                marker.PropertyChanged -= Marker_PropertyChanged;
            foreach (GMapMarker marker in e.NewItems ?? new GMapMarker[0])
            {
                marker.PropertyChanged += Marker_PropertyChanged;
                if (marker is IShapable shapable)
                    RegenerateShape(shapable);
            }
        }

        void Marker_PropertyChanged(object sender, PropertyChangedEventArgs e) => Place((GMapMarker)sender);

        void Place(GMapMarker marker)
        {
            if (ItemContainerGenerator.ContainerFromItem(marker) is ContentPresenter container)
                Place(container, marker);
        }

        void Place(ContentPresenter container, GMapMarker marker)
        {
            Point p = ToLocal(marker.Position);
            Canvas.SetLeft(container, p.X + marker.Offset.X);
            Canvas.SetTop(container, p.Y + marker.Offset.Y);
            Panel.SetZIndex(container, marker.ZIndex);
            if (container.Content != marker.Shape)
                container.Content = marker.Shape;
        }

        // Each marker sits in a ContentPresenter whose DataContext is the marker, so its Shape (and whatever a hit
        // test finds inside it) leads back to the marker.
        protected override bool IsItemItsOwnContainerOverride(object item) => false;

        protected override DependencyObject GetContainerForItemOverride() => new ContentPresenter();

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = (ContentPresenter)element;
            container.DataContext = item;
            Place(container, (GMapMarker)item);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            ((ContentPresenter)element).Content = null;
            base.ClearContainerForItemOverride(element, item);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (CanDragMap && e.ChangedButton == DragButton)
                dragFrom = e.GetPosition(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragFrom == null)
                return;
            Point p = e.GetPosition(this);
            Position = FromLocal(ActualWidth / 2 - (p.X - dragFrom.Value.X), ActualHeight / 2 - (p.Y - dragFrom.Value.Y));
            dragFrom = p;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == DragButton)
                dragFrom = null;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            dragFrom = null;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            Zoom = Math.Round(Zoom) + Math.Sign(e.Delta);
        }
    }
}
