/*
 * Converts POS records from one or more files using a chosen camera and drone model, previews
 * them, and writes converted copies to a folder. Picking files parses only the first one into
 * dgOrigin. Convert transforms that preview into dgTransformed and enables Save, while Save
 * re-parses every selected file and writes each converted list separately. The camera combo's
 * selection fills the drone combo, and both selections are written onto the same SupportDevice
 * object before the POSManager.Transfer calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Navigation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management;
using Microsoft.Win32;
using SollaDex.UI.RightFrame.Tools;
using SollaDex.Device;
using SollaDex.POS;
using SollaDex.UI.Control;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// TransformPOSPage.xaml 的交互逻辑
    /// </summary>
    public partial class TransformPOSPage : Page
    {
        /// <summary>
        /// Full paths from the last file dialog; Save iterates over all of them, while the previews
        /// use only the first.
        /// </summary>
        List<string> lstPath = new List<string>();

        public TransformPOSPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            cboCamera.ItemsSource = SupportDevice.GetSupportDeviceList();
            // Selecting index 0 raises SelectionChanged, which fills the drone list for the first
            // camera.
            cboCamera.SelectedIndex = 0;
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void cboCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SupportDevice device = cboCamera.SelectedItem as SupportDevice;
            if(device == null)
                return;

            // Drone choices depend on the camera, so the drone list is replaced whenever the
            // camera changes.
            cboDrone.ItemsSource = device.Drones;
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择POS文件",
                Multiselect = true
            };
            if (dialog.ShowDialog() != true)
                return;

            this.lstPath = dialog.FileNames.ToList();
            string strPath = "";
            for (int i = 0; i < lstPath.Count; i++)
            {
                if (i != 0)
                    strPath += ",";
                // Builds a display string of quoted names; for example, two picks give
                // "a.mrk","b.txt".
                strPath += "\"" + Path.GetFileName(lstPath[i]) + "\"";
            }
            this.txtPath.Text = strPath;
            var path = this.lstPath.First();
            dgOrigin.ItemsSource = null;
            dgOrigin.ItemsSource = this.GetPOS(path);
            // The old converted preview is cleared and Save is disabled, so a new selection must
            // be converted before it can be saved.
            dgTransformed.ItemsSource = null;

            btnConvert.IsEnabled = true;
            btnSave.IsEnabled = false;
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            if (this.cboCamera.SelectedIndex == -1 || this.cboDrone.SelectedIndex == -1)
            {
                MyMessageBox.Show("未选择相机型号或无人机型号", "提示");
                return;
            }
            if (this.lstPath == null || this.lstPath.Count == 0)
            {
                MyMessageBox.Show("未选择POS文件", "提示");
                return;
            }

            List<POSInfo> lstOrigin = this.dgOrigin.ItemsSource as List<POSInfo>;
            if (lstOrigin == null)
                return;
            // Any record without a camera direction blocks conversion, since Transfer is called
            // with each record's own direction.
            if(lstOrigin.Any(x=>x.Direction == CameraDirection.None))
            {
                MyMessageBox.Show("POS文件包含没有视角信息的POS，无法进行转换", "提示");
                return;
            }

            SupportDevice device = cboCamera.SelectedItem as SupportDevice;
            // The drone choice is stored on the camera object itself, which Transfer receives as
            // device.
            device.SelectedDrone = this.cboDrone.SelectedItem as SupportDrone;
            lstOrigin = lstOrigin.Select(x => POSManager.Transfer(x, x.Direction, device)).ToList();
            this.dgTransformed.ItemsSource = lstOrigin;
            this.btnSave.IsEnabled = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (this.cboCamera.SelectedIndex == -1 || this.cboDrone.SelectedIndex == -1)
            {
                MyMessageBox.Show("未选择相机型号或无人机型号", "提示");
                return;
            }
            FolderSelectDialog dialog = new FolderSelectDialog
            {
                Title = "选择保存文件夹"
            };
            if (!dialog.ShowDialog())
                return;
            string dir = dialog.FileName;

            SupportDevice device = cboCamera.SelectedItem as SupportDevice;
            device.SelectedDrone = this.cboDrone.SelectedItem as SupportDrone;
            this.lstPath.ForEach(x =>
            {
                var lstOrigin = GetPOS(x);
                if (lstOrigin.Any(y => y.Direction == CameraDirection.None))
                {
                    MyMessageBox.Show("POS文件(" + x + ")包含没有视角信息的POS，无法进行转换", "提示");
                    // This return leaves only the lambda for the current file; the remaining files
                    // are still converted.
                    return;
                }
                lstOrigin = lstOrigin.Select(y => POSManager.Transfer(y, y.Direction, device)).ToList();
                string fileName = Path.GetFileName(x);
                string newFile = Path.Combine(dir, fileName);
                int count = 1;
                // Avoids overwriting an existing file: count starts at 1 and is raised before use,
                // so if pos.txt exists the next names tried are pos(2).txt, pos(3).txt and so on.
                while (File.Exists(newFile))
                {
                    count++;
                    string fileName2 = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(x), count, Path.GetExtension(x));

                    newFile = Path.Combine(dir, fileName2);
                }
                string msg;
                // A failed save reports the file and the message from SavePOSToFile, then the loop
                // continues with the next file.
                if(!POSManager.SavePOSToFile(lstOrigin, newFile, out msg))
                    MyMessageBox.Show("文件(" + x + ")转换失败\r\n" + msg, "提示");
            });
        }

        private List<POSInfo> GetPOS(string path)
        {
            // The parser is picked by upper-cased extension: .MRK goes to the mark parser, .XLS or
            // .XLSX to the Excel parser, and any other extension to the plain POS parser.
            string ext = Path.GetExtension(path).ToUpper();
            IFileParser parser;
            if (ext == ".MRK")
                parser = new MarkFileParser();
            else if (ext == ".XLS" || ext == ".XLSX")
                parser = new ExcelFileParser();
            else
                parser = new POSFileParser();
            parser.ParseFile(path);
            return parser.GetAllPOS();
        }

        private void Label2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the page instead of navigating back, unlike Label_MouseDown.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
