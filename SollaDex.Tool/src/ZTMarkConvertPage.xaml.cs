/*
 * Converts mrk files to text. The selected files are each parsed into a POSFileViewModel holding
 * its records and a count for each camera direction. The file grid lists these view models, and
 * selecting a row shows that file's records in dgMarkPOS. Convert writes each listed file to a
 * chosen folder as a .txt with the same base name, records sorted by numeric Id. The records
 * written are those parsed at selection, since the files are not read again.
 */
using Microsoft.Win32;
using SollaDex.Device;
using SollaDex.POS;
using SollaDex.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.Tool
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
            NavigationService.GoBack();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "选择mrk文件",
                Multiselect = true,
                Filter = "*.mrk|*.mrk"
            };
            if (dialog.ShowDialog() != true)
                return;

            var paths = dialog.FileNames.ToList();

            if (paths.Count == 0)
            {
                MessageBox.Show("选中文件夹中不包含mrk文件");
                return;
            }
            // Example: a.mrk and b.mrk give "a.mrk,b.mrk", plain names without the quotes
            // TransformPOSPage adds.
            string pathText = Path.GetFileName(paths.First());
            for (int i = 1; i < paths.Count; i++)
            {
                pathText += ",";
                pathText += Path.GetFileName(paths[i]);
            }
            txtDir.Text = pathText;

            //解析mrk文件
            var parser = new MarkFileParser();
            var lst = new List<POSFileViewModel>();
            foreach (var p in paths)
            {
                parser.ParseFile(p);
                var vm = new POSFileViewModel()
                {
                    FileName = Path.GetFileName(p),
                    FilePath = p,
                    POSList = new List<POSInfo>(parser.POSList),
                    FrontCount = parser.POSList.Count(x => x.Direction == CameraDirection.Front),
                    BackCount = parser.POSList.Count(x => x.Direction == CameraDirection.Back),
                    LeftCount = parser.POSList.Count(x => x.Direction == CameraDirection.Left),
                    RightCount = parser.POSList.Count(x => x.Direction == CameraDirection.Right),
                    DownCount = parser.POSList.Count(x => x.Direction == CameraDirection.Down)
                };
                lst.Add(vm);
            }

            dgMarkFile.ItemsSource = null;
            dgMarkFile.ItemsSource = lst;
            // Selecting the first row raises dgMarkFile_SelectionChanged, so its records show at
            // once.
            if (lst.Count != 0)
                dgMarkFile.SelectedIndex = 0;
        }

        private void dgMarkFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first so that with no row selected the record grid is left empty, not
            // showing the previous file.
            dgMarkPOS.ItemsSource = null;
            var vm = dgMarkFile.SelectedItem as POSFileViewModel;
            if (vm == null)
                return;


            dgMarkPOS.ItemsSource = vm.POSList;
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            var lst = dgMarkFile.ItemsSource as List<POSFileViewModel>;
            if (lst == null || lst.Count == 0)
                return;


            FolderSelectDialog dialog = new FolderSelectDialog()
            {
                Title = "选择保存位置"
            };
            if (dialog.ShowDialog() != true)
                return;
            string dir = dialog.FileName;

            lst.ForEach(vm =>
            {
                // Only the base name is kept: D:\m\f1.mrk becomes f1.txt in the chosen folder;
                // this code does not look for an existing file.
                string fileName = Path.GetFileNameWithoutExtension(vm.FilePath);

                string savePath = Path.Combine(dir, fileName + ".txt");
                var parser = new MarkFileParser();
                // Numeric order keeps Ids 1, 2, 10 in that order where a string sort gives 1, 10,
                // 2; an Id that is not an integer makes int.Parse throw, which ends the loop for
                // that file and every later one.
                parser.POSList = vm.POSList.OrderBy(x => int.Parse(x.Id)).ToList();
                parser.WriteToFile(savePath, true, true);
            });
        }
    }
}
