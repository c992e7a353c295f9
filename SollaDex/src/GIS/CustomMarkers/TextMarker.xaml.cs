/*
 * A user control holding one text element, whose content SetText replaces each time it is called.
 */
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.GIS.CustomMarkers
{
    /// <summary>
    /// TextMarker.xaml 的交互逻辑
    /// </summary>
    public partial class TextMarker : UserControl
    {
        public TextMarker()
        {
            InitializeComponent();
        }

        public void SetText(string str)
        {
            textMarker.Text = str;
        }
    }
}
