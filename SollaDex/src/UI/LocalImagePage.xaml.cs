/*
 * Loads JPEG photos, reads position and attitude from each photo's XMP block, and then uses them
 * in two ways. Photos for which the KML filter's CheckInKML returns true can be copied or moved to
 * an output folder. All parsed photos can also be written to an .xlsx block-import file grouped by
 * their dewarp data. AddImage parses photos on a background task, fills the shared images list and
 * groups dictionary, and recounts against the KML regions when any are loaded. The KML handlers
 * keep filter.KMLList and the list view in step and refresh the counts through KMLListChanged,
 * while the long jobs disable the page's inputs until they finish.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using JpgTool;
using SollaDex.Device;
using SollaDex.Imaging;
using SollaDex.KML;
using SollaDex.Model;
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.FlightTask;
using SollaDex.Helper;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using Label = System.Windows.Controls.Label;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using System.Windows;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace SollaDex.UI
{
    /// <summary>
    ///     LocalImagePage.xaml 的交互逻辑
    /// </summary>
    public partial class LocalImagePage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Holds the loaded KML regions; its CheckInKML result decides which photos are counted as
        /// kept and which are copied or moved.
        /// </summary>
        private KMLFilter filter = new KMLFilter();
        /// <summary>
        /// Photos whose seven XMP values parsed, keyed by the DewarpInfo read from their DewarpData
        /// tag. Unlike images, it also holds photos with a relative altitude of zero or below, and
        /// it is the only source for the block-import workbook.
        /// </summary>
        private Dictionary<DewarpInfo, List<ImageInfo>> groups = new Dictionary<DewarpInfo, List<ImageInfo>>();
        /// <summary>
        /// Only photos with a POS whose relative altitude is above zero; it backs the image grid,
        /// the KML counts and the KML copy or move.
        /// </summary>
        private List<ImageInfo> images = new List<ImageInfo>();

        public LocalImagePage()
        {
            InitializeComponent();
            // The selected item is cast back to EnumHelper.Coordinate when the workbook is built,
            // so index 0 makes WGS84 the default.
            cboCoordinate.ItemsSource = new List<EnumHelper.Coordinate> { EnumHelper.Coordinate.WGS84, EnumHelper.Coordinate.CGCS2000 };
            cboCoordinate.SelectedIndex = 0;
        }

        /// <summary>
        /// Only stores the chosen path in the text box; btnStartKMLProcess_Click reads it from
        /// there and creates the folder if it does not exist.
        /// </summary>
        private void btnSelectOutputDir_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FolderSelectDialog folderSelectDialog = new FolderSelectDialog();
            folderSelectDialog.Title = this.FindResource("selectFolder") as string;
            if (!folderSelectDialog.ShowDialog()) { return; }

            var dirOutput = folderSelectDialog.FileName;
            txtOutputDir.Text = dirOutput;
        }

        #region KML

        /// <summary>
        /// Recounts how the current images split against the KML regions and shows the result. It
        /// runs after each region change and after a batch of photos is read, where it is called
        /// from a worker thread, so every UI write goes through Dispatcher.Invoke.
        /// </summary>
        private void KMLListChanged()
        {
            if (filter.KMLList.Count == 0)
            {
                this.Dispatcher.Invoke(() => txtResult.Text = this.FindResource("notUseKML") as string);
                return;
            }
            // poses is a deferred query, so it is evaluated again by each Count and Max call
            // below.
            var poses = images.Where(x => x.POS != null).Select(x => x.POS);
            // With no relative altitude on any photo there is nothing to count, so a message
            // replaces the counts.
            if (poses.Count(y => y.RelativeAltitude != null) == 0)
            {
                this.Dispatcher.Invoke(() => txtResult.Text = this.FindResource("notValidPOS") as string);
                return;
            }
            var maxHeight = poses.Max(y => y.RelativeAltitude ?? 0);
            var total = images.Count;
            var nopos = 0;
            int ignore = 0;
            int remain = 0;
            // The loop runs on a worker thread and reads images and filter directly. The format
            // arguments are total, photos with a POS, photos for which CheckInKML is false, and
            // photos for which it is true; for example, 10 photos with 2 lacking a POS and 3
            // outside give 10, 8, 3, 5.
            Task.Run(() => {
                images.ForEach(x =>
                {
                    if (x.POS == null)
                    {
                        nopos++;
                    }
                    else
                    {
                        if (filter.CheckInKML(x.POS))
                        {
                            remain++;
                        }
                        else
                        {
                            ignore++;
                        }
                    }
                });

                Dispatcher.Invoke(() =>
                {
                    txtResult.Text = string.Format(this.FindResource("importPhotoDetail") as string, total, total - nopos, ignore, remain);
                });
            });
        }

        /// <summary>
        /// Re-clips every loaded region with the margin typed in, then refreshes the counts; text
        /// that is not a number is replaced by 0, and 0 is used.
        /// </summary>
        private void txtKMLDelta_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            double delta;
            if (!double.TryParse(txtKMLDelta.Text, out delta))
            {
                txtKMLDelta.Text = "0";
                delta = 0;
            }
            filter.KMLList.ForEach(x => x.Clip(delta, out string errorMsg));
            KMLListChanged();
        }

        /// <summary>
        /// Each selected file is read, then clipped with the current margin. A region joins
        /// filter.KMLList only if both steps succeed; otherwise its error text is shown, and the
        /// remaining files are still handled.
        /// </summary>
        private void btnAddKML_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = this.FindResource("selectKmlFile") as string;
            openFileDialog.Filter = "(*.kml)|*.kml";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

            // The margin is parsed once and applied to every file in this selection.
            var delta = double.Parse(txtKMLDelta.Text);
            foreach (var file in openFileDialog.FileNames)
            {
                var region = new KMLRegion();
                if (region.ReadFile(file, out string errorMsg))
                {
                    if (region.Clip(delta, out errorMsg))
                    {
                        filter.KMLList.Add(region);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(errorMsg, this.FindResource("error") as string);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(errorMsg, this.FindResource("error") as string);
                }
            }

            // The same List instance is assigned again, so ItemsSource is cleared first; assigning
            // an unchanged reference would not make the list view show the new items.
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = filter.KMLList;

            KMLListChanged();
        }

        private void lblDeleteKML_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The Label's DataContext is the KMLRegion of its row, which identifies the region to
            // remove.
            var item = ((Label)sender).DataContext as KMLRegion;
            filter.KMLList.Remove(item);
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = filter.KMLList;

            KMLListChanged();
        }

        /// <summary>
        /// On a background task, copies or moves each photo that has a POS and passes CheckInKML
        /// into the output folder, reporting progress per photo.
        /// </summary>
        private void btnStartKMLProcess_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtOutputDir.Text))
            {
                System.Windows.MessageBox.Show(this.FindResource("selectOutputDirFirst") as string);
                return;
            }

            if (filter.KMLList.Count == 0)
            {
                System.Windows.MessageBox.Show(this.FindResource("addKmlFileFirst") as string);
                return;
            }
            // Inputs are disabled before the checks because the task reads images, filter and the
            // output path; every exit path, early return or finally, turns them back on.
            btnAddImage.IsEnabled = false;
            btnAddDir.IsEnabled = false;
            btnClearImage.IsEnabled = false;
            btnSelectOutputDir.IsEnabled = false;
            btnAddKML.IsEnabled = false;
            lvKML.IsEnabled = false;
            btnStartKMLProcess.IsEnabled = false;
            btnCreateCCBlock.IsEnabled = false;

            var poses = images.Where(x => x.POS != null).Select(x => x.POS);
            if (poses.Count(y => y.RelativeAltitude != null) == 0)
            {
                txtResult.Text = this.FindResource("notValidPOS") as string;
                btnAddImage.IsEnabled = true;
                btnAddDir.IsEnabled = true;
                btnClearImage.IsEnabled = true;
                btnSelectOutputDir.IsEnabled = true;
                btnAddKML.IsEnabled = true;
                lvKML.IsEnabled = true;
                btnStartKMLProcess.IsEnabled = true;
                btnCreateCCBlock.IsEnabled = true;
                return;
            }
            var maxHeight = poses.Max(y => y.RelativeAltitude ?? 0);
            var total = images.Count;
            var count = 0;
            // The path and the copy-or-move choice are read here on the UI thread, so the task
            // works only with these local copies and not with the controls.
            var dirOutput = txtOutputDir.Text;
            if (!Directory.Exists(dirOutput))
            {
                Directory.CreateDirectory(dirOutput);
            }

            var isCopy = rdoCopy.IsChecked == true;
            txtResult.Text = string.Format(this.FindResource("processPercent") as string, count, total);
            Task.Run(() =>
            {
                try
                {

                    foreach (var item in images)
                    {
                        if (item.POS != null && filter.CheckInKML(item.POS))
                        {
                            string name, outputPath; int i; string ext; string newname;
                            name = item.FileName;
                            outputPath = Path.Combine(dirOutput, name);
                            i = 1;
                            // Taken names get a counter starting at 2: if a.JPG exists, the next
                            // tries are a(2).JPG, a(3).JPG and so on, until a free name is found.
                            while (File.Exists(outputPath))
                            {
                                i++;
                                ext = Path.GetExtension(outputPath);
                                newname = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(name), i, ext);
                                outputPath = Path.Combine(dirOutput, newname);
                            }

                            // With Copy chosen the source stays in place; otherwise the file is
                            // moved away from item.FilePath.
                            if (isCopy)
                            {
                                File.Copy(item.FilePath, outputPath, true);
                            }
                            else
                            {
                                if (File.Exists(outputPath))
                                {
                                    File.Delete(outputPath);
                                }
                                File.Move(item.FilePath, outputPath);
                            }

                        }
                        // count advances for every photo, kept or not, so the progress reaches
                        // total.
                        count++;
                        Dispatcher.Invoke(() =>
                        {
                            txtResult.Text = string.Format(this.FindResource("processPercent") as string, count, total);
                        });
                    }
                    // After success the page starts empty again: regions are reset through
                    // filter.ResetKML, and groups, images, the grid, the region list and the
                    // output path are cleared.
                    Dispatcher.Invoke(() =>
                    {
                        txtResult.Text = this.FindResource("processComplete") as string;
                        System.Windows.MessageBox.Show(this.FindResource("processComplete") as string);
                        filter.ResetKML();
                        groups.Clear();
                        images.Clear();
                        dgImage.ItemsSource = null;
                        lvKML.ItemsSource = null;
                        txtImageCount.Text = "0";
                        txtOutputDir.Text = "";
                    });
                }
                catch (Exception ex)
                {
                    // An exception stops the loop at that photo; files already copied or moved
                    // stay where they are, and the page is not reset.
                    Dispatcher.Invoke(() =>
                    {
                        System.Windows.MessageBox.Show(ex.Message, this.FindResource("exception") as string);
                    });
                }
                finally
                {
                    Dispatcher.Invoke(() =>
                    {
                        btnAddImage.IsEnabled = true;
                        btnAddDir.IsEnabled = true;
                        btnClearImage.IsEnabled = true;
                        btnSelectOutputDir.IsEnabled = true;
                        btnAddKML.IsEnabled = true;
                        lvKML.IsEnabled = true;
                        btnStartKMLProcess.IsEnabled = true;
                        btnCreateCCBlock.IsEnabled = true;
                    });
                }
            });
        }
        #endregion

        /// <summary>
        /// Builds the block-import workbook from groups. Within each dewarp group, photos are split
        /// into camera groups by the letters in their original name, and each camera group carries
        /// that dewarp group's DewarpInfo.
        /// </summary>
        private void btnCreateCCBlock_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = this.FindResource("selectSavePath") as string;
            // The default name carries the current time as year_month_day_hour_minute_second, so
            // repeated exports get different names.
            saveFileDialog.FileName = string.Format("BlockImport_{0:yyyy_MM_dd_HH_mm_ss}.xlsx", DateTime.Now);
            saveFileDialog.Filter = "(*.xlsx)|*.xlsx";
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

            CCExcelMaker maker = new CCExcelMaker();
            maker.Init((EnumHelper.Coordinate)cboCoordinate.SelectedItem);
            for (var i = 0; i < groups.Count; i++)
            {
                // groups.ToList() builds a new list on each pass, and the index follows the
                // dictionary's enumeration order.
                var group = groups.ToList()[i];
                List<string> camera = new List<string>();
                group.Value.ForEach(x =>
                {
                    // The camera key is the first run of ASCII letters in OriginName; for example,
                    // IMG_0012 gives IMG. camera is rebuilt for each dewarp group, so the same
                    // letters found in two dewarp groups call AddGroup once per group, and each
                    // photo is added under its key after that group exists.
                    var regex = new Regex("[a-zA-Z]+");
                    var value = regex.Match(x.OriginName).Value;
                    if (camera.Contains(value) == false)
                    {
                        camera.Add(value);
                        maker.AddGroup(value, group.Key);
                    }
                    maker.AddPhoto(value, x.FilePath, x.POS);
                });
            }
            // Save2 writes the workbook to the path chosen in the dialog.
            maker.Save2(saveFileDialog.FileName);
            txtResult.Text = this.FindResource("generateCCBlockComplete") as string;
        }

        private void btnAddImage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Only the picked files are read, and the dialog lists *.JPG.
            openFileDialog.Filter = "(*.JPG)|*.JPG";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

            var newImages = openFileDialog.FileNames.Select(x => new ImageInfo(x)).ToList();
            AddImage(newImages);
        }

        private void btnAddDir_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FolderSelectDialog folderSelectDialog = new FolderSelectDialog();
            if (!folderSelectDialog.ShowDialog()) { return; }

            // Searches the chosen folder and all its subfolders for *.JPG.
            var newImages = System.IO.Directory.GetFiles(folderSelectDialog.FileName, "*.JPG", System.IO.SearchOption.AllDirectories).Select(x => new ImageInfo(x)).ToList();
            AddImage(newImages);
        }

        /// <summary>
        /// Clears the photos and their dewarp groups, but leaves the KML regions and the output
        /// folder as they are.
        /// </summary>
        private void btnClearImage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.images.Clear();

            this.groups.Clear();

            dgImage.ItemsSource = null;

            txtResult.Text = this.FindResource("imageCleared") as string;

            txtImageCount.Text = "0";
        }

        /// <summary>
        /// Reads the XMP tags of each new photo on a worker task, attaches a POSInfo, and files the
        /// photo under its dewarp group. It then appends to images only photos with a relative
        /// altitude above zero. count starts at the number already loaded, so progress reads as a
        /// running total: with 5 loaded and 3 new, it goes from 5/8 to 8/8.
        /// </summary>
        private void AddImage(List<ImageInfo> newImages)
        {
            var total = images.Count + newImages.Count;
            var count = images.Count;
            var excount = 0;
            var groundCount = 0;
            txtResult.Text = string.Format(this.FindResource("readImagePercent") as string, count, total);
            btnAddImage.IsEnabled = false;
            btnAddDir.IsEnabled = false;
            btnClearImage.IsEnabled = false;
            btnSelectOutputDir.IsEnabled = false;
            btnAddKML.IsEnabled = false;
            lvKML.IsEnabled = false;
            btnStartKMLProcess.IsEnabled = false;
            btnCreateCCBlock.IsEnabled = false;
            Task.Run(() =>
            {
                newImages.ForEach(x =>
                {
                    //转换为POS
                    // Only the first image in the JPEG is read. A photo with no XMP block, or one
                    // that cannot be read, is counted as lacking coordinates.
                    JpgXmp xmp;
                    try
                    {
                        xmp = JpgFile.LoadFile(x.FilePath).Images[0].Xmp;
                    }
                    catch
                    {
                        xmp = null;
                    }
                    if (xmp == null)
                    {
                        excount++; //没有坐标信息
                    }
                    else
                    {
                        try
                        {

                            // A missing or non-numeric tag makes double.Parse throw, so the photo
                            // is counted in excount; POS is assigned only after all seven values
                            // parse.
                            var pos = new POSInfo();
                            pos.Latitude = double.Parse(xmp.Get(JpgXmp.nsShare, "Lat"));
                            pos.Longitude = double.Parse(xmp.Get(JpgXmp.nsShare, "Lon"));
                            pos.AbsoluteAltitude = double.Parse(xmp.Get(JpgXmp.nsShare, "AbsAlt"));
                            pos.RelativeAltitude = double.Parse(xmp.Get(JpgXmp.nsShare, "RltAlt"));
                            pos.Pitch = double.Parse(xmp.Get(JpgXmp.nsShare, "Pitch"));
                            pos.Roll = double.Parse(xmp.Get(JpgXmp.nsShare, "Roll"));
                            pos.Yaw = double.Parse(xmp.Get(JpgXmp.nsShare, "Yaw"));
                            pos.HasIMU = true;
                            x.POS = pos;
                            // A relative altitude of exactly 0 counts as a ground photo; such
                            // photos still join groups but are dropped from images below.
                            if (pos.RelativeAltitude == 0)
                            {
                                groundCount++;
                            }

                            // An existing key matches when its ToString() equals the raw
                            // DewarpData text; otherwise a new group is opened.
                            var dewarpData = xmp.Get(JpgXmp.nsShare, "DewarpData");
                            if (groups.Any(y => y.Key.ToString() == dewarpData))
                            {
                                var dewarp = groups.Single(y => y.Key.ToString() == dewarpData).Key;
                                groups[dewarp].Add(x);
                            }
                            else
                            {
                                // The new key is built with CameraDirection.None and filled by
                                // Read. If Read throws, the photo already has its POS and is
                                // counted in excount, but it joins no group.
                                var dewarp = new DewarpInfo(CameraDirection.None);
                                dewarp.Read(dewarpData);
                                groups[dewarp] = new List<ImageInfo>();
                                groups[dewarp].Add(x);
                            }

                        }
                        catch
                        {
                            excount++; //没有坐标信息
                        }
                    }

                    // count moves on for every photo, whether it was readable or not.
                    count++;
                    GC.Collect();

                    Dispatcher.Invoke(() =>
                    {
                        txtResult.Text = string.Format(this.FindResource("readImagePercent") as string, count, total);
                    });
                });

                // images is appended only once, after the whole batch is read, and drops photos
                // without a POS or with a relative altitude of zero or below. The result shows
                // count, count minus excount and groundCount; with 5 loaded, 3 new and 1
                // unreadable, that gives 8 and 7.
                images.AddRange(newImages.Where(x => x.POS != null && x.POS.RelativeAltitude.GetValueOrDefault() > 0).ToList());
                Dispatcher.Invoke(() =>
                {
                    txtResult.Text = string.Format(this.FindResource("readImageResult") as string, count, count - excount, groundCount);
                    btnAddImage.IsEnabled = true;
                    btnAddDir.IsEnabled = true;
                    btnClearImage.IsEnabled = true;
                    btnSelectOutputDir.IsEnabled = true;
                    btnAddKML.IsEnabled = true;
                    lvKML.IsEnabled = true;
                    btnStartKMLProcess.IsEnabled = true;
                    btnCreateCCBlock.IsEnabled = true;
                    dgImage.ItemsSource = null;
                    dgImage.ItemsSource = images;
                    txtImageCount.Text = images.Count.ToString();
                });
                //filter
                if (filter.KMLList.Count > 0)
                {
                    // Runs only when regions exist; it is called from this worker thread and sends
                    // its own UI updates through the dispatcher.
                    KMLListChanged();
                }
            });
        }

        private void txtKMLDelta_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves focus to the add button, which raises LostFocus on the margin box, so
            // the regions are re-clipped; Handled stops the key from going further.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                btnAddKML.Focus();
            }
        }
    }
}
