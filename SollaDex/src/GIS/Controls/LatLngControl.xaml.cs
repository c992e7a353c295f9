/*
 * A WPF control that shows a latitude, longitude and altitude. Latitude and longitude are held in
 * a Geographic point, and altitude is held in a field. Each setter ignores a value equal to the
 * current one; otherwise it stores the value and writes it to its label. Latitude and longitude
 * are shown to five decimals, altitude to two.
 */
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.GIS.Controls
{
    /// <summary>
    /// LatLngControl.xaml 的交互逻辑
    /// </summary>
    public partial class LatLngControl : UserControl
    {

        private GeoUtility.GeoSystem.Geographic point = new GeoUtility.GeoSystem.Geographic();

        public double Lat
        {
            get
            {
                return point.Latitude;
            }

            set
            {
                // Equal values return early, so the label is rewritten only on a real change;
                // setting 30.123456 shows "30.12346".
                if (point.Latitude == value)
                {
                    return;
                }
                point.Latitude = value;
                lblLat.Content = point.Latitude.ToString("0.00000");
            }
        }

        public double Lng
        {
            get
            {
                return point.Longitude;
            }

            set
            {
                // Same early return as Lat; a longitude of 120.5 shows "120.50000".
                if (point.Longitude == value)
                {
                    return;
                }
                point.Longitude = value;
                lblLng.Content = point.Longitude.ToString("0.00000");
            }
        }

        private double _alt;

        public double Alt
        {
            get
            {
                return _alt;
            }

            set
            {
                if (_alt == value)
                {
                    return;
                }
                _alt = value;
                // Two decimals are shown, so an altitude of 12.3 appears as "12.30".
                lblAlt.Content = _alt.ToString("0.00");
            }
        }

        public LatLngControl()
        {
            InitializeComponent();
        }
    }
}
