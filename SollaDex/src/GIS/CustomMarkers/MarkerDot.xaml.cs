/*
 * A WPF map marker drawn as a dot, with a popup that shows a title and a coordinate text while the
 * mouse is over it. The constructor keeps the map and the GMapMarker the control belongs to,
 * builds the popup label and hooks up the events. A size change moves the marker offset so the
 * dot's centre sits on the map point. Hovering raises the marker's ZIndex by 10000, and leaving
 * lowers it again. Pressing the left button captures the mouse and releasing it frees the mouse;
 * moving with the button held while captured writes the marker position to the console.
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
    /// MarkerDot.xaml 的交互逻辑
    /// 用于航点等比较多的情况下
    /// </summary>
    public partial class MarkerDot : UserControl
    {
        private Popup Popup;
        private Label Label;
        private GMapMarker Marker;
        private Map Map;

        public MarkerDot(Map map, GMapMarker marker, string title, string latlng)
        {
            InitializeComponent();
            Map = map;
            Marker = marker;
            // Tag holds the title, so code holding the control can read the title back from it.
            Tag = title;

            Popup = new Popup();
            Label = new Label();

            Loaded += MarkerDot_Loaded;
            SizeChanged += MarkerDot_SizeChanged;
            MouseEnter += MarkerControl_MouseEnter;
            MouseLeave += MarkerControl_MouseLeave;
            MouseMove += MarkerDot_MouseMove;
            MouseLeftButtonUp += MarkerDot_MouseLeftButtonUp;
            MouseLeftButtonDown += MarkerDot_MouseLeftButtonDown;

            // PlacementMode.Mouse opens the popup at the pointer position rather than beside the
            // marker.
            Popup.Placement = PlacementMode.Mouse;
            Label.Background = System.Windows.Media.Brushes.White;
            Label.Foreground = System.Windows.Media.Brushes.Black;
            Label.BorderBrush = System.Windows.Media.Brushes.DarkGray;
            Label.BorderThickness = new Thickness(1);
            Label.Padding = new Thickness(5);
            Label.FontSize = 12;
            Label.Content = title + "\r\n" + latlng;
            Popup.Child = Label;
        }

        private void MarkerDot_Loaded(object sender, RoutedEventArgs e)
        {
            // Freezing the image source, when it allows it, makes it read-only, which lets WPF
            // skip change tracking for it when many dots are drawn.
            if (icon.Source.CanFreeze)
            {
                icon.Source.Freeze();
            }
        }

        private void MarkerDot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Offsetting by half the width and half the height centres the control on the point; a
            // 10 by 10 dot gets an offset of (-5, -5).
            Marker.Offset = new Point(-e.NewSize.Width / 2, -e.NewSize.Height / 2);
        }

        private void MarkerDot_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this.IsMouseCaptured)
            {
                var pos = e.GetPosition(Map);
                System.Console.WriteLine("--------------------pos:" + Marker.Position.Lng + ", " + Marker.Position.Lat);
                return;
            }
        }
        private void MarkerDot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsMouseCaptured)
            {
                Mouse.Capture(this);
            }
        }
        private void MarkerDot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Mouse.Capture(null);
            }
        }

        private void MarkerControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Enter and leave must stay paired: each adds or removes 10000, so the ZIndex returns
            // to its starting value only after one leave for every enter.
            Marker.ZIndex -= 10000;
            Popup.IsOpen = false;
        }

        private void MarkerControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Marker.ZIndex += 10000;
            Popup.IsOpen = true;
        }
    }
}
