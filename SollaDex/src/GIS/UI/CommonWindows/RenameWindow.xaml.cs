/*
 * Dialog that asks for a name. Confirming passes renameTx's text to ConfirmBtnAction and closes
 * the window; cancel or close only close it.
 */
using SollaDex.UI.DefaultWindows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// RenameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RenameWindow : WindowBase
    {
        public Action<string> ConfirmBtnAction { get; set; }

        public RenameWindow()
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
            // The text is passed as typed, so an empty string is possible. With no callback set,
            // the window still closes.
            ConfirmBtnAction?.Invoke(renameTx.Text);
            this.Close();
        }
    }
}
