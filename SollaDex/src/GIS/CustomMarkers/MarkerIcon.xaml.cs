/*
 * A WPF map marker drawn as an icon with a name, with a popup that shows the title and an optional
 * coordinate text while hovered. Two images take turns: icon in the normal state and iconhide in
 * the selected state. IconSelected picks between them from the IsSelected flag, or from the hover
 * state when ChangeIconByHover is on. The constructor ties the control to its GMapMarker and map,
 * and hovering raises and lowers the ZIndex by 10000. A size change repositions the marker so the
 * bottom centre of the control sits on the point.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SollaDex.GIS.Source;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.GIS.CustomMarkers
{
    /// <summary>
    /// MarkerIcon.xaml 的交互逻辑
    /// </summary>
    public partial class MarkerIcon : UserControl
    {


        private Popup Popup;
        private Label Label;
        private GMapMarker Marker;
        private Map Map;

        private bool isSelected = false;
        public bool IsSelected
        {
            get { return isSelected; }
            // Setting IsSelected redraws at once, so the image matches the flag without waiting
            // for a mouse event.
            set
            {
                isSelected = value;
                IconSelected();
            }
        }

        /// <summary>
        /// hover时改变控件颜色
        /// </summary>
        public bool ChangeIconByHover = true;
        public MarkerIcon(Map map, GMapMarker marker,
            string title, string latlng = "")
        {
            InitializeComponent();

            Map = map;
            Marker = marker;
            Tag = title;

            Popup = new Popup();
            Label = new Label();
            // The title is written both to txtName, which is always visible, and to Tag.
            txtName.Text = title;

            Loaded += MarkerIcon_Loaded;
            SizeChanged += MarkerIcon_SizeChanged;
            MouseEnter += MarkerControl_MouseEnter;
            MouseLeave += MarkerControl_MouseLeave;
            MouseMove += MarkerIcon_MouseMove;
            MouseLeftButtonUp += MarkerIcon_MouseLeftButtonUp;
            MouseLeftButtonDown += MarkerIcon_MouseLeftButtonDown;

            Popup.Placement = PlacementMode.Mouse;
            Label.Background = System.Windows.Media.Brushes.White;
            Label.Foreground = System.Windows.Media.Brushes.Black;
            Label.BorderBrush = System.Windows.Media.Brushes.DarkGray;
            Label.BorderThickness = new Thickness(1);
            Label.Padding = new Thickness(5);
            Label.FontSize = 12;
            // With the default empty latlng, the popup shows the title followed by an empty second
            // line.
            Label.Content = title + "\r\n" + latlng;
            Popup.Child = Label;
        }

        private void MarkerIcon_Loaded(object sender, RoutedEventArgs e)
        {
            if (icon.Source.CanFreeze)
            {
                icon.Source.Freeze();
            }
        }

        private void MarkerIcon_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= MarkerIcon_Unloaded;
            Loaded -= MarkerIcon_Loaded;
            SizeChanged -= MarkerIcon_SizeChanged;
            MouseEnter -= MarkerControl_MouseEnter;
            MouseLeave -= MarkerControl_MouseLeave;
            MouseMove -= MarkerIcon_MouseMove;
            MouseLeftButtonUp -= MarkerIcon_MouseLeftButtonUp;
            MouseLeftButtonDown -= MarkerIcon_MouseLeftButtonDown;

            Marker.Shape = null;
            icon.Source = null;
            icon = null;
            Popup = null;
            Label = null;
        }

        private void MarkerIcon_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The offset is half the width to the left and the full height upward, so the bottom
            // centre marks the point; a 30 by 40 icon gets an offset of (-15, -40).
            Marker.Offset = new Point(-e.NewSize.Width / 2, -e.NewSize.Height);
        }

        private void MarkerIcon_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this.IsMouseCaptured)
            {
                var pos = e.GetPosition(Map);
                System.Console.WriteLine("--------------------pos:" + Marker.Position.Lng + ", " + Marker.Position.Lat);
                return;
            }
        }
        private void MarkerIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsMouseCaptured)
            {
                Mouse.Capture(null);
            }
        }
        private void MarkerIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Mouse.Capture(null);
            }
        }

        private void MarkerControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Marker.ZIndex -= 10000;
            Popup.IsOpen = false;
            // When hover changes are off, leaving keeps whatever image IconSelected last showed.
            if (ChangeIconByHover)
            {
                // Passing false still shows the selected image when IsSelected is true, because
                // IconSelected checks the flag first.
                IconSelected(false);
            }
        }

        private void MarkerControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Marker.ZIndex += 10000;
            Popup.IsOpen = true;
            if (ChangeIconByHover)
            {
                IconSelected(true);
            }
        }

        public void IconSelected(bool? op = null)
        {
            // A null op leaves the choice to IsSelected, and true forces the selected image. False
            // never overrides a set IsSelected. For example, IsSelected false with op true shows
            // iconhide, and IsSelected true with op false also shows iconhide.
            if (isSelected || (op != null && op.Value))
            {
                iconhide.Visibility = Visibility.Visible;
                icon.Visibility = Visibility.Hidden;
            }
            else
            {
                icon.Visibility = Visibility.Visible;
                iconhide.Visibility = Visibility.Hidden;
            }

        }
    }
}
