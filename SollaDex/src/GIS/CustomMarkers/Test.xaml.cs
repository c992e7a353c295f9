/*
 * A user control whose text element is filled with the string given to its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.GIS.CustomMarkers
{
    /// <summary>
    /// Test.xaml 的交互逻辑
    /// </summary>
    public partial class Test : UserControl
    {
        public Test(string txt)
        {
            InitializeComponent();
            text.Text = txt;
        }
    }
}
