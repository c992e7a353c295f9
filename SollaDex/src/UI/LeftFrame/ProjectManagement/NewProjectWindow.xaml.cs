/*
 * Dialog that either creates a project record or edits an existing one, chosen by WindowType (0
 * create, 1 edit). The caller sets WindowType, and ProjectId for edits, before the window loads.
 * On load it sets the title and, when editing, fills the fields from the stored project. Confirm
 * checks that name and type are filled in. It then inserts a new ProjectEntity and creates its
 * task file, or updates the existing row. Finally it reloads the project list and role-management
 * view models and closes. Each database access opens and disposes its own data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.GIS.Source;
using SollaDex.ProjectManageEntities;
using SollaDex.UI.Control;
using SollaDex.ViewModel;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// NewProjectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewProjectWindow : Window
    {
        /// <summary>
        /// Read once in Window_Loaded and again on Confirm. Any value other than 0 or 1 leaves the
        /// title unset, saves nothing on Confirm, and still refreshes and closes.
        /// </summary>
        public int WindowType { set; get; }//0 新建，1 修改
        /// <summary>
        /// Key of the project being edited; it is only read when WindowType is 1.
        /// </summary>
        public int ProjectId { set; get; }
        public NewProjectWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            //1 检查数据的有效性
            if (string.IsNullOrWhiteSpace(this.txtProjectName.Text))
            {
                MyMessageBox.Show("请输入项目名称","提示");
                return;
            }
            if (string.IsNullOrWhiteSpace(this.cboProjectType.Text))
            {
                MyMessageBox.Show("请选择项目类型", "提示");
                return;
            }

            //新的
            if (WindowType == 0)
            {
                //1 实体
                var entity = new ProjectEntity
                {
                    CreatedTime = DateTime.Now,
                    Description = this.txtProjectDescription.Text,
                    ProjectAddress = this.txtProjectAddress.Text,
                    ProjectName = this.txtProjectName.Text,
                    UpdatedTime = DateTime.Now,
                    ProjectType = this.cboProjectType.Text,
                };
                //2 保存数据
                using (var db = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                {
                    db.Projects.Add(entity);
                    // Saving happens before CreateTask so that entity.Id carries the key assigned
                    // on insert rather than its default value.
                    db.SaveChanges();
                }
                //3 创建任务文件
                ShareMapTaskManager.CreateTask(entity.Id);
            }
            //修改的
            else if (WindowType == 1)
            {
                using (var db = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                {
                    // If the row no longer exists, Find returns null and nothing is saved. The
                    // view models still reload and the window closes without a message.
                    var project = db.Projects.Find(ProjectId);
                    if (project != null )
                    {
                        project.Description = this.txtProjectDescription.Text;
                        project.ProjectAddress = this.txtProjectAddress.Text;
                        project.ProjectName = this.txtProjectName.Text;
                        project.ProjectType = this.cboProjectType.Text;
                        // CreatedTime is left as stored; only UpdatedTime changes on edit.
                        project.UpdatedTime = DateTime.Now;
                        db.SaveChanges();
                    }
                }
            }
            //刷新项目
            ViewModelLocator.LocatorInstance().ProjectsList.LoadDataFromDb();
            //刷新项目角色管理
            ViewModelLocator.LocatorInstance().ProjectWorkerManage.LoadDataFromDb();

            this.Close();
        }

        private void Border_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag only starts while it is
            // pressed.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Copies the stored project into the form fields. A missing row leaves them blank, and any
        /// exception is only logged, so the dialog still opens.
        /// </summary>
        private void LoadProjectData()
        {
            try
            {
                using (var db = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                {
                    var entity = db.Projects.Find(ProjectId);
                    if (entity != null)
                    {
                        this.txtProjectName.Text = entity.ProjectName;
                        this.txtProjectAddress.Text = entity.ProjectAddress;
                        this.cboProjectType.Text = entity.ProjectType;
                        this.txtProjectDescription.Text = entity.Description;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("LoadProjectData error, "+ ex.Message+"\n"+ex.StackTrace);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The title text reads "new project" or "edit project"; only edit mode preloads the
            // stored data.
            if (WindowType == 0)
            {
                this.tbTittle.Text = "新建项目";
            }
            else if (WindowType == 1)
            {
                this.tbTittle.Text = "修改项目";

                LoadProjectData();
            }
        }
    }
}
