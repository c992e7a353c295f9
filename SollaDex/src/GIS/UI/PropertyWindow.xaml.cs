/*
 * Edits a shape's display style in an owned dialog. Setting ShapeType picks which preview shape
 * shows and which style panels are enabled. Each colour, thickness, dash, fill or transparency
 * change rebuilds the preview from the current control values. Combo choices are read through
 * GetComboxValue, which yields either a panel's first child or the item's Tag, and SafeDouble
 * turns these into numbers. OK and Close set DialogResult, so ShowDialog returns true or false to
 * the caller.
 */
using System;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Forms;

using SollaDex.GIS.Source;

namespace SollaDex.GIS.UI
{
    /// <summary>
    /// PropertyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PropertyWindow : Window
    {
        public TreeViewNode TreeNode;
        /// <summary>
        /// The initial value is stored without running the ShapeType setter, so the controls don't
        /// reflect it until ShapeType is assigned.
        /// </summary>
        private Source.EnumHelper.ShapeLayer shapeType = EnumHelper.ShapeLayer.Rectangle;

        public PropertyWindow()
        {
            this.InitializeComponent();
            // Owning the main window keeps this dialog above it and minimizes it along with it.
            this.Owner = System.Windows.Application.Current.MainWindow;
        }
        public Source.EnumHelper.ShapeLayer ShapeType
        {
            get
            {
                return shapeType;
            }
            // Point hides both previews and disables style and fill. Line shows the line preview
            // with style only. Rectangle and Polygon show the rectangle preview with both. Any
            // other value enables both, leaves preview visibility as it was and adds no title
            // suffix.
            set
            {
                shapeType = value;
                string t = string.Empty;
                switch (shapeType)
                {
                    case EnumHelper.ShapeLayer.Point:
                        {
                            styleLine.Visibility = Visibility.Hidden;
                            styleRect.Visibility = Visibility.Hidden;
                            t = "(标注点)";
                            setShapeStyle(false, false);
                            break;
                        }
                    case EnumHelper.ShapeLayer.Line:
                        {
                            styleRect.Visibility = Visibility.Hidden;
                            styleLine.Visibility = Visibility.Visible;
                            t = "(路线)";
                            setShapeStyle(true, false);
                            break;
                        }
                    case EnumHelper.ShapeLayer.Rectangle:
                        {
                            styleLine.Visibility = Visibility.Hidden;
                            styleRect.Visibility = Visibility.Visible;
                            t = "(矩形)";
                            setShapeStyle(true, true);
                            break;
                        }
                    case EnumHelper.ShapeLayer.Polygon:
                        {
                            styleLine.Visibility = Visibility.Hidden;
                            styleRect.Visibility = Visibility.Visible;
                            t = "(多边形)";
                            setShapeStyle(true, true);
                            break;
                        }
                    default:
                        {
                            t = "";
                            setShapeStyle(true, true);
                            break;
                        }
                }
                this.txtTitle.Text = "图形属性" + t;
            }
        }
        /// <summary>
        /// Greys out labels and disables panels for parts that don't apply. Disabling also paints
        /// swatches light grey (turning off style greys both swatches). Enabling only restores
        /// label colours, so swatch fills keep whatever they had.
        /// </summary>
        private void setShapeStyle(bool showStyle, bool showFill)
        {
            var fore = new SolidColorBrush(Colors.Black);
            var fore2 = new SolidColorBrush(Colors.LightGray);
            if (showStyle)
            {
                panStyle.IsEnabled = true;
                lblLineColor.Foreground = fore;

                lblLineThickness.Foreground = fore;

                lblLineDash.Foreground = fore;
            }
            else
            {
                panStyle.IsEnabled = false;
                lblLineColor.Foreground = fore2;
                lblLineThickness.Foreground = fore2;
                lblLineDash.Foreground = fore2;
                lineColor.Fill = fore2;
                fillColor.Fill = fore2;
            }

            if (showFill)
            {
                panFill.IsEnabled = true;
                cbShowFillColor.Foreground = fore;
                lblFillTran.Foreground = fore;
            }
            else
            {
                panFill.IsEnabled = false;
                cbShowFillColor.Foreground = fore2;
                lblFillTran.Foreground = fore2;
                fillColor.Fill = fore2;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return this value.
            DialogResult = true;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Color_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Sender is the clicked colour swatch. Its brush text, such as #FF000000, is
                // parsed by the System.Drawing converter to seed the dialog.
                Rectangle rect = (Rectangle)sender;
                ColorDialog cd = new ColorDialog() { Color = (System.Drawing.Color)new System.Drawing.ColorConverter().ConvertFromString(rect.Fill.ToString()) };
                // The dialog result isn't checked. After a cancel, cd.Color still holds the seeded
                // colour, so the swatch is refilled with the same value.
                cd.ShowDialog();
                System.Drawing.Color c = cd.Color;
                rect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
                cd.Dispose();
                preview();
            }
            catch (Exception ex)
            {

            }
        }
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            preview();
        }
        private void cbShowFillColor_Change(object sender, RoutedEventArgs e)
        {
            preview();
        }
        /// <summary>
        /// Rebuilds both preview shapes from the current controls. If a combo has no selection, a
        /// cast yields null and the resulting exception is caught. Settings applied before that
        /// point stay, and the rest are skipped.
        /// </summary>
        private void preview()
        {
            try
            {
                this.styleRect.Stroke = this.lineColor.Fill;
                this.styleLine.Stroke = this.lineColor.Fill;

                // Thickness comes from the TextBlock that comes first in the selected item's
                // panel. Text such as 2 gives 2, while text that won't parse, or is zero or
                // negative, falls back to 1.
                var item = GetComboxValue(this.lineThickness.SelectedValue) as TextBlock;
                double thickness = SafeDouble(item.Text);
                if (thickness <= 0)
                {
                    thickness = 1;
                }
                this.styleRect.StrokeThickness = thickness;
                this.styleLine.StrokeThickness = thickness;

                var dashItem = GetComboxValue(this.lineDash.SelectedValue) as Line;
                DoubleCollection strokeDash = dashItem.StrokeDashArray;
                this.styleRect.StrokeDashArray = strokeDash;
                this.styleLine.StrokeDashArray = strokeDash;

                // Only the rectangle preview gets a fill. The transparency Tag is a ratio: 0.5
                // gives (int)127.5 = 127 as alpha, 1 gives 255, and an unparseable Tag gives 0,
                // fully transparent. On little-endian machines the first byte from GetBytes is the
                // low byte.
                if (cbShowFillColor.IsChecked == true)
                {
                    var tran = GetComboxValue(this.fillTran.SelectedValue);
                    double ratio = SafeDouble(tran);
                    byte[] alpha = BitConverter.GetBytes((int)(255 * ratio));
                    var fillColor1 = ((SolidColorBrush)this.fillColor.Fill).Color;
                    fillColor1.A = alpha[0];
                    this.styleRect.Fill = new SolidColorBrush(fillColor1);
                }
                else
                {
                    this.styleRect.Fill = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// If Content is exactly a StackPanel, returns the panel's first child; the GetType test
        /// doesn't match subclasses. Otherwise returns the item's Tag. Returns null for a null
        /// item, null content, an empty panel, or a non-ComboBoxItem, whose failed cast is caught.
        /// </summary>
        public object GetComboxValue(object item)
        {
            if (item != null)
            {
                try
                {
                    object cboItem = ((ComboBoxItem)item).Content;
                    if (cboItem != null)
                    {
                        if (cboItem.GetType() == typeof(System.Windows.Controls.StackPanel))
                        {
                            System.Windows.Controls.StackPanel sp = cboItem as System.Windows.Controls.StackPanel;
                            if (sp != null && sp.Children.Count > 0)
                            {
                                return sp.Children[0];
                            }
                        }
                        else
                        {
                            return ((ComboBoxItem)item).Tag;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return null;
        }
        /// <summary>
        /// Parses the string form with current-culture rules. Null or unparseable input yields 0.
        /// </summary>
        private double SafeDouble(object obj)
        {
            double result = 0;
            if (obj == null)
            {
                return result;
            }
            if (double.TryParse(obj.ToString(), out result))
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Both overloads drag the window by its header while the left button is held. DragMove
        /// only works with the left button down, hence the check.
        /// </summary>
        private void grdHeader_MouseMove(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        private void grdHeader_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void dgPosList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so headers read 1, 2, 3. LoadingRow also fires when a row
            // container is reused, which keeps the numbers current.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
    }
}
