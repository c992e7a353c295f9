/*
 * Loads one or more .mrk files, shows per-file counts of records in each camera direction, and
 * writes every loaded file out as a .txt file in a chosen folder. Selecting files builds one
 * POSFileViewModel per file, and the selection in the file grid drives which records the record
 * grid shows. Convert works only from those view models, sorting each file's records by numeric Id
 * before handing them to a fresh MarkFileParser for writing.
 */
using SollaDex.Device;
using SollaDex.POS;
using SollaDex.UI.Control;
using SollaDex.UI.RightFrame.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// ZTMarkConvertPage.xaml 的交互逻辑
    /// </summary>
    public partial class ZTMarkConvertPage : Page
    {
        public ZTMarkConvertPage()
        {
            InitializeComponent();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = "选择mrk文件",
                Multiselect = true,
                Filter = "*.mrk|*.mrk"
            };
            if (dialog.ShowDialog() != true)
                return;
            var lst = dialog.FileNames.ToList();
            if (lst.Count == 0)
            {
                MyMessageBox.Show("选中文件夹中不包含mrk文件", "提示");
                return;
            }
            // File names are joined with commas and no quotes, e.g. a.mrk,b.mrk.
            string strPath = System.IO.Path.GetFileName(lst.First());
            for (int i = 1; i < lst.Count; i++)
            {
                strPath += ",";
                strPath += System.IO.Path.GetFileName(lst[i]);
            }
            this.txtDir.Text = strPath;
            // One parser is reused for every file, so each view model takes its values from the
            // parser right after that file's ParseFile call.
            MarkFileParser parser = new MarkFileParser();
            List<POSFileViewModel> viewmodels = new List<POSFileViewModel>();
            foreach (string file in lst)
            {
                parser.ParseFile(file);
                var vm = new POSFileViewModel()
                {
                    FileName = System.IO.Path.GetFileName(file),
                    FilePath = file,
                    POSList = new List<POSInfo>(parser.POSList),
                    FrontCount = parser.POSList.Count(x => x.Direction == CameraDirection.Front),
                    BackCount = parser.POSList.Count(x => x.Direction == CameraDirection.Back),
                    LeftCount = parser.POSList.Count(x => x.Direction == CameraDirection.Left),
                    RightCount = parser.POSList.Count(x => x.Direction == CameraDirection.Right),
                    DownCount = parser.POSList.Count(x => x.Direction == CameraDirection.Down)
                };
                viewmodels.Add(vm);
            }
            this.dgMarkFile.ItemsSource = null;
            this.dgMarkFile.ItemsSource = viewmodels;
            if (viewmodels.Count != 0)
                this.dgMarkFile.SelectedIndex = 0;
        }

        private void dgMarkFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing first leaves the record grid empty when the selection is removed.
            this.dgMarkPOS.ItemsSource = null;
            POSFileViewModel vm = this.dgMarkFile.SelectedItem as POSFileViewModel;
            if (vm == null)
                return;
            this.dgMarkPOS.ItemsSource = vm.POSList;
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            List<POSFileViewModel> viewmodels = this.dgMarkFile.ItemsSource as List<POSFileViewModel>;
            if (viewmodels == null || viewmodels.Count == 0)
                return;
            FolderSelectDialog dialog = new FolderSelectDialog()
            {
                Title = "选择保存位置"
            };
            if (!dialog.ShowDialog())
                return;
            string dir = dialog.FileName;
            viewmodels.ForEach(vm =>
            {
                string filename = System.IO.Path.GetFileNameWithoutExtension(vm.FilePath);
                // The output keeps the source base name with a .txt extension, so a.mrk becomes
                // a.txt in the chosen folder.
                string file = System.IO.Path.Combine(dir, filename + ".txt");
                var parser = new MarkFileParser
                {
                    POSList = vm.POSList.OrderBy(x => int.Parse(x.Id)).ToList()
                };
                parser.WriteToFile(file, true, true);
            });
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // These two version lines get an alternative title from the markParser2 resource; any
            // other line keeps the title set in XAML.
            if (Config.VersionLine == "TTA" || Config.VersionLine == "ATL")
            {
                lblTitle.Content = this.FindResource("markParser2") as string;
            }
        }

        private void Label2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collapses the page rather than navigating back as lblReturn does.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
