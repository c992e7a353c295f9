/*
 * Page for building an upload project as a tree of ProjectViewModel check boxes. Checking or
 * unchecking a node sets all of its children to the same state and then updates its parent. The
 * create button asks for a project name through CreateProjectWindow and for flight folders through
 * a multi-select folder dialog, then binds a new list with a single root node to the tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SollaDex.MivaLia.Project;
using SollaDex.UI.Control;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// DataUploadPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataUploadPage : Page
    {
        

        public DataUploadPage()
        {
            InitializeComponent();
           
        }

        public List<ProjectViewModel> ViewModels { get; set; }

        #region
        /// <summary>
        /// 选中父项目时，子项目全部选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkFlight_Checked(object sender, RoutedEventArgs e)
        {
            var flight = (sender as CheckBox).DataContext as ProjectViewModel;
            CheckChanged(flight, true);
        }

        /// <summary>
        /// Sets all children to the new state, then updates only the direct parent: it becomes
        /// checked when all its children are checked and unchecked when none are. Example: with
        /// three children all checked, unchecking one leaves a mix, so neither test matches and the
        /// parent keeps its checked state. Grandparents are not changed by this call.
        /// </summary>
        private void CheckChanged(ProjectViewModel flight, bool isChecked)
        {
            if (flight == null)
            {
                return;
            }

            //设置子项选中状态
            if (flight.Children != null && flight.Children.Length > 0)
            {
                flight.Children.ToList().ForEach(x => x.IsChecked = isChecked);
            }

            //设置父级状态
            if (flight.Parent != null)
            {
                var parent = flight.Parent;
                if (parent.Children.ToList().All(x => x.IsChecked))
                {
                    parent.IsChecked = true;
                }
                else if (parent.Children.ToList().All(x => !x.IsChecked))
                {
                    parent.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// 是否全部选中，取消选中父节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkFlight_Unchecked(object sender, RoutedEventArgs e)
        {
            var flight = (sender as CheckBox).DataContext as ProjectViewModel;
            CheckChanged(flight, false);
        }
        #endregion

        #region 项目文件选择
        private void lblCreateProject_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            //弹出窗口-选择文件
            ViewModels = new List<ProjectViewModel>();
            // Each click replaces the whole list, so the tree starts again from one root node with
            // id 0.
            ViewModels.Add(new ProjectViewModel(0) { name = "项目" });

            CreateProjectWindow create = new CreateProjectWindow();
            // A dialog closed without an answer returns null, which this test treats the same as
            // Cancel.
            if (create.ShowDialog() != true)
            {
                create.Close();
                return;
            }

            var projectName = create.projectName;//项目名称
            create.Close();
            //选择架次文件夹
            FolderSelectDialog folderSelect = new FolderSelectDialog { Title = "选择架次文件夹" };
            folderSelect.ofd.Multiselect = true;
            if (folderSelect.ShowDialog() == false)
            {
                
                return;
            }
            var files = folderSelect.FileNames;
            ProjectInfo info = new ProjectInfo("01",projectName);
            // Clearing ItemsSource first makes the tree drop its old items and rebuild from the
            // new list.
            treeFlight.ItemsSource = null;
            treeFlight.ItemsSource = ViewModels;
        }
        #endregion
    }
}
