/*
 * Shows a policy document loaded from other/Policy.xps in DVword and returns the user's choice as
 * DialogResult. Agreeing sets Config.ShowPolicy to false, while declining sets DialogResult to
 * false and closes the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Xps.Packaging;

namespace SollaDex.UI
{
    /// <summary>
    /// PolicyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PolicyWindow : Window
    {
        public PolicyWindow()
        {
            this.InitializeComponent();
            this.Load();
        }

        public void Load()
        {
            // ConvertNWordToXPS returns null when the file is missing or cannot be opened, and the
            // ?. then leaves the viewer without a document instead of throwing.
            this.DVword.Document = this.ConvertNWordToXPS()?.GetFixedDocumentSequence();
            // 自动调整合适的显示比例
            this.DVword.FitToWidth();
        }

        private XpsDocument ConvertNWordToXPS()
        {
            XpsDocument doc = null;
            // The path is built from the current working directory, so it depends on where the
            // process was started.
            var policyFile = Path.Combine(Directory.GetCurrentDirectory(), "other", "Policy.xps");
            if (!System.IO.File.Exists(policyFile))
            {
                return null;
            }
            else
            {
                var finfo = new FileInfo(policyFile);
                // An open failure is logged and not rethrown, and the caller gets null.
                try
                {
                    doc = new XpsDocument(policyFile, System.IO.FileAccess.Read);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
            }
            return doc;
        }

        private void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void chkAgree_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, so the agree
            // handlers need no Close call.
            this.DialogResult = true;
            Config.ShowPolicy = false;
        }

        private void lblOk_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
            Config.ShowPolicy = false;
        }

        private void lblCancle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Config.ShowPolicy = false;
        }
    }
}
