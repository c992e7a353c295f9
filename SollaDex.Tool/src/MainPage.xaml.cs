/*
 * Acts as the tool menu: each label's MouseDown handler builds a new tool page and navigates to it
 * through the hosting NavigationService, so a tool never keeps input from an earlier visit. Three
 * tools start hidden and are revealed by ShowFunction once MainWindow raises its KeyDownV event.
 * The flag recording that event is static, so every MainPage created afterwards shows them from
 * its constructor. VersionLine then hides or adds one tool each.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.Tool
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Static so it outlives a single page: it is set by the key event, never reset, and read
        /// by every later MainPage constructor.
        /// </summary>
        private static bool isShowFunction = false;
        public MainPage()
        {
            InitializeComponent();

            // Each instance adds its own handler, so a page already on screen reveals the tools at
            // once without being rebuilt.
            MainWindow.Instance.KeyDownV += Instance_KeyDownV;
            if (isShowFunction == true)
                this.ShowFunction();

            // VersionLine selects the tool set: "BRIREREL" hides the mrk converter, and "Mivalia" shows
            // the QX tool, which the XAML collapses.
            if (Config.VersionLine == "BRIREREL")
                lblZTMarkConvert.Visibility = Visibility.Collapsed;
            if (Config.VersionLine == "Mivalia")
                lblQXPOS.Visibility = Visibility.Visible;
        }

        //全局键盘按下事件触发
        private void Instance_KeyDownV()
        {
            // Setting the flag before ShowFunction means pages constructed from now on also start
            // with the tools visible, not just this one.
            isShowFunction = true;
            ShowFunction();
        }

        //功能展示
        private void ShowFunction()
        {
            // Only ever sets Visible and never collapses, so a repeated call changes nothing
            // further.
            lblRewriteDewarp.Visibility = Visibility.Visible;
            lblTerraReportToOPT.Visibility = Visibility.Visible;
            lblImageInfo.Visibility = Visibility.Visible;
        }

        //点击飞行计算
        private void lblCalcFlight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A new page object on each click means the calculator opens empty every time rather
            // than with earlier values.
            var page = new FlightCalculatePage();
            NavigationService.Navigate(page);
        }

        //点击大疆像控数据通用转换器
        private void lblShowBrirerelInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new BRIRERELInfoPage();
            NavigationService.Navigate(page);
        }

        //点击照片重写Dewarp
        private void lblRewriteDewarp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new RewriteDewarpPage();
            NavigationService.Navigate(page);
        }

        //Terra像控转痕迹通用工具
        private void lblTerraReportToOPT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new TerraReportToOptPage();
            NavigationService.Navigate(page);
        }
        //作业图绘制
        private void lblPlotMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new PlotMapPage();
            NavigationService.Navigate(page);
        }

        //点击经纬度转换工具
        private void lblLatLonConvert_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new LatLonFormatConvertPage();
            NavigationService.Navigate(page);
        }

        //点击众拓mrk转换工具
        private void lblZTMarkConvert_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new ZTMarkConvertPage();
            NavigationService.Navigate(page);
        }
        //照片信息查询
        private void lblImageInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new ImageInfoPage(true);
            NavigationService.Navigate(page);
        }

        //旋转照片
        private void lblRotatePhoto_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new RotatePhotoPage();
            NavigationService.Navigate(page);
        }

        //航测量转平面精度
        private void lblConvertOptToMM_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new ConvertOptToMMPage();
            NavigationService.Navigate(page);
        }

        //点击转换POS
        private void lblTransformPOS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new TransformPOSPage();
            NavigationService.Navigate(page);
        }

        //千寻PPK坐标备注
        private void lblQXPOS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var page = new QXPOSPage();
            NavigationService.Navigate(page);
        }
    }
}
