/*
 * Loading indicator control whose Show and Hide switch its visibility and start or pause the
 * storyboard resource named myStoryBoard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SollaDex.UI
{
    /// <summary>
    /// 加载动画视图
    /// </summary>
    public partial class WaitingView : UserControl
    {
        #region 构造/析构函数
        public WaitingView()
        {
            InitializeComponent();          
        }
        #endregion

        #region 方法
        /// <summary>
        /// 显示
        /// </summary>
        public void Show()
        {
            this.Visibility = Visibility.Visible;
            (this.FindResource("myStoryBoard") as Storyboard).Begin();
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public void Hide()
        {
            // Collapsed gives up the control's layout space, and the storyboard is paused rather
            // than stopped while hidden.
            this.Visibility = Visibility.Collapsed;
            (this.FindResource("myStoryBoard") as Storyboard).Pause();
        }
        #endregion
    }
}
