/*
 * Gives windows a borderless, template-driven frame. The constructor applies the application's
 * "windowBase" style when it exists and removes the system border. OnApplyTemplate then wires the
 * template's minimize and close buttons. OnPropertyChanged lets derived windows raise change
 * notifications for bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SollaDex.UI.DefaultWindows
{
    /// <summary>
    /// 自定义边框窗口的基类
    /// </summary>
    public class WindowBase : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 属性变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public WindowBase() : base()
        {
            // Application.Current can be null outside a running WPF application, and
            // TryFindResource returns null for a missing key, so in either case the window keeps
            // its default style.
            var style = Application.Current?.TryFindResource("windowBase");
            if (style != null)
            {
                this.Style = (Style)style;
            }
            //自定义窗口边框
            WindowStyle = WindowStyle.None;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template parts can only be found after base.OnApplyTemplate; a template lacking
            // either button name simply leaves that action unwired.
            var btnMinimize = this.Template.FindName("btnMinimize", this) as Button;
            if (btnMinimize != null)
            {
                btnMinimize.Click += (sender, e) =>
                {
                    WindowState = WindowState.Minimized;
                };
            }

            var btnClose = this.Template.FindName("btnClose", this) as Button;
            if (btnClose != null)
            {
                btnClose.Click += (sender, e) =>
                {
                    Close();
                };
            }
        }

        /// <summary>
        /// 通知属性改变
        /// </summary>
        /// <param name="name"></param>
        public void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // Because of CallerMemberName, calling with no argument from a property setter passes
            // that property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
