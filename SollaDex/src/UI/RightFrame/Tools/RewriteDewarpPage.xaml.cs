/*
 * Writes dewarp parameters into the XMP of a folder of JPEG photos, pairing each photo with a
 * parameter file through a direction letter. Choosing a data folder collects the JPGs beneath it
 * and tags each with a letter found in its file name. Choosing a parameter folder loads each .opt
 * file and keys it by its file name. Start runs only after both choices succeeded; it then runs
 * one background task per parameter file over the photos sharing its key, saves each photo in
 * place and reports progress through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.UI.Control;
using SollaDex.Device;
using System.IO;
using System.Threading.Tasks;
using JpgTool;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// RewriteDewarpPage.xaml 的交互逻辑
    /// </summary>
    public partial class RewriteDewarpPage : Page
    {
        public RewriteDewarpPage()
        {
            InitializeComponent();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Set by the parameter-folder handler; true only when the last chosen folder gave at least
        /// one .opt file.
        /// </summary>
        bool dewrapFlag = false;
        /// <summary>
        /// Set by the data-folder handler; true only when every JPG in the last chosen folder got a
        /// direction letter. It stays true for a folder with no JPGs, so the Start handler also
        /// checks the image count.
        /// </summary>
        bool imageFlag = false;

        /// <summary>
        /// Rebuilds the photo list from the chosen folder and its subfolders, then shows it in the
        /// image grid.
        /// </summary>
        private void txtSelectDataDir_Click(object sender, RoutedEventArgs e)
        {
            FolderSelectDialog fsd = new FolderSelectDialog
                {
                    Title = "选择数据文件夹",

                };

            if (fsd.ShowDialog())
            {
                txtDataDir.Text = fsd.FileName;

                imageFlag = true;
                images.Clear();
                DirectoryInfo info = new DirectoryInfo(fsd.FileName);
                
                // The Select lambda runs once per file while ToList executes, so imageFlag is
                // final before the check below.
                images = info.GetFiles("*.JPG", SearchOption.AllDirectories).
                    Select(x => 
                    {
                        var imgInfo = new ImageInfo2 
                        {
                            Path = x.FullName, 
                        };
                        // The letters are tried in the order q, h, z, y, x, ignoring case, and the
                        // first one found wins: a name such as "DSC_0012_Z.JPG" has no q, h or y,
                        // so it is tagged "z", while a name holding both "h" and "z" is tagged
                        // "h".
                        if(x.Name.Contains("q") || x.Name.Contains("Q"))
                        {
                            imgInfo.Direction = "q";
                        }
                        else if (x.Name.Contains("h") || x.Name.Contains("H"))
                        {
                            imgInfo.Direction = "h";
                        }
                        else if (x.Name.Contains("z") || x.Name.Contains("Z"))
                        {
                            imgInfo.Direction = "z";
                        }
                        else if (x.Name.Contains("y") || x.Name.Contains("Y"))
                        {
                            imgInfo.Direction = "y";
                        }
                        else if (x.Name.Contains("x") || x.Name.Contains("X"))
                        {
                            imgInfo.Direction = "x";
                        }
                        else
                        {
                            // Direction stays null here, so the Start handler pairs this photo
                            // with no parameter file and never rewrites it.
                            imageFlag = false;
                        }

                        return imgInfo;
                    }).OrderBy(x => x.Path).ToList();

                // The list does not report changes, so the grid's source is cleared first to force
                // it to rebind to the new list.
                dgImage.ItemsSource = null;
                dgImage.ItemsSource = images;

                // Switches to the first tab so the photo list just loaded is visible.
                tcData.SelectedIndex = 0;

                if(!imageFlag)
                    MyMessageBox.Show("存在不确定方向的图片","提示");
            }
        }

        /// <summary>
        /// Photos from the last data-folder choice, sorted by full path; read by the background
        /// tasks during a run.
        /// </summary>
        List<ImageInfo2> images = new List<ImageInfo2>();
        /// <summary>
        /// Parameter sets from the last parameter-folder choice; each one drives one background
        /// task during a run.
        /// </summary>
        List<DewarpInfo2> dewarps = new List<DewarpInfo2>();

        private void txtSelectDewarpDir_Click(object sender, RoutedEventArgs e)
        {
            FolderSelectDialog fsd = new FolderSelectDialog
            {
                Title = "选择畸变参数文件夹",

            };

            if (fsd.ShowDialog())
            {
                txtDewarpDir.Text = fsd.FileName;

                dewrapFlag = true;

                DirectoryInfo info = new DirectoryInfo(fsd.FileName);
                // Only the top level of the folder is searched, unlike the recursive photo scan.
                var files = info.GetFiles("*.opt");

                dewarps.Clear();
                foreach(var file in files)
                {
                    string filename = Path.GetFileNameWithoutExtension(file.Name);
                    DewarpInfo2 dewarp = new DewarpInfo2(CameraDirection.None);
                    // The file name without extension becomes the key, compared with each photo's
                    // letter by exact string equality: "q.opt" pairs with photos tagged "q", and a
                    // file named "front.opt" pairs with none.
                    dewarp.Direction = filename;
                    dewarp.ParseFile(file.FullName);

                    dewarps.Add(dewarp);
                }
                dgDewarp.ItemsSource = null;
                dgDewarp.ItemsSource = dewarps;

                // Switches to the second tab so the loaded parameter list is visible.
                tcData.SelectedIndex = 1;

                if (dewarps.Count == 0)
                {
                    dewrapFlag = false;
                    MyMessageBox.Show("没有畸变参数文件", "提示");
                }
            }
        }

        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {

            // Both folders must have been chosen successfully and at least one photo found.
            if (!imageFlag || !dewrapFlag || images.Count == 0)
            {
                MyMessageBox.Show("无法开始，请检查图片或畸变参数文件，确保无误后重新开始", "提示");
                return;
            }

            btnSelectDataDir.IsEnabled = false;
            btnSelectDewarpDir.IsEnabled = false;
            btnStart.IsEnabled = false;
            // The total counts every photo, including ones no parameter file matches, so the bar
            // can end short of its maximum.
            int total = images.Count;
            int writed = 0;
            pbRewrite.Maximum = total;
            pbRewrite.Value = writed;
            txtStatus.Text = string.Format("{0}/{1}", writed, total);

            object objLock = new object();

            await Task.Run(new Action(() =>
            {
                var tasks = new List<Task>();

                foreach (var dewarp in dewarps)
                {
                    // Each parameter set gets its own task and rewrites only the photos whose
                    // letter equals its key.
                    Task task = new Task(() =>
                    {
                        var imgs = images.Where(x => x.Direction == dewarp.Direction).ToList();
                        foreach (var img in imgs)
                        {
                            try
                            {
                                lock (objLock)
                                {
                                    // The counter goes up before the rewrite is tried, so a photo
                                    // that fails still advances the progress.
                                    writed++;
                                }

                                //重写
                                var jpgFile = JpgFile.LoadFile(img.Path);
                                // Only the XMP of the first image in the loaded JPEG container is
                                // changed.
                                var xmp = jpgFile.Images[0].Xmp;
                                xmp.Set(JpgXmp.nsBrirerel, "DewarpFlag", "0");
                                // Both keys are set in the BRIREREL XMP namespace and the photo is
                                // saved over itself.
                                xmp.Set(JpgXmp.nsBrirerel, "DewarpData", dewarp.ToBRIRERELString());
                                jpgFile.Save(img.Path);
                                GC.Collect();
                            }
                            catch (Exception ex)
                            {
                                // A failure is logged with the photo's path and direction, and the
                                // loop moves on to the next photo.
                                Log.Error("Path: " + img.Path + "\r\n" +
                                    "Direction: " + img.Direction + "\r\n" +
                                    ex.Message + "\r\n" +
                                    ex.StackTrace);
                            }
                            finally
                            {
                                // Runs whether or not the rewrite succeeded; the update goes
                                // through the dispatcher because this code runs on a worker
                                // thread.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    pbRewrite.Value = writed;
                                    txtStatus.Text = string.Format("{0}/{1}", writed, total);
                                }));
                            }
                        }
                    });
                    tasks.Add(task);
                    task.Start();
                }

                // The outer background task returns only once every per-key task has completed, so
                // the code after the await sees the finished run.
                while (!tasks.All(x => x.IsCompleted)) { }
            }));

            //重置控件数据与状态
            btnSelectDataDir.IsEnabled = true;
            btnSelectDewarpDir.IsEnabled = true;
            btnStart.IsEnabled = true;

            MyMessageBox.Show("完成", "提示");
            // Shows the final count, which includes failed photos but leaves out unmatched ones.
            pbRewrite.Value = writed;
            txtStatus.Text = string.Format("{0}/{1}", writed, total);
        }

        /// <summary>
        /// Hides this page instead of navigating away from it.
        /// </summary>
        private void Label2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// A photo found by the data scan: its full path and the direction letter taken from its name,
    /// or null when no letter was found.
    /// </summary>
    public class ImageInfo2
    {
        public string Direction { get; set; }

        public string Path { get; set; }
    }

    /// <summary>
    /// A parameter set with a string key used to pair it with photo letters; the base is built with
    /// CameraDirection.None, and the key is set from the .opt file name.
    /// </summary>
    public class DewarpInfo2 : DewarpInfo
    {
        public DewarpInfo2(CameraDirection direction)
            : base(direction)
        {
        }
        public string Direction { get; set; }
    }


}
