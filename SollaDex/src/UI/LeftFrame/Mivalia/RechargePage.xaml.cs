/*
 * Shows a recharge page inside Main.MiddleFrame. The close button hides that frame instead of
 * navigating away. Hovering the close button swaps its icon between a focused image and a normal
 * one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// RechargePage.xaml 的交互逻辑
    /// </summary>
    public partial class RechargePage : Page
    {
        /// <summary>
        /// 获取父页面
        /// </summary>
        private Frame Frame
        {
            get
            {
                // This is resolved on every access, so it always uses the current
                // Main.MiddleFrame.
                return Main.MiddleFrame;
            }
        }
        public RechargePage()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
              // Collapsed removes the frame from the layout, but the page stays loaded in it.
              Frame.Visibility =Visibility.Collapsed;
        }


        private void btnClose_MouseEnter(object sender, MouseEventArgs e)
        {
            // A new BitmapImage is loaded on each hover, from a path relative to the application.
            imgClose.Source = new BitmapImage(new Uri(@"../../../Resource/Image/Main/Focus/close.png", UriKind.Relative)); //获取part图片
        }

        private void btnClose_MouseLeave(object sender, MouseEventArgs e)
        {
            imgClose.Source = new BitmapImage(new Uri(@"../../../Resource/Image/Main/close.png", UriKind.Relative)); //获取part图片
        }
    }
}
