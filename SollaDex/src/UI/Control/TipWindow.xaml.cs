/*
 * A modal tip window that shows a message with either OK or Yes/No buttons and reports which was
 * pressed as a TipWindowResult. The three shorter Show overloads forward to the four-argument one,
 * defaulting the caption to "提示" and the button to OK. The button handlers hide the window instead
 * of closing it. Hiding ends ShowDialog while the instance stays alive, so Show can read Result
 * and then close it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace SollaDex.UI.Control
{
    /// <summary>
    /// 消息单选对话框
    /// </summary>
    public partial class TipWindow : Window
    {
        public static TipWindowResult Show(string msg)
        {
            return Show(msg, "提示", TipWindowButton.OK);
        }

        public static TipWindowResult Show(string msg, TipWindowButton button)
        {
            return Show(msg, "提示", button);
        }

        public static TipWindowResult Show(string msg, string caption)
        {
            return Show(msg, caption, TipWindowButton.OK);
        }

        public static TipWindowResult Show(string msg, string caption, TipWindowButton button)
        {
            TipWindow tw = new TipWindow();

            tw.txtMsg.Text = msg;
            tw.Title = caption;
            // Only the chosen button group is made visible. Any other TipWindowButton value throws
            // before the window is shown.
            switch (button)
            {
                case TipWindowButton.OK:
                    tw.grdOK.Visibility = Visibility.Visible;
                    break;
                case TipWindowButton.YesNo:
                    tw.grdYesNo.Visibility = Visibility.Visible;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("button");
            }
            tw.ShowDialog();
            // If the window is closed without a button, Result keeps its initial value.
            TipWindowResult result = tw.Result;
            tw.Close();
            return result;
        }

        public TipWindowResult Result { get; set; }

        public TipWindow()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = TipWindowResult.OK;
            this.Hide();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = TipWindowResult.Yes;
            this.Hide();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = TipWindowResult.No;
            this.Hide();
        }
    }
}
