/*
 * Builds one row for a project created in this session. The row shows the index and name, the
 * times, and a photo status that the project's UploadPage updates through its status action. The
 * view button navigates ParentFrame to that page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using SollaDex.MivaLia.Project;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// ProjectPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectPanel : UserControl
    {
        /// <summary>
        /// 上一级页面
        /// </summary>
        public Frame ParentFrame { get; set; }

        /// <summary>
        /// 上传图片页
        /// </summary>
        public UploadPage _uploadPage { get; set; }

        /// <summary>
        /// 项目信息
        /// </summary>
        public ProjectInfo projectInfo { get; set; }

        /// <summary>
        /// 方便快速查找项目名称
        /// </summary>
        public string projectName
        {
            get
            {
                return projectInfo.name;
            }
        }

        public int indexId { get; set; }

        public ProjectPanel(int id, ProjectInfo pr)
        {
            InitializeComponent();
            projectInfo = pr;
            indexId = id;
            // For id 3 and name "A", the text is "3-A".
            txtName.Text = indexId.ToString() + "-" + projectInfo.name;
            txtCreateTime.Text = projectInfo.CreateTime.ToString("yyyy-MM-dd HH:mm");
            txtModifyTime.Text = projectInfo.ModifyTime.ToString("yyyy-MM-dd HH:mm");

            // This uses the UploadPage constructor without the flag that the history panel passes.
            // No initial status is painted here, so txtPhoto keeps its XAML default until the page
            // raises the action.
            _uploadPage = new UploadPage(projectInfo);
            _uploadPage.PhotoStatusActioin += ChangePhotoUploadStatus;
        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            // Throws if ParentFrame was never set; ProjectManagementPage sets it when the panel is
            // created.
            ParentFrame.NavigationService.Navigate(_uploadPage);
        }

        /// <summary>
        /// 修改照片上传状态
        /// </summary>
        /// <param name="status"></param>
        private void ChangePhotoUploadStatus(Helper.EnumHelper.ProjectType status)
        {
            // This is the same mapping as the history panel. Unlisted statuses leave the text
            // unchanged, and NEW and UPLOADSTOP keep any earlier brush.
            switch (status)
            {
                case Helper.EnumHelper.ProjectType.NEW:
                    txtPhoto.Text = "待上传";
                    break;
                case Helper.EnumHelper.ProjectType.UPLOADING:
                    txtPhoto.Text = "上传中";
                    txtPhoto.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Yellow"));
                    break;
                case Helper.EnumHelper.ProjectType.UPLOADSTOP:
                    txtPhoto.Text = "上传中止";
                    break;
                case Helper.EnumHelper.ProjectType.UPLOADCOMPLETE:
                    txtPhoto.Text = "上传完成";
                    txtPhoto.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Green"));
                    break;
            }
        }
    }
}
