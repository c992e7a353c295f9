// Stand-in for GMap.NET.WindowsPresentation's markers (not served). The backing fields hold no WPF types, so the
// classes load where WPF is absent (Mono).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GMap.NET.WindowsPresentation
{
    /// <summary>A map element at Position; GMapControl shows its Shape there, moved by Offset.</summary>
    public class GMapMarker : INotifyPropertyChanged
    {
        object shape;
        PointLatLng position;
        double offsetX, offsetY;
        int zIndex;

        public object Tag;

        public GMapMarker(PointLatLng pos)
        {
            position = pos;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UIElement Shape
        {
            get => (UIElement)shape;
            set { shape = value; Changed(nameof(Shape)); }
        }

        public PointLatLng Position
        {
            get => position;
            set { position = value; Changed(nameof(Position)); }
        }

        public Point Offset
        {
            get => new Point(offsetX, offsetY);
            set { offsetX = value.X; offsetY = value.Y; Changed(nameof(Offset)); }
        }

        public int ZIndex
        {
            get => zIndex;
            set { zIndex = value; Changed(nameof(ZIndex)); }
        }

        public virtual void Clear()
        {
            shape = null;
            Changed(nameof(Shape));
        }

        void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>A marker drawn as a path through its points; GMapControl.RegenerateShape builds it.</summary>
    public interface IShapable
    {
        List<PointLatLng> Points { get; }
        Path CreatePath(List<Point> localPath, bool addBlurEffect);
    }

    public class GMapRoute : GMapMarker, IShapable
    {
        /// <summary>Copies the points: the caller's list may change or be cleared afterwards.</summary>
        public GMapRoute(IEnumerable<PointLatLng> points) : base(points.FirstOrDefault())
        {
            Points = new List<PointLatLng>(points);
        }

        public List<PointLatLng> Points { get; }

        public override void Clear()
        {
            base.Clear();
            Points.Clear();
        }

        /// <summary>An open line through the local points (pixels from Points[0]); addBlurEffect is not drawn.</summary>
        public virtual Path CreatePath(List<Point> localPath, bool addBlurEffect) => LocalPath.Create(localPath, false);
    }

    public class GMapPolygon : GMapMarker, IShapable
    {
        /// <summary>Copies the points: the caller's list may change or be cleared afterwards.</summary>
        public GMapPolygon(IEnumerable<PointLatLng> points) : base(points.FirstOrDefault())
        {
            Points = new List<PointLatLng>(points);
        }

        public List<PointLatLng> Points { get; }

        public override void Clear()
        {
            base.Clear();
            Points.Clear();
        }

        /// <summary>A closed, filled outline through the local points (pixels from Points[0]); addBlurEffect is not drawn.</summary>
        public virtual Path CreatePath(List<Point> localPath, bool addBlurEffect) => LocalPath.Create(localPath, true);
    }

    static class LocalPath
    {
        public static Path Create(List<Point> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(points[0], closed, closed);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            geometry.Freeze();
            return new Path
            {
                Data = geometry,
                Stroke = Brushes.Blue,
                StrokeThickness = 2,
                Fill = closed ? new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0xFF)) : null
            };
        }
    }
}
