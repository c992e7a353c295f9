/*
 * Code-behind for the project list, bound to the ProjectsList view model. Pressing Enter in a name
 * box saves the new name to the project database and reloads the list. The mouse handlers make the
 * box focusable only while it is hovered.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.ViewModel;
using SollaDex.Model.Mvvm;
using SollaDex.UI.Control;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// ProjectsList.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectsList : UserControl
    {
        public ProjectsList()
        {
            this.InitializeComponent();
            this.DataContext = ViewModelLocator.LocatorInstance().ProjectsList;
        }

        /// <summary>
        /// 回车键盘事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The project is looked up in HomeData by the box's data-context Id, then loaded
                // by the same Id from the database, renamed, saved and the list reloaded. If
                // either lookup finds nothing, the method ends silently. Any exception, including
                // a sender that is not a TextBox, shows the generic error.
                try
                {
                    TextBox tbx = sender as TextBox;
                    ProjectManageHomeModel body = tbx.DataContext as ProjectManageHomeModel;
                    ProjectManageHomeModel project = ViewModelLocator.LocatorInstance().ProjectsList.HomeData.FirstOrDefault(s => s.Id == body.Id);
                    if (project != null)
                    {
                        using (ProjectManageDataContext context = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                        {
                            SollaDex.ProjectManageEntities.ProjectEntity entity = context.Projects.Find(body.Id);
                            if (entity != null)
                            {
                                entity.ProjectName = tbx.Text;

                                context.SaveChanges();
                                ViewModelLocator.LocatorInstance().ProjectsList.LoadDataFromDb();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    MyMessageBox.Show("发生错误，操作失败", "提示");
                }
            }
        }

        private void TextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            // Focus is taken on hover and the caret is put at the end with an empty selection, so
            // hovering never selects the text.
            tbx.Focusable = true;
            //屏蔽选择功能
            tbx.Focus();
            tbx.Select(tbx.Text.Length, 0);
        }

        private void TextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            // Focusable is set to false when the mouse leaves; MouseEnter sets it back.
            tbx.Focusable = false;
        }
    }
}
