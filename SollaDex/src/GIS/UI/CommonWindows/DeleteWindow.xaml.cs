/*
 * Delete confirmation dialog. The constructor uses the isparent flag to choose which of two
 * menu-item visibilities is shown, and the caller sets DeleteId and the callback. Confirm hands
 * DeleteId back to that callback before closing; cancel and the close button dismiss the window
 * without invoking it.
 */
using SollaDex.UI.Control;
using SollaDex.UI.DefaultWindows;
using System;
using System.Windows;
using System.Windows.Input;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// DeleteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteWindow : WindowBase
    {
        /// <summary>
        /// After the constructor the two visibilities are always opposite; they are set before
        /// InitializeComponent and nothing in this class changes them afterwards.
        /// </summary>
        private Visibility menuItemVisibility = Visibility.Collapsed;
        private Visibility menuItemMenuVisibility = Visibility.Collapsed;
        public Visibility MenuItemVisibility => menuItemVisibility;

        public Visibility MenuItemMenuVisibility => menuItemMenuVisibility;
        private string deleteId;
        public string DeleteId { get { return deleteId; } set { this.deleteId = value; } }
        /// <summary>
        /// 确认删除回调Action
        /// </summary>
        public Action<string> ConfirmBtnAction { get; set; }
        /// <summary>
        /// For example, isparent true makes MenuItemVisibility Visible and MenuItemMenuVisibility
        /// Collapsed; false does the reverse.
        /// </summary>
        public DeleteWindow(bool isparent)
        {
            if (isparent == true)
            {
                menuItemVisibility = Visibility.Visible;
                menuItemMenuVisibility = Visibility.Collapsed;
            }
            else
            {
                menuItemVisibility = Visibility.Collapsed;
                menuItemMenuVisibility = Visibility.Visible;
            }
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
            // DeleteId is passed as is, so an id the caller never set reaches the callback as
            // null.
            ConfirmBtnAction?.Invoke(DeleteId);
            Close();
        }
    }
}
