/*
 * Shows and edits the style of one map polygon. RecevieData parses a JSON object into a
 * PropertyPolygonModel and fills the name, length, area, coordinate grid, line-width and
 * fill-transparency combo boxes and two colour swatches. Color_Click lets the user repaint either
 * swatch. SendData reads the controls back into a JSON string and reuses the id kept in
 * polygonMode. polygonMode is set only by RecevieData, so SendData needs a prior RecevieData call
 * that got at least as far as creating the model.
 */
using SollaDex.Helper;
using SollaDex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ColorDialog = System.Windows.Forms.ColorDialog;
using SolidBrush = System.Drawing.SolidBrush;
using Color = System.Windows.Media.Color;
using SollaDex.UI.DefaultWindows;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// PolygonTabPage.xaml 的交互逻辑
    /// </summary>
    public partial class PolygonTabPage : UserControl
    {
        public string AreaName { get => (string)GetValue(AreaNameProperty); set => SetValue(AreaNameProperty, value); }

        public static readonly DependencyProperty AreaNameProperty =
            DependencyProperty.Register("AreaName", typeof(string), typeof(PolygonTabPage), new PropertyMetadata(SetAreaName));

        /// <summary>
        /// Copies each new AreaName value into areaNameTx; a null value leaves the text box as it
        /// was.
        /// </summary>
        private static void SetAreaName(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as PolygonTabPage;
            if (control != null)
            {
                string msg = e.NewValue as string;
                if (msg != null)
                {
                    control.areaNameTx.Text = msg;
                }
            }
        }

        public string Area { get => (string)GetValue(AreaProperty); set => SetValue(AreaProperty, value); }

        public static readonly DependencyProperty AreaProperty =
            DependencyProperty.Register("Area", typeof(string), typeof(PolygonTabPage), new PropertyMetadata(SetArea));

        private static void SetArea(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as PolygonTabPage;
            if (control != null)
            {
                string msg = e.NewValue as string;
                if (msg != null)
                {
                    // Appends the square-kilometre unit, so an Area of "3.5" is shown as
                    // "3.5平方千米".
                    control.areaTx.Text = msg + "平方千米";
                }
            }
        }

        List<CoordinateModel> coordinateList;
        public List<CoordinateModel> CoordinateList 
        { 
            get { return coordinateList; } 
            // Stores the list as given, but first numbers each item's id from 1 in list order,
            // changing the items themselves. A null value throws in the loop.
            set
            {
                coordinateList = value;
                List<CoordinateModel> list = new List<CoordinateModel>();
                int i = 0;
                foreach (var item in value)
                {
                    item.id = (i + 1).ToString();
                    ++i;
                    list.Add(item);
                }
                
                // Binds a new list holding the same items, so the grid gets a different
                // ItemsSource reference on every assignment.
                coordinateDataList.ItemsSource = list;
            }
        }
        /// <summary>
        /// Allowed line widths. RecevieData turns a width into an index in this list, and SendData
        /// turns lineComboBox.SelectedIndex back into a width, so the combo items must follow this
        /// order.
        /// </summary>
        List<int> lineWList = new List<int> { 1, 2, 3, 4, 5, 8, 10};
        /// <summary>
        /// Fill opacity steps, matched by exact double equality: 0.5 gives index 4, while 0.55
        /// matches nothing and leaves the selection unchanged.
        /// </summary>
        List<double> fillTranList = new List<double> { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1};
        PropertyPolygonModel polygonMode;
        public PolygonTabPage()
        {
            InitializeComponent();
            coordinateDataList.ItemsSource = null;
        }

        /// <summary>
        /// Opens a WinForms ColorDialog and converts the chosen System.Drawing colour, alpha
        /// included, into a WPF brush for the clicked Border. Any exception is swallowed, and
        /// cancelling leaves the colour unchanged.
        /// </summary>
        private void Color_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border bor = sender as Border;
                ColorDialog color = new ColorDialog();
                Color old = (Color)ColorConverter.ConvertFromString(bor.Background.ToString());
                if (color.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SolidBrush m_b = new SolidBrush(color.Color);
                    SolidColorBrush sb = new SolidColorBrush(Color.FromArgb(m_b.Color.A, m_b.Color.R, m_b.Color.G, m_b.Color.B));
                    bor.Background = sb;
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        public void RecevieData(string param)
        {
            // Every listed key is required. A missing key or a bad format throws inside the try,
            // is logged, and leaves the controls filled only up to that point.
            var paramMap = JsonConvert.DeserializeObject<Dictionary<string, object>>(param);
            if (paramMap != null)
            {
                try
                {
                    polygonMode = new PropertyPolygonModel();
                    polygonMode.name = paramMap["name"].ToString();
                    polygonMode.id = paramMap["id"].ToString();
                    // Json.NET boxes a JSON number without a fraction as long, so a length written
                    // as 12 rather than 12.0 fails this cast and stops the load.
                    polygonMode.length = (double)paramMap["length"];
                    polygonMode.lineWidth = paramMap["lineWidth"].ToString();
                    // lineWidth must be integer text: "3" selects index 2, and a width not in
                    // lineWList gives -1 and leaves the combo box as it was.
                    int lw = lineWList.IndexOf(Int32.Parse(polygonMode.lineWidth));
                    if (lw >= 0 && lw < lineWList.Count)
                    {
                        lineComboBox.SelectedIndex = lw;
                    }
                    polygonMode.area = (double)paramMap["area"];
                    polygonMode.showLine = (bool)paramMap["showLine"];
                    polygonMode.lineColor = paramMap["lineColor"].ToString();
                    polygonMode.fillColor = paramMap["fillColor"].ToString();

                    // Re-serializes the paths token and parses it as a list of coordinates.
                    // Assigning CoordinateList then renumbers their ids.
                    JArray jsonobj = JArray.Parse(paramMap["paths"].ToString());
                    polygonMode.paths = jsonobj.ToObject<List<CoordinateModel>>();
                    CoordinateList = polygonMode.paths;
                    AreaName = polygonMode.name;
                    lengthTx.Text = polygonMode.length.ToString()+"千米";
                    Area = polygonMode.area.ToString();

                    // lineColor is read here as three scRGB floats in the 0–1 range with full
                    // alpha, so "1,0,0" paints the swatch opaque red. Any other part count leaves
                    // the swatch unchanged.
                    string[] xyz = polygonMode.lineColor.Split(',');
                    if (xyz != null && xyz.Length == 3)
                    {
                        lineColorBoard.Background = new SolidColorBrush(Color.FromScRgb(1, float.Parse(xyz[0]), float.Parse(xyz[1]), float.Parse(xyz[2])));
                    }
                    // fillColor is "R,G,B,opacity" with byte channels; spaces are removed first.
                    // For example, "255, 0, 0, 0.5" gives a red swatch, sets fillTran to "0.5" and
                    // selects index 4.
                    string[] fill = polygonMode.fillColor.Replace(" ", "").Split(',');
                    if (fill != null && fill.Length == 4)
                    {
                        fillColorBoard.Background = new SolidColorBrush(Color.FromRgb(byte.Parse(fill[0]), byte.Parse(fill[1]), byte.Parse(fill[2])));
                        polygonMode.fillTran = fill[3];
                        double ff = double.Parse(polygonMode.fillTran);
                        int index = fillTranList.IndexOf(ff);
                        if (index >= 0 && index < fillTranList.Count)
                        {
                            fillTran.SelectedIndex = index;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("RecevieData Error: " + e.Message);
                }
                
            }
        }

        /// <summary>
        /// Builds the output from the controls: name, the stored id, the width from lineWList, the
        /// line colour as byte R,G,B, and the fill colour with the Tag of the selected transparency
        /// item. Both combo boxes need a selection, because index -1 or a null item throws.
        /// </summary>
        public string SendData()
        {
            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            paramDic["name"] = areaNameTx.Text;
            paramDic["id"] = polygonMode.id;
            paramDic["lineWidth"] = lineWList[lineComboBox.SelectedIndex].ToString();
            // Both swatches hold SolidColorBrush values, since RecevieData and Color_Click assign
            // only that type.
            var lineColor = ((SolidColorBrush)lineColorBoard.Background).Color;
            paramDic["lineColor"] = $"{lineColor.R},{lineColor.G},{lineColor.B}";
            var fillTranItem = (ComboBoxItem)fillTran.SelectedItem;
            var fillColor = ((SolidColorBrush)fillColorBoard.Background).Color;
            paramDic["fillColor"] = $"{fillColor.R},{fillColor.G},{fillColor.B},{fillTranItem.Tag}";
            string paramJson = "";
            try
            {
                paramJson = JsonConvert.SerializeObject(paramDic);
            }
            catch (Exception)
            {
                throw;
            }
            
            return paramJson;
        }

    }
}
