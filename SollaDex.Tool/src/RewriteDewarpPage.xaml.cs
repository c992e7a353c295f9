/*
 * Lets the user pick a folder of JPG images and a folder of .opt parameter files, then writes each
 * parameter set into the XMP data of the images whose direction matches it. An image's direction
 * comes from the first of the letters q, h, z, y, x found in its file name, and a parameter set's
 * direction comes from its file name without extension. Start launches one task per parameter set
 * from a background thread. Each task rewrites its images in place and bumps a shared counter
 * under a lock, and the UI is updated through the Dispatcher.
 */
using Microsoft.Win32;
using SollaDex.Device;
using SollaDex.UI;
using SollaDex.UI.RightFrame.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JpgTool;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using System.Data;

namespace SollaDex.Tool
{
    public partial class RewriteDewarpPage : Page
    {
        private List<ImageInfo2> images = new List<ImageInfo2>();
        private List<DewarpInfo2> dewarps = new List<DewarpInfo2>();

        public RewriteDewarpPage()
        {
            InitializeComponent();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void txtSelectDataDir_Click(object sender, RoutedEventArgs e)
        {
            var folder = new UI.FolderSelectDialog() { Title = "选择数据文件夹" };
            if (!folder.ShowDialog())
            {
                return;
            }
            txtDataDir.Text = folder.FileName;
            DirectoryInfo di = new DirectoryInfo(folder.FileName);
            // Starts true and is cleared when any image name holds none of the direction letters;
            // the warning below appears only after that happens.
            bool hasError = true;
            images = di.GetFiles("*.JPG", SearchOption.AllDirectories).Select(x =>
            {
                ImageInfo2 img = new ImageInfo2()
                {
                    Path = x.FullName
                };
                // The letters are tested in this order, so a name with several of them takes the
                // first in the list, e.g. "05_hz.JPG" gets "h"; Contains is case-sensitive, so the
                // ".JPG" extension never matches.
                if (x.Name.Contains("q"))
                {
                    img.Direction = "q";
                }
                else if (x.Name.Contains("h"))
                {
                    img.Direction = "h";
                }
                else if (x.Name.Contains("z"))
                {
                    img.Direction = "z";
                }
                else if (x.Name.Contains("y"))
                {
                    img.Direction = "y";
                }
                else if (x.Name.Contains("x"))
                {
                    img.Direction = "x";
                }
                else
                {
                    // Such an image gets no direction here, so it matches no parameter set unless
                    // one happens to share its default value.
                    hasError = false;
                }
                return img;
            }).OrderBy(x => x.Path).ToList();
            dgImage.ItemsSource = null;
            dgImage.ItemsSource = images;
            tcData.SelectedIndex = 0;

            if (!hasError)
            {
                MessageBox.Show("存在不确定方向的图片");
            }
        }

        private void txtSelectDewarpDir_Click(object sender, RoutedEventArgs e)
        {
            var folder = new UI.FolderSelectDialog() { Title = "选择畸变参数文件夹" };
            if (!folder.ShowDialog())
            {
                return;
            }
            txtDewarpDir.Text = folder.FileName;

            DirectoryInfo di = new DirectoryInfo(folder.FileName);
            // Only the chosen folder itself is searched, unlike the image scan, which includes
            // subfolders.
            var fs = di.GetFiles("*.opt");
            // The same list instance is cleared and refilled, which is why ItemsSource is reset to
            // null below to make the grid show the new rows.
            dewarps.Clear();
            foreach (var item in fs)
            {
                var dw = new DewarpInfo2(CameraDirection.None);
                // Overrides the direction given to the constructor, so "q.opt" becomes direction
                // "q" and pairs with image names containing q.
                dw.Direction = Path.GetFileNameWithoutExtension(item.Name);
                dw.ParseFile(item.FullName);
                dewarps.Add(dw);
            }
            dgDewarp.ItemsSource = null;
            dgDewarp.ItemsSource = dewarps;
            tcData.SelectedIndex = 1;

        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            btnSelectDataDir.IsEnabled = false;
            btnSelectDewarpDir.IsEnabled = false;
            btnStart.IsEnabled = false;
            // Counts every image, including any whose direction has no parameter set, so a run can
            // end below total, e.g. 10 images with 2 unmatched finish at 8/10.
            var total = images.Count;
            int writed = 0;
            pbRewrite.Maximum = total;
            pbRewrite.Value = writed;
            txtStatus.Text = $"{ writed}/{ total }";

            // Shared by all tasks only to guard the counter increment.
            object objLock = new object();
            Task.Run(() =>
            {
                List<Task> lstTask = new List<Task>();
                foreach (var item in dewarps)
                {
                    Task task = new Task(() =>
                    {
                        var logs = this.images.Where(x => x.Direction == item.Direction).ToList();
                        foreach (var img in logs)
                        {
                            try
                            {
                                JpgFile jpg = JpgFile.LoadFile(img.Path);
                                JpgXmp xmp = jpg.Images[0].Xmp;
                                // DewarpFlag is set to "0" and DewarpData to the parameters in
                                // string form, both under the nsBrirerel namespace, then the file
                                // is overwritten at its own path.
                                xmp.Set(JpgXmp.nsBrirerel, "DewarpFlag", "0");
                                xmp.Set(JpgXmp.nsBrirerel, "DewarpData", item.ToBRIRERELString());
                                jpg.Save(img.Path);
                                GC.Collect();
                                // Only successful saves are counted; failed images are reported
                                // below and skipped.
                                lock (objLock) writed++;
                                Dispatcher.Invoke(() =>
                                {
                                    pbRewrite.Value = writed;
                                    txtStatus.Text = $"{ writed}/{ total }";
                                });

                            }
                            catch (Exception ex)
                            {
                                // MessageBox.Show blocks this task until the dialog is closed,
                                // after which it moves on to its next image.
                                MessageBox.Show("Path: " + img.Path + "\r\nDirection: " + img.Direction + "\r\n" + ex.ToString());
                            }
                        }
                    });
                    lstTask.Add(task);
                    task.Start();
                }
                while (!lstTask.All(x => x.IsCompleted)) ;
                Dispatcher.Invoke(() =>
                {
                    btnSelectDataDir.IsEnabled = true;
                    btnSelectDewarpDir.IsEnabled = true;
                    btnStart.IsEnabled = true;
                    MessageBox.Show("完成");
                    pbRewrite.Value = writed;
                    txtStatus.Text = $"{ writed}/{ total }";
                });
            });
        }
    }
}
