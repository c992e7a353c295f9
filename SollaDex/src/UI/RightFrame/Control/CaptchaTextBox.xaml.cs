/*
 * A captcha input with a placeholder overlay and a send button that turns into a 120-second
 * countdown. The placeholder (img and txtShow) hides on focus or when the pointer enters it, and
 * it returns on losing focus or on pointer leave only while the field is empty. Init puts the
 * control back to its starting look, and SendCaptcha runs the countdown on a background task that
 * marshals each label update to the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.UI.RightFrame.Control
{
    /// <summary>
    /// CaptchaTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class CaptchaTextBox : UserControl
    {
        public string Text
        {
            get
            {
                // Spaces are stripped on read, so input made only of spaces reads as empty and
                // brings the placeholder back on blur.
                return this.txtCaptcha.Text.Replace(" ", "");
            }
            set
            {
                this.txtCaptcha.Text = value;
            }
        }

        /// <summary>
        /// Placeholder text is exposed as a dependency property so XAML can bind it.
        /// </summary>
        public static readonly DependencyProperty TextProperty2 = DependencyProperty.Register("ShowText", typeof(string), typeof(CaptchaTextBox));
        public string ShowText
        {
            get
            {
                return (string)GetValue(TextProperty2);
            }
            set
            {
                SetValue(TextProperty2, value);
            }
        }
        public CaptchaTextBox()
        {
            InitializeComponent();
            this.GotFocus += new RoutedEventHandler(UserTextBox_GotFocus);
            this.LostFocus += new RoutedEventHandler(UserTextBox_LostFocus);
            this.img.MouseEnter += new MouseEventHandler(txtShow_MouseEnter);
        }

        public void Init()
        {
            this.txtCaptcha.Text = "";

            this.img.Visibility = Visibility.Visible;
            this.txtShow.Visibility = Visibility.Visible;
            this.txtTime.Visibility = Visibility.Collapsed;
            this.btnCaptcha.Visibility = Visibility.Visible;
        }

        public void SendCaptcha()
        {
            this.btnCaptcha.Visibility = Visibility.Collapsed;
            this.txtTime.Visibility = Visibility.Visible;
            // The loop sleeps on a thread-pool thread so the UI stays responsive, and touching the
            // controls from there needs Dispatcher.Invoke.
            System.Threading.Tasks.Task.Run(() =>
            {
                for (int i = 120; i > 0; i--)
                {
                    // Invoke blocks until the UI thread runs the update, so the label shows the
                    // current i (120, 119, down to 1) before each one-second sleep.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.txtTime.Text = i.ToString() + "秒";
                    }));
                    System.Threading.Thread.Sleep(1000);
                }
                // After the final tick the countdown is hidden and the send button is shown again.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.txtTime.Visibility = Visibility.Collapsed;
                    this.btnCaptcha.Visibility = Visibility.Visible;
                }));
            });
        }

        private void UserTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.Text))
            {
                this.img.Visibility = Visibility.Visible;
                this.txtShow.Visibility = Visibility.Visible;
            }
        }

        private void UserTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.img.Visibility = Visibility.Collapsed;
            this.txtShow.Visibility = Visibility.Collapsed;
        }

        private void txtShow_MouseEnter(object sender, MouseEventArgs e)
        {
            this.img.Visibility = Visibility.Collapsed;
            this.txtShow.Visibility = Visibility.Collapsed;
        }
        private void txtCaptcha_MouseLeave(object sender, MouseEventArgs e)
        {
            // This is skipped while the text box has focus, so moving the pointer out of a field
            // that is being typed in never covers it.
            if (String.IsNullOrEmpty(this.Text) && !this.txtCaptcha.IsFocused)
            {
                this.img.Visibility = Visibility.Visible;
                this.txtShow.Visibility = Visibility.Visible;
            }
        }
    }
}
