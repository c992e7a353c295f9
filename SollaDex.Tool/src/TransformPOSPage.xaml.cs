/*
 * Converts POS records for a chosen camera and drone. The user picks one or more POS files, and
 * the first one is parsed and shown in dgOrigin. Convert transforms those shown records into
 * dgTransformed as a preview. Save re-reads every selected file, transforms it and writes it into
 * a chosen folder. lstPath is the state the handlers share, and GetPOS picks the parser by file
 * extension. Both Convert and Save refuse records whose Direction is None, because
 * POSManager.Transfer is given each record's own Direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.Device;
using SollaDex.POS;
using SollaDex.UI;
using System.IO;
using Microsoft.Win32;
using System.Windows;

namespace SollaDex.Tool
{
    /// <summary>
    /// TransformPOSPage.xaml 的交互逻辑
    /// </summary>
    public partial class TransformPOSPage : Page
    {
        /// <summary>
        /// Replaced wholesale by each confirmed selection, so files picked earlier are dropped;
        /// Save walks this list.
        /// </summary>
        List<string> lstPath = new List<string>();      //存放已选择的pos文件路径

        public TransformPOSPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Moving the selection to the first camera raises cboCamera_SelectionChanged, which
            // fills cboDrone for it.
            cboCamera.ItemsSource = SupportDevice.GetSupportDeviceList();
            cboCamera.SelectedIndex = 0;
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// 相机型号发生变化
        /// </summary>
        private void cboCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dev = cboCamera.SelectedItem as SupportDevice;
            if (dev == null)
                return;

            // The drone choices come from the selected camera, so they are replaced whenever the
            // camera changes.
            cboDrone.ItemsSource = dev.Drones;
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "选择POS文件",
                Multiselect = true
            };
            // Cancelling keeps the previous lstPath, text and grids unchanged.
            if (dialog.ShowDialog() != true)
                return;
            
            lstPath = dialog.FileNames.ToList();

            //选择的文件名添加到文本框中
            string fileNameText = "";
            // Example: picking C:\d\x.pos and C:\d\y.mrk gives the text "x.pos","y.mrk", each name
            // quoted and comma-separated.
            for (int i = 0; i < lstPath.Count; i++)
            {
                if (i != 0)
                    fileNameText += ",";
                fileNameText += $"\"{Path.GetFileName(lstPath[i])}\"";
            }
            txtPath.Text = fileNameText;


            // Only the first file is previewed; with several files the grids show that file alone,
            // though Save processes them all.
            var filePath = lstPath.First();

            //显示原始POS
            dgOrigin.ItemsSource = null;
            dgOrigin.ItemsSource = GetPOS(filePath);

            //清空转换后数据
            dgTransformed.ItemsSource = null;

            //禁用保存按钮
            btnConvert.IsEnabled = true;
            // Save stays off until Convert has produced a preview for this new selection.
            btnSave.IsEnabled = false;
        }

        /// <summary>
        /// 转换POS
        /// </summary>
        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            //验证是否选择了相机型号和无人机型号
            if (cboCamera.SelectedIndex == -1 || cboDrone.SelectedIndex == -1)
            {
                MessageBox.Show("未选择相机型号或无人机型号");
                return;
            }

            //验证是否选择了POS文件
            if (lstPath == null || lstPath.Count == 0)
            {
                MessageBox.Show("未选择POS文件");
                return;
            }

            // Convert works on the records already shown rather than reading the file again; if no
            // List<POSInfo> is bound it does nothing.
            var lst = dgOrigin.ItemsSource as List<POSInfo>;
            if (lst == null)
                return;

            //验证所选的POS文件是否所有都包含角度信息
            if (lst.Any(x => x.Direction == CameraDirection.None))
            {
                MessageBox.Show("POS文件包含没有视角信息的POS，无法进行转换");
                return;
            }

            var dev = cboCamera.SelectedItem as SupportDevice;
            // The drone is stored on the selected SupportDevice item itself, and Transfer reads it
            // through dev.
            dev.SelectedDrone = cboDrone.SelectedItem as SupportDrone;

            //转换
            lst = lst.Select(x => POSManager.Transfer(x, x.Direction, dev)).ToList();

            // Only a preview of the first file; nothing is written until Save.
            dgTransformed.ItemsSource = lst;
            btnSave.IsEnabled = true;
        }

        /// <summary>
        /// 保存按钮点击事件
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //验证是否选择了相机型号和无人机型号
            if (cboCamera.SelectedIndex == -1 || cboDrone.SelectedIndex == -1)
            {
                MessageBox.Show("未选择相机型号或无人机型号");
                return;
            }

            //选择保存位置
            FolderSelectDialog dialog = new FolderSelectDialog()
            {
                Title = "选择保存文件夹"
            };
            if (dialog.ShowDialog() != true)
                return;

            // The chosen folder path; every output file goes here under its source file name.
            string dir = dialog.FileName;

            var dev = cboCamera.SelectedItem as SupportDevice;
            dev.SelectedDrone = cboDrone.SelectedItem as SupportDrone;

            //转换和保存
            lstPath.ForEach(x =>
            {
                // Each file is parsed again instead of reusing the preview, which is how files
                // after the first get converted.
                var lst = GetPOS(x);

                //验证是否所有POS都包含角度信息
                if (lst.Any(y => y.Direction == CameraDirection.None))
                {
                    MessageBox.Show($"POS文件({x})包含没有视角信息的POS，无法进行转换");
                    // This return leaves only the lambda: the file is skipped with a message and
                    // ForEach goes on to the next file.
                    return;
                }


                //转换
                lst = lst.Select(y => POSManager.Transfer(y, y.Direction, dev)).ToList();

                //保存
                string fileName = Path.GetFileName(x);
                string savePath = Path.Combine(dir,fileName);
                // Example: if x.pos already exists, i becomes 2 and x(2).pos is tried, then
                // x(3).pos, so no existing file is overwritten and no (1) suffix is used.
                int i = 1;
                while (File.Exists(savePath))
                {
                    i++;
                    string fileName2 = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(x), i, Path.GetExtension(x));
                    savePath = Path.Combine(dir, fileName2);
                }
                // A failed save is reported for that file only; the remaining files are still
                // converted.
                if (POSManager.SavePOSToFile(lst, savePath, out string errorMessage) == false)
                {
                    MessageBox.Show($"文件({x})转换失败\r\n" + errorMessage);
                }
            });
        }

        /// <summary>
        /// 读取pos文件
        /// </summary>
        private List<POSInfo> GetPOS(string path)
        {
            // Upper-casing makes the match case-insensitive; any other extension, or none, falls
            // through to POSFileParser.
            string extension = Path.GetExtension(path).ToUpper();
            IFileParser parser;
            if (extension == ".MRK")
            {
                parser = new MarkFileParser();
            }
            else if (extension == ".XLS" || extension == ".XLSX")
            {
                parser = new ExcelFileParser();
            }
            else
            {
                parser = new POSFileParser();
            }
            // ParseFile must run before GetAllPOS; a new parser per call keeps files from sharing
            // parse state.
            parser.ParseFile(path);

            return parser.GetAllPOS();
        }
    }
}
