/*
 * Code-behind for a WPF page whose constructor only builds its XAML-defined content.
 */
using System.Windows.Controls;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// ProjectManageMainPage.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectManageMainPage : Page
    {
        public ProjectManageMainPage()
        {
            this.InitializeComponent();
        }
    }
}
