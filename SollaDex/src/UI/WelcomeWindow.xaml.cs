/*
 * Code-behind for the welcome window. On load it shows the assembly version and sets the checkbox
 * from Config.ShowWelcome inverted, and on close it writes the checkbox back the same way, so the
 * setting round-trips.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using System.Reflection;

namespace SollaDex.UI
{
    /// <summary>
    /// WelcomeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WelcomeWindow : Window
    {
        public WelcomeWindow()
        {
            InitializeComponent();

        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;

            this.txtVersion.Text = "V" + ver.ToString();

            // A checked box means the window should not appear next time, hence the negation.
            this.chkNextShow.IsChecked = !Config.ShowWelcome;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state also compares unequal to
            // false and turns ShowWelcome off.
            Config.ShowWelcome = this.chkNextShow.IsChecked == false;
        }

        private void txtOffical_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.vendor.example/");
        }

        private void txtCourse_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Process.Start("http://203.0.113.10/course/827e2a31-5e6a-4308-863a-7ae6b15f86fb/9.html/");
        }

        /// <summary>
        /// Dragging anywhere on the grid with the left button held moves the whole window.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
