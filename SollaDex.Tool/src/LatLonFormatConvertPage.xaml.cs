/*
 * Rewrites latitude/longitude columns of delimited text POS files between decimal degrees and a
 * degrees-minutes-seconds string. The user picks files into lvPOS, and the selected one is parsed
 * with the shared posParser and previewed in dgPOS with one generated column per field. The
 * preview is rebuilt whenever the selection or a delimiter check box changes. Each column header
 * holds a combo box, and a column is converted only when its selection is above 0. Convert reads
 * those selections, rewrites every listed file, rebuilds the preview and restores the selections,
 * relying on delayed dispatcher calls running in the order their delays give.
 */
using Microsoft.Win32;
using SollaDex.POS;
using SollaDex.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.Tool
{
    /// <summary>
    /// LatLonFormatConvertPage.xaml 的交互逻辑
    /// </summary>
    public partial class LatLonFormatConvertPage : Page
    {
        /// <summary>
        /// Built anew on each read from the four delimiter check boxes, in the order comma,
        /// semicolon, space, tab; with none checked the list is empty.
        /// </summary>
        private List<char> SplitChars
        {
            get
            {
                var chars = new List<char>();
                if (chkComma.IsChecked == true)
                {
                    chars.Add(',');
                }

                if (chkSemicolon.IsChecked == true)
                {
                    chars.Add(';');
                }

                if (chkSpace.IsChecked == true)
                {
                    chars.Add(' ');
                }

                if (chkTab.IsChecked == true)
                {
                    chars.Add('\t');
                }

                return chars;
            }
        }

        /// <summary>
        /// Parser used only for the preview of the selected file; Convert creates its own parser
        /// for each file.
        /// </summary>
        POSFileParser posParser = new POSFileParser();
        /// <summary>
        /// Header combo boxes in column order, refilled by GetHeaderComboBox after each preview
        /// rebuild; GetHeaderSelectedIndex and SetHeaderSelectedIndex index into it by column
        /// number.
        /// </summary>
        List<ComboBox> lstComboBox = new List<ComboBox>();
        public LatLonFormatConvertPage()
        {
            InitializeComponent();
            posParser.IgnoreLineCount = 0;

            // Checking or clearing any delimiter re-parses the preview, since the split determines
            // the columns.
            chkComma.Checked += ChkSplit_Checked;
            chkComma.Unchecked += ChkSplit_Checked;
            chkSemicolon.Checked += ChkSplit_Checked;
            chkSemicolon.Unchecked += ChkSplit_Checked;
            chkSpace.Checked += ChkSplit_Checked;
            chkSpace.Unchecked += ChkSplit_Checked;
            chkTab.Checked += ChkSplit_Checked;
            chkTab.Unchecked += ChkSplit_Checked;
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            var open = new OpenFileDialog();
            open.Title = "选择POS文件";
            open.Multiselect = true;
            open.Filter = "*.txt;*.csv|*.txt;*.csv";
            if (open.ShowDialog() != true)
            {
                return;
            }

            // The chosen paths become the list's source as a string array, which Convert casts
            // back; selecting the first item triggers the preview.
            lvPOS.ItemsSource = open.FileNames;
            lvPOS.SelectedIndex = 0;
        }

        private void btnConvertToDegree_Click(object sender, RoutedEventArgs e)
        {
            Convert(true);
        }

        private void btnConvertToDecimal_Click(object sender, RoutedEventArgs e)
        {
            Convert(false);
        }

        private void Convert(bool toDegree)
        {
            // Selections are read first because ResetDataGrid below replaces the header combo
            // boxes that hold them.
            var dic = GetHeaderSelectedIndex();

            if (lvPOS.ItemsSource == null)
            {
                return;
            }

            foreach (string str in lvPOS.ItemsSource as string[])
            {
                POSFileParser parser = new POSFileParser();
                parser.IgnoreLineCount = 0;
                // No header lines are skipped, so every line is a candidate; cells that
                // ConvertLatLon rejects are left unchanged.
                parser.SplitChars = SplitChars.ToArray();
                parser.ParseFile(str);

                double dou;
                for (int i = 0; i < parser.Content.Count; i++)
                {
                    foreach (int index in dic.Keys)
                    {
                        if (index < parser.Content[i].Count && parser.ConvertLatLon(parser.Content[i][index], out dou))
                        {
                            if (toDegree)
                            {
                                // Casting truncates toward zero, so 30.5125 gives 30 degrees, then
                                // 0.5125 × 60 = 30.75 gives 30 minutes, and 0.75 × 60 = 45
                                // seconds, written as 30°30″45.00000′. A negative value carries
                                // its sign into all three parts.
                                int gradus = (int)dou;
                                dou = (dou - gradus) * 60.0;
                                int minutes = (int)dou;
                                double seconds = (dou - minutes) * 60.0;
                                parser.Content[i][index] = string.Format("{0}°{1}″{2:F5}′", gradus, minutes, seconds);
                            }
                            else
                            {
                                parser.Content[i][index] = dou.ToString("F8");
                            }
                        }
                    }
                }

                // The converted rows are written back to the same path they were read from.
                parser.WriteToFile(str, false, false);
            }

            // Rebuilding shows the converted selected file, and the saved selections are then put
            // back onto the new header combo boxes.
            ResetDataGrid();
            SetHeaderSelectedIndex(dic);
        }

        private void lvPOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetDataGrid();
        }

        private void ChkSplit_Checked(object sender, RoutedEventArgs e)
        {
            ResetDataGrid();
        }

        private void ResetDataGrid()
        {
            dgPOS.ItemsSource = null;
            dgPOS.Columns.Clear();

            if (lvPOS.SelectedIndex == -1)
            {
                return;
            }

            posParser.SplitChars = SplitChars.ToArray();
            posParser.ParseFile(lvPOS.SelectedItem as string);

            if (posParser.Content.Count != 0)
            {
                // Creates one column per field of the widest row, so rows of differing length all
                // fit; column i binds to property i of the row model.
                int maxPropertyCount = posParser.Content.Max(x => x.Count());

                for (int i = 0; i < maxPropertyCount; i++)
                {
                    var dgc = new DataGridTextColumn()
                    {
                        Header = "column" + i,
                        Binding = new System.Windows.Data.Binding("property" + i),
                        Width = new DataGridLength(115),
                    };
                    dgPOS.Columns.Add(dgc);
                }

                var lstModel = new List<object>();
                for (int i = 0; i < posParser.Content.Count; i++)
                {
                    var value = posParser.Content[i];
                    dynamic model = new DyDataDridModel();
                    // Rows shorter than the widest get properties only for the fields they have.
                    for (int j = 0; j < maxPropertyCount && j < value.Count; j++)
                    {
                        model.AddProperty("property" + j, value[j], "column" + j);
                    }
                    lstModel.Add(model);
                }

                dgPOS.ItemsSource = lstModel;
            }

            // The header combo boxes exist only after the new columns are generated into the
            // visual tree, so the lookup is posted back to the UI thread after a short delay
            // instead of running here.
            Task.Run(() =>
            {
                Task.Delay(1).Wait();
                this.Dispatcher.Invoke(() =>
                {
                    GetHeaderComboBox();
                });
            });
        }

        private void GetHeaderComboBox()
        {
            if (VisualTreeHelper.GetChildrenCount(dgPOS) == 0)
            {
                return;
            }

            lstComboBox.Clear();
            // Walks a fixed path of first and second children from the DataGrid down to the panel
            // holding the column headers; the path depends on the grid's current template and
            // would reach another element under a different one.
            var border = VisualTreeHelper.GetChild(dgPOS, 0);
            border = VisualTreeHelper.GetChild(border, 0);
            border = VisualTreeHelper.GetChild(border, 0);
            border = VisualTreeHelper.GetChild(border, 1);
            border = VisualTreeHelper.GetChild(border, 0);
            border = VisualTreeHelper.GetChild(border, 1);
            border = VisualTreeHelper.GetChild(border, 0);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(border); i++)
            {
                var header = VisualTreeHelper.GetChild(border, i);
                // Collection stops at the first child that is not a column header with a Grid as
                // its first child, so only the leading headers are gathered.
                if (header == null || !(header is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    break;
                }

                header = VisualTreeHelper.GetChild(header, 0);
                if (header == null || !(header is Grid))
                {
                    break;
                }

                var combo = VisualTreeHelper.GetChild(header, 0) as ComboBox;
                if (combo == null)
                {
                    throw new Exception();
                }

                lstComboBox.Add(combo);
            }
        }

        private Dictionary<int, int> GetHeaderSelectedIndex()
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();

            for (int i = 0; i < lstComboBox.Count; i++)
            {
                // Index 0 and no selection both mean the column is not converted. For combos at
                // [0, 2, -1, 1] the result is {1: 2, 3: 1}.
                if (lstComboBox[i].SelectedIndex != -1 && lstComboBox[i].SelectedIndex != 0)
                {
                    dic[i] = lstComboBox[i].SelectedIndex;
                }
            }

            return dic;
        }

        private void SetHeaderSelectedIndex(Dictionary<int, int> dic)
        {
            Task.Run(() =>
            {
                // The 100 ms wait lets the 1 ms lookup queued by ResetDataGrid refill lstComboBox
                // before the saved indexes are applied.
                Task.Delay(100).Wait();
                this.Dispatcher.Invoke(() =>
                {
                    foreach (var key in dic)
                    {
                        lstComboBox[key.Key].SelectedIndex = key.Value;
                    }
                });
            });
        }
    }
}
