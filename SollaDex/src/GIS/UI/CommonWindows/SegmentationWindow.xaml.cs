/*
 * Collects a block width and height for splitting the area whose Id is set by the caller. It
 * listens on the Getarea messenger token to show the total area. Typing in either size box
 * recomputes a width × height preview. Confirm sends id, width and height as string values in JSON
 * to ConfirmBtnAction.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using SollaDex.Helper;
using SollaDex.UI.DefaultWindows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// SegmentationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SegmentationWindow : WindowBase
    {
        public Action<string> ConfirmBtnAction { get; set; }

        public SegmentationWindow()
        {
            InitializeComponent();
            Messenger.Default.Register(this, MessengerToken.Getarea, (string msg) =>
            {
                // The update goes through the application dispatcher so that totalAreaTb is only
                // changed on the UI thread, whichever thread sends the message.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // An unparsable message gives 0. The value is divided by one million, so
                    // "2500000" shows as 2.5.
                    double.TryParse(msg, out var re);
                    re /= 1000000.0;
                    totalAreaTb.Text = re.ToString();
                });
                return;
            });
        }

        string id;
        public string Id { get => id; set => id = value; }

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
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Without an Id, confirm returns silently and the window stays open.
            if (string.IsNullOrEmpty(Id))
            {
                return;
            }
            
            if (String.IsNullOrEmpty(widthTb.Text))
            {
                MessageBox.Show("请设置分割区块宽");
                return;
            }
            
            if (String.IsNullOrEmpty(heightTb.Text))
            {
                MessageBox.Show("请设置分割区块高");
                return;
            }
            
            param["id"] = Id;
            param["width"] = widthTb.Text;
            param["height"] = heightTb.Text;
            try
            {
                //将他们序列化为json字符串
                var value = JsonConvert.SerializeObject(param);
                // There is no null check here: if no callback is set, the exception is rethrown
                // and Close is never reached.
                ConfirmBtnAction.Invoke(value);
            }
            catch (Exception e1)
            {
                throw;
            }
            this.Close();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text that contains a character other than digits, comma, apostrophe
            // or period.
            e.Handled = new System.Text.RegularExpressions.Regex("[^0-9,'.']+").IsMatch(e.Text);
        }

        private void width_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The area is recomputed only when both boxes parse as floats; otherwise the previous
            // area text remains. For example, 2 and 3.5 give "7".
            if (widthTb.Text.Length > 0 && float.TryParse(widthTb.Text, out var _width) && heightTb.Text.Length > 0 && float.TryParse(heightTb.Text, out var _height))
            {
                areaTb.Text = (_width * _height).ToString();
            }
        }

        private void height_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same computation as width_TextChanged, so an edit in either box refreshes areaTb.
            if (heightTb.Text.Length > 0 && float.TryParse(heightTb.Text, out var _height) && widthTb.Text.Length > 0 && float.TryParse(widthTb.Text, out var _width))
            {
                areaTb.Text = (_width * _height).ToString();
            }
        }
    }
}
