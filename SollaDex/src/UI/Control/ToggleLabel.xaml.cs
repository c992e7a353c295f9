/*
 * A label that flips between expanded and collapsed on each mouse press, swapping the visible up
 * and down arrows and reporting the new state through two events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.UI.Control
{
    /// <summary>
    /// ToggleLabel 的交互逻辑
    /// </summary>
    public partial class ToggleLabel : UserControl
    {

        /// <summary>
        /// 是否展开
        /// </summary>
        private bool isExpanded;


        /// <summary>
        /// 展开事件
        /// </summary>
        public event System.Action<bool> OnExpand;

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // The setter always raises OnExpand, even when the value is unchanged, and also
                // when the value is set from code rather than by a click.
                isExpanded = value;
                //reset UI
                pDownArrow.Visibility = (IsExpanded ? Visibility.Collapsed : Visibility.Visible);
                pUpArrow.Visibility = (IsExpanded ? Visibility.Visible : Visibility.Collapsed);

                OnExpand?.Invoke(isExpanded);
            }
        }

        public event System.Action<bool> OnClick;

        public string Text
        {
            get
            {
                return txt.Text;
            }
            set
            {
                txt.Text = value;
            }
        }

        public ToggleLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // OnExpand fires inside the setter before OnClick, and both receive the new state.
            IsExpanded = !IsExpanded;
            OnClick?.Invoke(isExpanded);
        }
    }
}
