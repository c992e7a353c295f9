/*
 * A marker control with an info text and a red and a green icon, of which ShowGreenIcon and
 * ShowRedIcon each make just one visible. It also has two size presets: 40 by 50 when enlarged and
 * 30 by 40 in the normal state.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.GIS.CustomMarkers
{
    /// <summary>
    /// NormalMarker.xaml 的交互逻辑
    /// </summary>
    public partial class NormalMarker : UserControl
    {
        public NormalMarker()
        {
            InitializeComponent();
        }

        public void SetInfo(string info)
        {
            tbInfo.Text = info;
        }

        public void MakeMarkerBigger()
        {
            // These sizes apply to the marker element only; MakeMarkerNormal sets it back to 30 by
            // 40.
            marker.Width = 40;
            marker.Height = 50;
        }

        public void MakeMarkerNormal()
        {
            marker.Width = 30;
            marker.Height = 40;
        }

        public void ShowGreenIcon()
        {
            iconRed.Visibility = Visibility.Hidden;
            iconGreen.Visibility = Visibility.Visible;
        }

        public void ShowRedIcon()
        {
            iconGreen.Visibility = Visibility.Hidden;
            iconRed.Visibility = Visibility.Visible;
        }
    }
}
