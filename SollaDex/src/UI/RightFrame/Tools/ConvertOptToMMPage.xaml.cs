/*
 * Converts camera-calibration .opt files into two plain-text parameter files each, one labelled
 * "for MapMatrix" and one "for Inpho". Files picked in the open dialog build up in the lvFiles
 * list, whose ItemsSource is a List<string> that the convert handler reads back. For each file, a
 * DewarpInfo parses the file. Its focal length, unit size, principal point and distortion terms
 * are turned into millimetre offsets and scaled coefficients. Both text files go into one new
 * timestamped folder, which is then opened in Explorer.
 */
using SollaDex.Device;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// ConvertOptToMMPage.xaml 的交互逻辑
    /// </summary>
    public partial class ConvertOptToMMPage : Page
    {
        public ConvertOptToMMPage()
        {
            InitializeComponent();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnAddFile_Click(object sender, RoutedEventArgs e)
        {
            // Several .opt files can be picked at once, and a cancelled dialog leaves the list
            // untouched.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = "选择opt文件",
                Multiselect = true,
                Filter = "*.opt|*.opt"
            };
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }

            List<string> fileList = new List<string>();
            if (this.lvFiles.ItemsSource != null)
            {
                // Reusing the current list makes new picks append to earlier ones. Nothing removes
                // duplicates, so a file picked twice is listed and converted twice.
                fileList = (this.lvFiles.ItemsSource) as List<string>;
            }
            fileList.AddRange(openFileDialog.FileNames);
            // A plain List raises no change notifications, so the ListView only shows the new
            // entries after ItemsSource is cleared and set again.
            this.lvFiles.ItemsSource = null;
            this.lvFiles.ItemsSource = fileList;
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvFiles.ItemsSource == null)
            {
                MyMessageBox.Show("先选择opt文件", "提示");
                return;
            }

            List<string> fileList = (this.lvFiles.ItemsSource) as List<string>;

            // The folder sits under the process's current directory and is named MM_ plus a
            // millisecond timestamp, so each run writes into a fresh folder.
            string dir = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), string.Format("MM_{0:yyyyMMddHHmmssfff}", DateTime.Now));
            System.IO.Directory.CreateDirectory(dir);
            fileList.ForEach(x =>
            {
                DewarpInfo dewarpInfo = new DewarpInfo();
                dewarpInfo.ParseFile(x);
                //通用数据
                double F = dewarpInfo.FocalLength; double F_Size = dewarpInfo.SensorSize; double secondNumber = dewarpInfo.UnitSize;
                // This gives the focal length in pixels, for example 35 mm / 0.005 mm per pixel =
                // 7000 pixels.
                double F_pixel = F / secondNumber;
                // These are the principal point's offsets from the image centre, turned into
                // millimetres. With a width of 6000 and PrincipalPoint.X of 3010, the offset is
                // (3010 − 3000) × 0.005 = 0.05 mm.
                double Xp = (dewarpInfo.PrincipalPoint.X - dewarpInfo.ImageDimensions.Width / 2d) * secondNumber;
                double YP = (dewarpInfo.PrincipalPoint.Y - dewarpInfo.ImageDimensions.Height / 2d) * secondNumber;

                double P2 = -dewarpInfo.Distortion.P2 / F;

                double P1 = dewarpInfo.Distortion.P1 / F;

                // K1, K2 and K3 are divided by F², F⁴ and F⁶ and negated. With F = 35 the divisors
                // are 1225, 1,500,625 and 1,838,265,625, and the F20 format keeps the resulting
                // tiny values from printing as zero.
                double K3 = -dewarpInfo.Distortion.K1 / (Math.Pow(F, 2));

                double K5 = -dewarpInfo.Distortion.K2 / (Math.Pow(F, 4));

                double K7 = -dewarpInfo.Distortion.K3 / (Math.Pow(F, 6));

                string strFileName = System.IO.Path.GetFileNameWithoutExtension(x);

                string str = strFileName + " for MapMatrix";
                string pathSave = System.IO.Path.Combine(dir, str + ".txt");
                // Name clashes can only come from two inputs with the same base name. In that case
                // the name gets (2), (3) and so on until it is unused, for example "a for
                // MapMatrix(2).txt".
                if (System.IO.File.Exists(pathSave))
                {
                    int num = 2;
                    do
                    {
                        pathSave = System.IO.Path.Combine(dir, string.Format("{0}({1}).txt", str, num++));
                    } while (System.IO.File.Exists(pathSave));
                }
                using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(pathSave, false))
                {
                    streamWriter.WriteLine(string.Format("Focallength = {0:F15}mm", F));
                    streamWriter.WriteLine(string.Format("Focallength = {0:F8}pixel", F_pixel));
                    streamWriter.WriteLine(string.Format("SensorSize = {0:F2}mm", F_Size));
                    streamWriter.WriteLine(string.Format("UnitSize = {0:F10}mm", secondNumber));
                    streamWriter.WriteLine(string.Format("X0 = {0:F10}mm", Xp));
                    streamWriter.WriteLine(string.Format("Y0 = {0:F10}mm", YP));
                    streamWriter.WriteLine(string.Format("K3 = {0:F20}", K3));
                    streamWriter.WriteLine(string.Format("K5 = {0:F20}", K5));
                    streamWriter.WriteLine(string.Format("K7 = {0:F20}", K7));
                    streamWriter.WriteLine(string.Format("P1 = {0:F20}", P2));
                    streamWriter.WriteLine(string.Format("P2 = {0:F20}", P1));
                }
                // The Inpho file holds the same computed values as the MapMatrix file, with the
                // radial terms labelled K1 to K3.
                str = strFileName + " for Inpho";
                pathSave = System.IO.Path.Combine(dir, str + ".txt");
                if (System.IO.File.Exists(pathSave))
                {
                    int num = 2;
                    do
                    {
                        pathSave = System.IO.Path.Combine(dir, string.Format("{0}({1}).txt", str, num++));
                    } while (System.IO.File.Exists(pathSave));
                }
                using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(pathSave, false))
                {
                    streamWriter.WriteLine(string.Format("Focallength = {0:F15}mm", F));
                    streamWriter.WriteLine(string.Format("Focallength = {0:F8}pixel", F_pixel));
                    streamWriter.WriteLine(string.Format("SensorSize = {0:F2}mm", F_Size));
                    streamWriter.WriteLine(string.Format("UnitSize = {0:F10}mm", secondNumber));
                    streamWriter.WriteLine(string.Format("X0 = {0:F10}mm", Xp));
                    streamWriter.WriteLine(string.Format("Y0 = {0:F10}mm", YP));
                    streamWriter.WriteLine(string.Format("K1 = {0:F20}", K3));
                    streamWriter.WriteLine(string.Format("K2 = {0:F20}", K5));
                    streamWriter.WriteLine(string.Format("K3 = {0:F20}", K7));
                    streamWriter.WriteLine(string.Format("P1 = {0:F20}", P2));
                    streamWriter.WriteLine(string.Format("P2 = {0:F20}", P1));
                }
            });

            // Explorer is launched on a thread-pool task and nothing waits for it, so the message
            // box below appears straight away.
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                return System.Diagnostics.Process.Start("explorer.exe", dir);
            });

            MyMessageBox.Show("转换完成，即将自动打开保存文件夹", "提示");
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This hides the page in place instead of navigating back the way lblReturn does.
            this.Visibility = Visibility.Hidden;
        }
    }
}
