/*
 * Code-behind for a user control that only loads its XAML layout, with no data context or
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;
using SollaDex.ViewModel;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// ProjectNav.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectNav : UserControl
    {
        public ProjectNav()
        {
            this.InitializeComponent();
        }
    }
}
