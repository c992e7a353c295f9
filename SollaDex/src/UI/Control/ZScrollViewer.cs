/*
 * A ScrollViewer whose vertical position can be set through the writable VerticalOffsetEx
 * dependency property, which lets it be bound or animated. The base VerticalOffset property is
 * read-only.
 */
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI.Control
{
    public class ZScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty VerticalOffsetExProperty = DependencyProperty.Register("VerticalOffsetEx", typeof(double), typeof(ZScrollViewer), new PropertyMetadata(0.0, VerticalOffsetExChangedCallback));

        /// <summary>
        /// Every change scrolls immediately. Reading the property returns the last value set, not
        /// the offset after a manual scroll.
        /// </summary>
        private static void VerticalOffsetExChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UI.Control.ZScrollViewer).ScrollToVerticalOffset((double)e.NewValue);            
        }

        public double VerticalOffsetEx
        {
            get { return (double)GetValue(VerticalOffsetExProperty); }
            set { SetValue(VerticalOffsetExProperty, value); }
        }

        static ZScrollViewer()
        {
            // WPF then looks up a theme style keyed to ZScrollViewer instead of the one keyed to
            // ScrollViewer.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZScrollViewer), new FrameworkPropertyMetadata(typeof(ZScrollViewer)));
        }
    }
}
