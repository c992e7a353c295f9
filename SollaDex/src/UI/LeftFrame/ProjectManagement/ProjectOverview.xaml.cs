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
        /// Workers and devices of the project management, each panel on its own view model.
        /// </summary>
        public ProjectOverview()
        {
            this.InitializeComponent();
            this.workerPanel.DataContext = ViewModelLocator.LocatorInstance().ProjectWorkerManage;
            this.devicePanel.DataContext = ViewModelLocator.LocatorInstance().ProjectDeviceManage;
        }
    }
}
