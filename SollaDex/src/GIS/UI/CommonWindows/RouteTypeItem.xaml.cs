/*
 * List box item that shows a route type with an image and a title, both exposed as dependency
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// RouteTypeItem.xaml 的交互逻辑
    /// </summary>
    public partial class RouteTypeItem : ListBoxItem
    {
        public string RouteImgStr { get => (string)GetValue(RouteImgStrProperty); set => SetValue(RouteImgStrProperty, value); }

        public static readonly DependencyProperty RouteImgStrProperty =
            DependencyProperty.Register("RouteImgStr", typeof(string), typeof(RouteTypeItem), new PropertyMetadata(SetRouteImg));

        /// <summary>
        /// Loads routeImg from the new string as a relative or absolute URI. A null value is
        /// ignored, and a string that is not a valid URI throws when the property is set.
        /// </summary>
        private static void SetRouteImg(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as RouteTypeItem;
            if (control != null)
            {
                string msg = e.NewValue as string;
                if (msg != null)
                {
                    control.routeImg.Source = new BitmapImage(new Uri(msg, UriKind.RelativeOrAbsolute));
                }
            }
        }

        public string RouteTitle { get => (string)GetValue(RouteTitleProperty); set => SetValue(RouteTitleProperty, value); }

        /// <summary>
        /// Only stores the title, with an empty string as default; no change callback acts on it in
        /// this class.
        /// </summary>
        public static readonly DependencyProperty RouteTitleProperty =
            DependencyProperty.Register("RouteTitle", typeof(string),typeof(RouteTypeItem), new PropertyMetadata(""));
        public RouteTypeItem()
        {
            InitializeComponent();
        }
    }
}
