/*
 * Confirmation dialog for adjusting a model. The close button, cancel and confirm all close the
 * window. Only confirm first calls the caller-supplied callback, and it always passes an empty
 * string.
 */
using Microsoft.Win32;
using SollaDex.UI.Control;
using SollaDex.UI.DefaultWindows;
using System;
using System.Windows;
using System.Windows.Input;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// AdjustModelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AdjustModelWindow : WindowBase
    {
        /// <summary>
        /// 确认调整模型回调Action
        /// </summary>
        public Action<string> ConfirmBtnAction { get; set; }
        public AdjustModelWindow()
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

        /// <summary>
        /// The callback runs before Close, so it executes while the window is still open; a null
        /// callback is skipped and the window still closes.
        /// </summary>
        private void ConfirmButtonDown(object sender, MouseButtonEventArgs e)
        {
            ConfirmBtnAction?.Invoke("");
            Close();
        }
    }
}
