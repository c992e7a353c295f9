/*
 * Dialog that collects a distance for the item identified by Id and returns it to the caller as a
 * JSON string through ConfirmBtnAction. Confirm validates the input, builds an id/length
 * dictionary, serializes it with Json.NET and closes only after the callback returns; cancel and
 * close dismiss without a callback.
 */
using Newtonsoft.Json;
using SollaDex.UI.Control;
using SollaDex.UI.DefaultWindows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// DistanceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DistanceWindow : WindowBase
    {
        /// <summary>
        /// 设置距离回调Action
        /// </summary>
        public Action<string> ConfirmBtnAction { get; set; }
        private string id;
        public DistanceWindow()
        {
            InitializeComponent();
        }
        public string Id { get { return id; } set { this.id = value; } }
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
            // With no callback assigned, confirm does nothing at all and the window stays open.
            if (ConfirmBtnAction != null)
            {
                Dictionary<string, string> Dic = new Dictionary<string, string>();
                // A missing Id aborts silently and leaves the window open with no message, whereas
                // an empty distance shows a prompt.
                if (string.IsNullOrEmpty(Id))
                { 
                    return;
                }
                if (string.IsNullOrEmpty(distanceTx.Text) )
                {
                    MessageBox.Show("请设置距离");
                    return;
                }
                Dic["id"] = Id;
                // The text is passed unparsed, so "12.5" with Id "a1" serializes as
                // {"id":"a1","length":"12.5"}, and non-numeric text goes through as well.
                Dic["length"] = distanceTx.Text;
                try
                {
                    string strmsg = JsonConvert.SerializeObject(Dic);
                    ConfirmBtnAction(strmsg);
                    
                }
                catch (Exception)
                {
                    throw;
                }

                // An exception from the callback is rethrown, so this Close is skipped and the
                // window stays open.
                Close();
            }
        }
    }
}
