using System.Windows;
using System.Windows.Controls;
using SollaDex.ViewModel;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// ProjectOverview.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectOverview : UserControl
    {
        /// <summary>
        /// This panel has no logic of its own.
        /// </summary>
        public ProjectOverview()
        {
            this.InitializeComponent();
        }
    }
}
