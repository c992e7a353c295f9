/*
 * Manages a page with two tabs: tab 0 lists projects created in this session, and tab 1 lists the
 * user's history from the server. btnAdd_Click creates a project through APIHelper and appends a
 * ProjectPanel to projectInfoList. InitOldProjects rebuilds oldProjectInfoList from
 * GetProjectList. It runs on load, on the refresh button and on each timer tick. Search and reset
 * only rebuild the visible stack panel of the selected tab from these two lists. They never change
 * the lists themselves.
 */
using SollaDex.MivaLia.API;
using SollaDex.MivaLia.Project;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// ProjectManagement.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectManagementPage : Page
    {
        /// <summary>
        /// 当前用户项目列表
        /// </summary>
        public List<ProjectPanel> projectInfoList;

        /// <summary>
        /// 当前用户历史项目列表
        /// </summary>
        public List<OldProjectPanel> oldProjectInfoList;

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so dt_Tick can touch controls directly; the
        /// server call in InitOldProjects therefore also runs on that thread.
        /// </summary>
        public DispatcherTimer dt = new System.Windows.Threading.DispatcherTimer();

        public ProjectManagementPage()
        {
            InitializeComponent();
            projectInfoList = new List<ProjectPanel>();
            oldProjectInfoList = new List<OldProjectPanel>();
            // 600000 ms is 10 minutes between automatic history refreshes.
            dt.Interval = TimeSpan.FromMilliseconds(600000);
            dt.Tick += new EventHandler(dt_Tick);
        }

        public void dt_Tick(object sender, EventArgs e)
        {
            InitOldProjects();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //加载当前项目列表
            spProject.Children.Clear();
            // The panels live in the list and survive the page being unloaded. Clearing the
            // children first keeps a reload from adding each panel twice, because a WPF element
            // can have only one parent.
            projectInfoList.ForEach(o =>
            {
                spProject.Children.Add(o);
            });

            //加载历史项目列表
            InitOldProjects();


            dt.Start();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var createDialogWindow = new CreateProjectWindow();
            // ShowDialog returns bool?, so both false and null count as a cancel.
            if (createDialogWindow.ShowDialog() != true)
            {
                createDialogWindow.Close();
                return;
            }
            // This switches to the current-projects tab so the new panel is visible.
            tcContent.SelectedIndex = 0;
            //获取项目名称
            string projectName = createDialogWindow.projectName;
            //关闭创建弹窗
            createDialogWindow.Close();
            //创建项目
            APIHelper.returnCreateProject response = APIHelper.Instance.CreateProject(projectName);
            // A null response is reported as a connection error; any code other than 200 shows the
            // server's message instead.
            if (response == null)
            {
                MyMessageBox.Show("创建失败：连接服务器出错", "提示");
                return;
            }
            //失败则返回消息。
            if (!response.code.Equals(200))
            {
                Log.Error(response.msg);
                MyMessageBox.Show(response.msg, "提示");
                return;
            }
            //添加一个新创建的
            int i = projectInfoList.Count + 1;    //记录项目序号
            // The data returned by CreateProject is used as the new project's id.
            ProjectInfo info = new ProjectInfo(response.data, projectName);
            info.CreateTime = DateTime.Now;
            info.ModifyTime = DateTime.Now;
            ProjectPanel newPanel = new ProjectPanel(i, info);
            // Without this, the panel's view button has no frame to navigate.
            newPanel.ParentFrame = LeftFrame;
            projectInfoList.Add(newPanel);
            spProject.Children.Add(newPanel);
        }

        /// <summary>
        /// 获取用户的历史数据
        /// </summary>
        private void InitOldProjects()
        {
            Log.Debug("千寻：定时刷新列表");

            APIHelper.returnGetProjectList response = APIHelper.Instance.GetProjectList();
            if (response == null)
            {
                Log.Error($"获取列表失败");
                return;
            }
            if (response.code != 200 || response.data == null)
            {
                Log.Error($"获取列表失败:" + response.msg);
                return;
            }

            // Only the count is compared: if the server returns as many items as there are history
            // panels now, the list is kept, even if names or statuses changed.
            if (oldProjectInfoList != null && oldProjectInfoList.Count == response.data.items.Length)
            {
                return;
            }

            // The list is replaced before filling. If an item throws, the loop stops, and only the
            // panels built so far are shown.
            oldProjectInfoList = new List<OldProjectPanel>();
            //填充数据
            try
            {
                foreach (APIHelper.GetProjectInfo.ListInfo item in response.data.items)
                {
                    // Projects created in this session already have a ProjectPanel, so they are
                    // skipped here to avoid showing them twice.
                    if (!projectInfoList.Exists(o => o.projectInfo.projectId == item.id))
                    {
                        ProjectInfo info = new ProjectInfo(item.id, item.name);
                        // Enum.Parse is case-sensitive and throws on an unknown name; the catch
                        // below logs it, which ends the loop.
                        info.projectType = (Helper.EnumHelper.ProjectType)Enum.Parse(typeof(Helper.EnumHelper.ProjectType), item.uploadStatus);
                        // Convert.ToDateTime parses with the current culture.
                        info.CreateTime = Convert.ToDateTime(item.gmtCreate);
                        info.ModifyTime = Convert.ToDateTime(item.gmtModified);
                        // Numbers count only the panels added here, so skipped items leave no
                        // gaps.
                        int i = oldProjectInfoList.Count + 1;    //记录项目序号
                        OldProjectPanel newPanel = new OldProjectPanel(i, info);

                        newPanel.ParentFrame = LeftFrame;
                        oldProjectInfoList.Add(newPanel);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }

            // The display is rebuilt even after a caught error, showing whatever was built.
            spOldProject.Children.Clear();
            oldProjectInfoList.ForEach(o =>
            {
                spOldProject.Children.Add(o);
            });
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            string search = txtSearch.Text;
            if (string.IsNullOrWhiteSpace(search))
            {
                return;
            }

            // Index 0 is the current-projects tab and 1 is the history tab.
            if (tcContent.SelectedIndex == 0)
            {
                // string.Contains is ordinal and case-sensitive. Filtering only changes which
                // panels are shown.
                var list = projectInfoList.Where(o => o.projectName.Contains(search)).ToList();
                spProject.Children.Clear();
                list.ForEach(o =>
                {
                    spProject.Children.Add(o);
                });
                return;
            }
            if (tcContent.SelectedIndex == 1)
            {
                var list = oldProjectInfoList.Where(o => o.projectName.Contains(search)).ToList();
                spOldProject.Children.Clear();
                list.ForEach(o =>
                {
                    spOldProject.Children.Add(o);
                });
                return;
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Reset restores the full list of the selected tab after a search.
            if (tcContent.SelectedIndex == 0)
            {
                spProject.Children.Clear();
                projectInfoList.ForEach(o =>
                {
                    spProject.Children.Add(o);
                });
                return;
            }
            if (tcContent.SelectedIndex == 1)
            {
                spOldProject.Children.Clear();
                oldProjectInfoList.ForEach(o =>
                {
                    spOldProject.Children.Add(o);
                });
                return;
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            InitOldProjects();
        }
    }
}
