using System.Windows;

namespace SollaDex.Tool
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// App.xaml sets no StartupUri, so this handler is what opens the main window. The pages
        /// read SollaDex's Config (VersionLine, Language), so it is loaded first.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Config.ReadConfig();
            var wnd = new MainWindow();
            wnd.Show();
        }
    }
}
