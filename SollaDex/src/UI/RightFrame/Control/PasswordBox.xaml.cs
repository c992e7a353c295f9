/*
 * A password box whose placeholder is made of the img and txtShow elements, which are always shown
 * or hidden together. Handlers hide the placeholder when the control gets focus or the pointer
 * enters img. They show it again only while the password is empty, and Init resets both the
 * password and the placeholder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.UI.RightFrame.Control
{
    /// <summary>
    /// Password box with a placeholder (ShowText) shown while it is empty; Text is the password.
    /// </summary>
    public partial class PasswordBox : UserControl
    {
        /// <summary>
        /// Reads and writes txtPW's Password directly, so it is not a bindable property.
        /// </summary>
        public string Text
        {
            get { return this.txtPW.Password; }
            set { this.txtPW.Password = value; }
        }

        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register("ShowText", typeof(string), typeof(PasswordBox));
        public string ShowText
        {
            get { return (string)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        public PasswordBox()
        {
            InitializeComponent();
            this.GotFocus += new RoutedEventHandler(UserTextBox_GotFocus);
            this.LostFocus += new RoutedEventHandler(UserTextBox_LostFocus);
            this.img.MouseEnter += new MouseEventHandler(txtShow_MouseEnter);
        }

        /// <summary>
        /// Empties the box and shows the placeholder again.
        /// </summary>
        public void Init()
        {
            this.txtPW.Password = "";
            this.img.Visibility = Visibility.Visible;
            this.txtShow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The placeholder returns only when the password is empty, so it never covers a typed
        /// password.
        /// </summary>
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

        /// <summary>
        /// Besides an empty password, the box must not hold focus, so moving the pointer away while
        /// the box is active does not bring the placeholder back.
        /// </summary>
        private void txtPW_MouseLeave(object sender, MouseEventArgs e)
        {
            if (String.IsNullOrEmpty(this.Text) && !this.txtPW.IsFocused)
            {
                this.img.Visibility = Visibility.Visible;
                this.txtShow.Visibility = Visibility.Visible;
            }
        }
    }
}
