/*
 * Chooses which pair of code images to show from Config.Language when the page is built, and hides
 * GridTel outside the Chinese branch.
 */
using System.Windows;
using SollaDex.Common;

namespace SollaDex.UI.RightFrame
{
    /// <summary>
    /// PhonePage.xaml 的交互逻辑
    /// </summary>
    public partial class PhonePage : BasePage
    {
        public PhonePage()
        {
            InitializeComponent();
            // Any language other than Chinese, not only English, takes the else branch and loses
            // GridTel.
            if (Config.Language == SollaDex.Language.Chinese)
            {
                imgCode1En.Visibility = Visibility.Hidden;
                imgCode2En.Visibility = Visibility.Hidden;
                imgCode1Zh.Visibility = Visibility.Visible;
                imgCode2Zh.Visibility = Visibility.Visible;
            }
            else
            {
                GridTel.Visibility = Visibility.Hidden;
                imgCode1Zh.Visibility = Visibility.Hidden;
                imgCode2Zh.Visibility = Visibility.Hidden;
                imgCode1En.Visibility = Visibility.Visible;
                imgCode2En.Visibility = Visibility.Visible;
            }
        }
    }
}
