/*
 * Code-behind for a WindowBase-derived window whose constructor only loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using SollaDex.UI.DefaultWindows;

namespace SollaDex.GIS.UI
{
    /// <summary>
    /// AddRouteTaskWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddRouteTaskWindow : WindowBase
    {
        public AddRouteTaskWindow()
        {
            InitializeComponent();
        }
    }
}
