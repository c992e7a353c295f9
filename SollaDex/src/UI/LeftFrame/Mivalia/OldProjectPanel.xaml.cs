/*
 * Builds one row for a project loaded from the server's history list. The row shows the project's
 * id, name and times. It owns an UploadPage built for that project with the flag true, and listens
 * to that page's status action to update the photo status text. The view button navigates
 * ParentFrame to the same page instance, so ParentFrame must be assigned before it is clicked.
 */
using SollaDex.MivaLia.Project;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// OldProjectPanel.xaml 的交互逻辑
    /// </summary>
    public partial class OldProjectPanel : UserControl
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
                // This throws if projectInfo is null; the page's search filter reads this property
                // on every panel.
                return projectInfo.name;
            }
        }

        public int indexId { get; set; }

        public Helper.EnumHelper.ProjectType projectType { get; set; }

        public OldProjectPanel(int id, ProjectInfo pr)
        {
            InitializeComponent();
            projectInfo = pr;
            indexId = id;
            txtProjectId.Text = projectInfo.projectId;
            txtName.Text = projectInfo.name;
            txtCreateTime.Text = projectInfo.CreateTime.ToString("yyyy-MM-dd HH:mm");
            txtModifyTime.Text = projectInfo.ModifyTime.ToString("yyyy-MM-dd HH:mm");
            projectType = pr.projectType;

            // One UploadPage is created per panel and reused on each navigation, so its state is
            // kept between visits.
            _uploadPage = new UploadPage(projectInfo, true);
            _uploadPage.PhotoStatusActioin += ChangePhotoUploadStatus;
            // The handler is subscribed first; this call then paints the status from the
            // uploadStatus that the server returned.
            ChangePhotoUploadStatus(projectType);
        }

        /// <summary>
        /// 修改照片上传状态
        /// </summary>
        /// <param name="status"></param>
        private void ChangePhotoUploadStatus(Helper.EnumHelper.ProjectType status)
        {
            // A status not listed here leaves the text unchanged. NEW and UPLOADSTOP set no brush,
            // so a yellow or green foreground from an earlier status stays.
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

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            // Throws if ParentFrame was never set; ProjectManagementPage sets it to its LeftFrame.
            ParentFrame.NavigationService.Navigate(_uploadPage);
        }
    }
}
