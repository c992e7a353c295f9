/*
 * Dialog for creating a task: the user types a route name and picks a route type. Confirm passes
 * the type to ConfirmBtnAction, and the caller reads the name from TaskName. A blank name blocks
 * confirm and marks the name border red until the name box is clicked.
 */
using SollaDex.UI.Control;
using SollaDex.UI.DefaultWindows;
using SollaDex.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// NewTaskWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewTaskWindow : WindowBase
    {
        /// <summary>
        /// 新建任务回调Action
        /// </summary>
        public Action<RouteType> ConfirmBtnAction { get; set; }

        /// <summary>
        /// Reads the text box live, so the caller gets whatever the box holds at the moment it
        /// asks.
        /// </summary>
        public string TaskName => this.txtRouteName.Text;
        public NewTaskWindow()
        {
            InitializeComponent();
        }

        private void CloseWindowButtonDowm(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void MiniWindowButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CancelButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ConfirmButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtRouteName.Text))
            {
                this.brdRouteNames.BorderBrush = Brushes.DarkRed;
                return;
            }
            //路线类型
            RouteType routeType = (RouteType)this.libRouteType.SelectedIndex;

            ConfirmBtnAction?.Invoke(routeType);
            Close();
        }

        private void txtRouteName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the name box clears the red error mark that a blank-name confirm set.
            this.brdRouteNames.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#515156"));
        }
    }
}
