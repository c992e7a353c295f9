/*
 * Page that hosts an embedded Chromium browser and points it at a fixed web address every time the
 * page loads, so returning to the page reloads that address; an exception thrown while setting the
 * address is shown in a message box instead of propagating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp.Wpf;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// DataPPKPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataPPKPage : Page
    {

        public string baseUrl { get; } = $"https://gppkdrone.my.qxwz.com/passport/?redirect=https%3A%2F%2Fgppkdrone.my.qxwz.com%2Fstark%2F%3Fredirect%3Dhttps%253A%252F%252Fgppkdrone.my.qxwz.com%252F";

        public DataPPKPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MyChrom.Address = baseUrl;
            }
            catch (Exception ex)
            {
                UI.Control.MyMessageBox.Show(ex.Message, "提示");

            }
        }
    }
}
