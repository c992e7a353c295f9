/*
 * Edit dialog for a marked point. The caller sets Id, FillColor and PointAlpha, then passes the
 * point's JSON to HandlePointData, which fills the coordinate text and the colour swatch. Confirm
 * reads back the name, the swatch colour and the selected opacity item, serializes them with
 * Json.NET and hands the string to ConfirmBtnAction. Export and delete close the window before
 * running their callbacks, and the title-bar close button also invokes the delete callback.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using SollaDex.UI.Control;
using SollaDex.UI.DefaultWindows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// MarkPointWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MarkPointWindow : WindowBase
    {
        public string Id { get; set; }
        public Action ExportBtnAction { get; set; }

        public Action<object> ConfirmBtnAction { get; set; }

        public Action DeleteBtnAction { get; set; }

        private Color fillColor;
        /// <summary>
        /// Only stored here: it reaches the swatch when HandlePointData runs, and confirm
        /// overwrites it with the swatch's colour.
        /// </summary>
        public Color FillColor
        {
            get
            {
                return this.fillColor;
            }
            set { this.fillColor = value; }
        }

        private string pointAlpha;
        /// <summary>
        /// Setting a value also selects the matching opacity entry: "0.3" parses to 0.3, which is
        /// at index 2 of fillTranList, so fillTran selects item 2. A value not in the list leaves
        /// the selection unchanged, and a non-numeric string throws from double.Parse. The
        /// selection is made by index, so the combo box items must line up with the order of the
        /// list.
        /// </summary>
        public string PointAlpha
        {
            get
            {
                return this.pointAlpha;
            }
            set
            {
                this.pointAlpha = value;
                if (pointAlpha != null)
                {
                    var item = double.Parse(pointAlpha);
                    var index = fillTranList.IndexOf(item);
                    if (index >= 0 && index < fillTranList.Count)
                    {
                        fillTran.SelectedIndex = index;
                    }
                }
            }
        }
        //透明度选项
        private List<double> fillTranList = new List<double>() { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
        public MarkPointWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing from the title bar is treated like delete: the delete callback runs before the
        /// window closes.
        /// </summary>
        private void CloseWindowButtonDowm(object sender, MouseButtonEventArgs e)
        {
            this.DeleteBtnAction?.Invoke();
            this.Close();
        }
        private void MiniWindowButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Unlike confirm, export and delete close the window first and only then run their
        /// callbacks.
        /// </summary>
        private void ExportButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            this.ExportBtnAction?.Invoke();
        }
        /// <summary>
        /// A click on a colour border first copies that border's current colour onto
        /// fillColorBoard, then opens a Windows Forms colour picker. Choosing OK repaints only the
        /// clicked border, not fillColorBoard. Any exception, such as from a sender that is not a
        /// Border, is swallowed.
        /// </summary>
        private void Color_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {

                var colorBorder = (System.Windows.Controls.Border)sender;
                System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
                var color = (Color)ColorConverter.ConvertFromString(colorBorder.Background.ToString());
                fillColorBoard.Background = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var mycolor = new System.Drawing.SolidBrush(dialog.Color);
                    var mb = new SolidColorBrush(Color.FromArgb(mycolor.Color.A, mycolor.Color.R, mycolor.Color.G, mycolor.Color.B));
                    colorBorder.Background = mb;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// colorOpacity is built as "R,G,B,Tag": a red swatch with an item tagged 0.5 gives
        /// "255,0,0,0.5". The colour comes from fillColorBoard's brush, which must be a
        /// SolidColorBrush. The opacity comes from the selected item's Tag, so reading it fails
        /// when no item is selected.
        /// </summary>
        private void ConfirmButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pointNameTx = pointName.Text;
            Dictionary<string, object> Dic = new Dictionary<string, object>();
            Dic["name"] = pointNameTx;
            Dic["id"] = Id;
            var item = (System.Windows.Controls.ComboBoxItem)fillTran.SelectedItem;
            this.fillColor = ((SolidColorBrush)fillColorBoard.Background).Color;
            // Writing the field rather than PointAlpha skips the setter, so the combo box
            // selection is not touched here.
            this.pointAlpha = item.Tag.ToString();
            Dic["colorOpacity"] = string.Format("{0},{1},{2},{3}", fillColor.R.ToString(), fillColor.G.ToString(), fillColor.B.ToString(), item.Tag);
            string msg = JsonConvert.SerializeObject(Dic);
            ConfirmBtnAction?.Invoke(msg);
            this.Close();
        }
        private void DeleteButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            this.DeleteBtnAction?.Invoke();
        }

        /// <summary>
        /// Expects JSON whose "paths" is "lat,lon,height" and whose "colorOpacity" has four
        /// comma-separated parts; a missing key throws, and the catch rethrows it. For
        /// "30.5,120.25,10" the text reads 经：120.25 纬：30.5 高：10, each value trimmed to at most six
        /// decimals. Only the part count of colorOpacity is checked, and the swatch is painted from
        /// FillColor, not from those values.
        /// </summary>
        public void HandlePointData(string msg)
        {
            var value = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);
            if (value != null)
            {
                try
                {
                    var coorStr = value["paths"].ToString().Split(',');//坐标
                    if (coorStr != null && coorStr.Length == 3)
                    {
                        //第一个是纬度
                        //第二个是经度
                        this.pathTx.Text = $"经：{double.Parse(coorStr[1]).ToString("0.######")}   纬：{double.Parse(coorStr[0]).ToString("0.######")}    高：{double.Parse(coorStr[2]).ToString("0.######")}";
                    }
                    var colorOpacity = value["colorOpacity"].ToString().Split(',');//色标
                    if (colorOpacity != null && colorOpacity.Length == 4)
                    {
                        fillColorBoard.Background = new SolidColorBrush(this.FillColor);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}
