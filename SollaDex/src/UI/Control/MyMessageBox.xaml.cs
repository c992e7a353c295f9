/*
 * A modal message window with a title, a message, and either a single confirm area or a yes/no
 * pair, opened through the static Show and ShowYesNo helpers. Clicking an area sets DialogResult
 * and closes the window, which ends ShowDialog and returns that value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SollaDex.UI.Control
{
    /// <summary>
    /// 消息对话框
    /// </summary>
    public partial class MyMessageBox : Window
    {
        public MyMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This property hides Window.Title and writes the in-window label. The initializers in
        /// Show and ShowYesNo therefore set the label, not the window caption.
        /// </summary>
        public string Title
        {
            get
            {
                return lblTitle.Text;
            }
            set
            {
                lblTitle.Text = value;
            }
        }

        public string Message
        {
            get
            {
                return lblMsg.Text;
            }
            set
            {
                lblMsg.Text = value;
            }
        }


        public static bool? Show(string msg, string title = "提示")
        {
            // Only the default title is translated: Chinese keeps "提示" and any other language gets
            // "Tip". A title passed by the caller is kept as it is.
            if (title.Equals("提示"))
                title = Config.Language == SollaDex.Language.Chinese ? "提示" : "Tip";
            return new MyMessageBox() { gdYES = { Visibility = Visibility.Visible }, gdYESNO = { Visibility = Visibility.Collapsed }, Title = title, Message = msg }.ShowDialog();
        }
        public static bool ShowYesNo(string msg, string title = "提示")
        {
            if (title.Equals("提示"))
                title = Config.Language == SollaDex.Language.Chinese ? "提示" : "Tip";
            // .Value turns the nullable dialog result into a plain bool for the yes/no case.
            return new MyMessageBox() { gdYES = { Visibility = Visibility.Collapsed }, gdYESNO = { Visibility = Visibility.Visible }, Title = title, Message = msg }.ShowDialog().Value;
        }

        private void Yes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void No_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
