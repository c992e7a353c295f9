/*
 * Converts latitude and longitude columns in delimited text files between decimal degrees and a
 * degree-minute-second string. Files picked in the dialog fill lvPOS, and the selected file is
 * parsed with the delimiters ticked in the check boxes. It is previewed in a grid whose columns
 * are built at run time. After each rebuild, a delayed dispatcher call walks the grid's visual
 * tree and stores one header combo box per column in lstComboBox. Convert rewrites only the
 * columns whose combo box index is above 0 in every listed file, then rebuilds the preview and
 * restores those choices after a longer delay.
 */
using SollaDex.POS;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// LatLonFormatConvertPage.xaml 的交互逻辑
    /// </summary>
    public partial class LatLonFormatConvertPage : Page
    {
        /// <summary>
        /// 获取分隔的类型
        /// </summary>
        private List<char> SplitChars
        {
            get
            {
                // The list is rebuilt on every read from the current check states, so it always
                // matches what is ticked.
                List<char> split = new List<char>();

                if (chkComma.IsChecked == true)
                {
                    split.Add(',');
                }

                if (chkSemicolon.IsChecked == true)
                {
                    split.Add(';');
                }

                if (chkSpace.IsChecked == true)
                {
                    split.Add(' ');
                }

                if (chkTab.IsChecked == true)
                {
                    split.Add('\t');
                }

                return split;
            }
        }

        /// <summary>
        /// POS文件解析类
        /// </summary>
        private POSFileParser posParser = new POSFileParser();

        /// <summary>
        /// 选择位置列的下拉框
        /// </summary>
        private List<ComboBox> lstComboBox = new List<ComboBox>();

        public LatLonFormatConvertPage()
        {
            InitializeComponent();

            posParser.IgnoreLineCount = 0;
            // Both Checked and Unchecked go to the same handler, so any change of delimiter
            // reparses and redraws the preview.
            chkComma.Checked += ChkSplit_Checked;
            chkComma.Unchecked += ChkSplit_Checked;
            chkSemicolon.Checked += ChkSplit_Checked;
            chkSemicolon.Unchecked += ChkSplit_Checked;
            chkSpace.Checked += ChkSplit_Checked;
            chkSpace.Unchecked += ChkSplit_Checked;
            chkTab.Checked += ChkSplit_Checked;
            chkTab.Unchecked += ChkSplit_Checked;
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog()
            {
                Title = "选择POS文件",
                Multiselect = true,
                Filter = "*.txt;*.csv|*.txt;*.csv",
            };

            if (ofd.ShowDialog() != true)
            {
                return;
            }

            // Convert casts ItemsSource back to string[], which depends on it being FileNames
            // here. Selecting index 0 fires lvPOS_SelectionChanged, which builds the preview.
            lvPOS.ItemsSource = ofd.FileNames;
            lvPOS.SelectedIndex = 0;
        }

        /// <summary>
        /// 转换为度分秒格式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConvertToDegree_Click(object sender, RoutedEventArgs e)
        {
            Convert(true);
        }

        /// <summary>
        /// 转换为小数格式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConvertToDecimal_Click(object sender, RoutedEventArgs e)
        {
            Convert(false);
        }

        /// <summary>
        /// 批量转换格式
        /// </summary>
        /// <param name="toDegree">true为转度分秒，false为转小数</param>
        private void Convert(bool toDegree)
        {
            // Read before anything else, because ResetDataGrid at the end clears the columns and
            // refills lstComboBox. Keys are column indexes, and values are only used to restore
            // the combo boxes afterwards.
            Dictionary<int, int> posColumn = GetHeaderSelectedIndex();

            if (lvPOS.ItemsSource == null)
            {
                return;
            }

            foreach (string s in lvPOS.ItemsSource as string[])
            {
                // A separate parser per file leaves posParser, which backs the preview, untouched.
                POSFileParser pFileParser = new POSFileParser();
                pFileParser.IgnoreLineCount = 0;
                pFileParser.SplitChars = SplitChars.ToArray();
                pFileParser.ParseFile(s);

                for (int i = 0; i < pFileParser.Content.Count; i++)
                {
                    foreach (var key in posColumn.Keys)
                    {
                        // Rows shorter than the chosen column are skipped for that column.
                        if (key >= pFileParser.Content[i].Count)
                        {
                            continue;
                        }

                        // Only cells that ConvertLatLon parses are replaced; any other text in the
                        // column is written back unchanged.
                        if (pFileParser.ConvertLatLon(pFileParser.Content[i][key], out var v))
                        {
                            if (toDegree)
                            {
                                // For example, v = 30.5125 gives du = 30, then v = 30.75, fen = 30
                                // and miao = 45, written as "30°30″45.00000′".
                                int du = (int)v;
                                v = (v - du) * 60;
                                int fen = (int)v;
                                double miao = (v - fen) * 60;
                                pFileParser.Content[i][key] = string.Format("{0}°{1}″{2:F5}′", du, fen, miao);
                            }
                            else
                            {
                                // Writes the decimal value with eight fractional digits, for
                                // example 30.51250000.
                                pFileParser.Content[i][key] = v.ToString("F8");
                            }
                        }
                    }
                }

                // Each file is written back to its own path, so the conversion replaces the
                // original contents.
                pFileParser.WriteToFile(s, false, false);
            }

            // The preview is rebuilt from the rewritten file, which also recreates the header
            // combo boxes that the restore step needs.
            ResetDataGrid();
            SetHeaderSelectedIndex(posColumn);
        }

        /// <summary>
        /// 选择文件的更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvPOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetDataGrid();
        }

        /// <summary>
        /// 分隔字符的选择更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChkSplit_Checked(object sender, RoutedEventArgs e)
        {
            ResetDataGrid();
        }

        /// <summary>
        /// 更新DataGrid中的数据并预览
        /// </summary>
        private void ResetDataGrid()
        {
            // Columns are generated for each file, so both the rows and the column definitions are
            // dropped before reparsing.
            dgPOS.ItemsSource = null;
            dgPOS.Columns.Clear();

            if (lvPOS.SelectedIndex == -1)
            {
                return;
            }

            posParser.SplitChars = SplitChars.ToArray();
            posParser.ParseFile(lvPOS.SelectedItem as string);

            if (posParser.Content.Count > 0)
            {
                // Rows can have different lengths. Rows with 3 and 5 fields give five columns,
                // column0 to column4, and the shorter row leaves its last two cells unset.
                int maxColumn = posParser.Content.Max(x => x.Count);

                for (int i = 0; i < maxColumn; i++)
                {
                    DataGridTextColumn dgtc = new DataGridTextColumn
                    {
                        Header = "column" + i,
                        Binding = new Binding("property" + i),
                        Width = new DataGridLength(115)
                    };

                    dgPOS.Columns.Add(dgtc);
                }

                List<dynamic> lstDataGridItem = new List<dynamic>();

                for (int i = 0; i < posParser.Content.Count; i++)
                {
                    var p = posParser.Content[i];

                    dynamic dataGridItem = new DyDataDridModel();

                    for (int j = 0; j < maxColumn && j < p.Count; j++)
                    {
                        dataGridItem.AddProperty("property" + j, p[j], "column" + j);

                    }

                    lstDataGridItem.Add(dataGridItem);
                }

                dgPOS.ItemsSource = lstDataGridItem;
            }

            // The short delay and the hop back through Dispatcher.Invoke let the header scan run
            // after the grid has had a chance to create visuals for the new columns.
            Task.Run(() =>
            {
                Task.Delay(1).Wait();

                this.Dispatcher.Invoke(() =>
                {
                    GetHeaderComboBox();
                });
            });
        }

        /// <summary>
        /// 获取下拉选择框控件列表
        /// </summary>
        private void GetHeaderComboBox()
        {
            // No children means the grid template has not been applied yet, so there are no
            // headers to scan.
            if (VisualTreeHelper.GetChildrenCount(dgPOS) == 0)
            {
                return;
            }

            lstComboBox.Clear();

            // Walks a fixed chain of child indexes through the DataGrid template down to the
            // element whose children are the column headers. Any change to that template changes
            // this path.
            DependencyObject child = VisualTreeHelper.GetChild(dgPOS, 0);
            child = VisualTreeHelper.GetChild(child, 0);
            child = VisualTreeHelper.GetChild(child, 0);
            child = VisualTreeHelper.GetChild(child, 1);
            child = VisualTreeHelper.GetChild(child, 0);
            child = VisualTreeHelper.GetChild(child, 1);
            child = VisualTreeHelper.GetChild(child, 0);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(child); i++)
            {
                DependencyObject child1 = VisualTreeHelper.GetChild(child, i);

                // The loop stops at the first child that is not a header or has no Grid inside it,
                // so combo box i belongs to column i.
                if (!(child1 is DataGridColumnHeader))
                {
                    break;
                }

                child1 = VisualTreeHelper.GetChild(child1, 0);

                if (!(child1 is Grid))
                {
                    break;
                }

                ComboBox cb = VisualTreeHelper.GetChild(child1, 0) as ComboBox;

                if (cb == null)
                {
                    // A header Grid whose first child is not a ComboBox ends the scan with an
                    // exception.
                    throw new Exception();
                }

                lstComboBox.Add(cb);
            }
        }

        /// <summary>
        /// 获取下拉选择框控件的选择项
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, int> GetHeaderSelectedIndex()
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();

            for (int i = 0; i < lstComboBox.Count; i++)
            {
                // Indexes -1 and 0 both mean that no conversion is chosen. For example, a combo
                // box at index 2 with item 1 selected gives dic[2] = 1.
                if (lstComboBox[i].SelectedIndex != -1 && lstComboBox[i].SelectedIndex != 0)
                {
                    dic[i] = lstComboBox[i].SelectedIndex;
                }
            }

            return dic;
        }

        /// <summary>
        /// 设置下拉选择框控件的选择项
        /// </summary>
        /// <param name="dic"></param>
        private void SetHeaderSelectedIndex(Dictionary<int, int> dic)
        {
            Task.Run(() =>
            {
                // The 100 ms wait is longer than the 1 ms wait in ResetDataGrid, so lstComboBox
                // has been refilled first. A key beyond the rebuilt header count makes the indexer
                // throw.
                Task.Delay(100).Wait();

                this.Dispatcher.Invoke(() =>
                {
                    foreach (KeyValuePair<int, int> kv in dic)
                    {
                        lstComboBox[kv.Key].SelectedIndex = kv.Value;
                    }
                });
            });
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hides this page rather than navigating away from it.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
