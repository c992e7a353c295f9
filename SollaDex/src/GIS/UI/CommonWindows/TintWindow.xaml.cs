/*
 * Message and confirmation window. The static ShowMessageBox opens it modeless with a single OK
 * button. The instance ShowDialog opens it modal and returns the user's choice. Both do nothing if
 * a TintWindow with the same text is already open.
 */
using SollaDex.UI.DefaultWindows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// TintWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TintWindow : WindowBase
    {
        public Action ConfirmBtnAction { get; set; }

        /// <summary>
        /// Set only by ShowMessageBox. WPF throws InvalidOperationException when DialogResult is
        /// assigned on a window not opened with ShowDialog, and this flag keeps Confirm from doing
        /// that.
        /// </summary>
        private bool isModeless;

        public string TintMsg
        {
            get
            {
                return txtTip.Text;
            }
            set
            {
                txtTip.Text = value;
            }
        }

        public TintWindow()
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
            this.DialogResult = false;
            this.Close();
        }

        private void ConfirmButtonDown(object sender, MouseButtonEventArgs e)
        {
            ConfirmBtnAction?.Invoke();
            if (!this.isModeless && this.leftBorder.Visibility != Visibility.Collapsed)
            {
                // Assigning true makes the pending ShowDialog call return true.
                this.DialogResult = true;
            }
            this.Close();
        }

        public static void ShowMessageBox(string content)
        {
            // Open windows are compared by exact message text, so the same message is never shown
            // twice at once.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is TintWindow
                    && ((TintWindow)window).TintMsg.Equals(content))
                {
                    return;
                }
            }

            // A hidden leftBorder still counts as not collapsed, but a window opened with Show
            // is marked modeless so confirming leaves DialogResult unset.
            var win = new TintWindow
            {
                isModeless = true,
                TintMsg = content,
                leftBorder = { Visibility = Visibility.Hidden },
                rightBtnTx = { Text = "OK" },
                Owner = Application.Current.MainWindow
            };
            win.Show();
        }

        /// <summary>
        /// Returns null without showing anything when the same tip is already open; otherwise it
        /// returns the modal result.
        /// </summary>
        public bool? ShowDialog(string tip,bool isWrap=false)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window is TintWindow
                    && ((TintWindow)window).TintMsg.Equals(tip))
                {
                    return null;
                }
            }
            // Wrapped mode left-aligns the text and enlarges the window to 600 × 300.
            if (isWrap)
            {
                this.txtTip.TextAlignment = TextAlignment.Left;
                Height = 300;
                Width = 600;
            }
            TintMsg = tip;
            Owner = Application.Current.MainWindow;
            return base.ShowDialog();
        }
    }
}
