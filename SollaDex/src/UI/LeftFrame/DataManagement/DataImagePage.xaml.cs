/*
 * Code-behind for a page that loads JPG photos, reads each photo's position and attitude from its
 * XMP data, and groups the photos by the ShareData text in that data. Loaded photos are kept in
 * images and their groups in groups. KML regions in filter, clipped by the margin typed in
 * txtKMLDelta, decide which photos lie inside. KMLListChanged recounts inside, outside and
 * position-less photos when the regions, the margin or the photos change. The start action copies
 * or moves the inside photos to the output folder and then clears all state, and the block action
 * writes the groups to an .xlsx file through CCExcelMaker. Reading, counting and file work run on
 * worker threads, reach the controls only through Dispatcher.Invoke, and keep buttons disabled
 * meanwhile.
 */
using JpgTool;
using Microsoft.Win32;
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.Helper;
using SollaDex.KML;
using SollaDex.Imaging;
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using SollaDex.Common;
using SollaDex.UI.Control;

namespace SollaDex.UI.LeftFrame.DataManagement
{
    /// <summary>
    /// DataImagePage.xaml 的交互逻辑
    /// </summary>
    public partial class DataImagePage : Page
    {
        /// <summary>
        /// Holds the loaded KML regions and decides, through CheckInKML, whether a photo's POS lies
        /// inside them; ResetKML is called on it after a finished run.
        /// </summary>
        KMLFilter filter = new KMLFilter();
        /// <summary>
        /// Photos grouped by the DewarpInfo read from their ShareData text; unlike images, it also
        /// holds photos whose relative altitude is zero or below, so the block file includes them.
        /// </summary>
        Dictionary<DewarpInfo, List<ImageInfo>> groups = new Dictionary<DewarpInfo, List<ImageInfo>>();
        /// <summary>
        /// Photos kept for listing, KML counting and output: only those with a POS and a relative
        /// altitude above zero, as AddImage filters them.
        /// </summary>
        List<ImageInfo> images = new List<ImageInfo>();

        public DataImagePage()
        {
            InitializeComponent();

            // The order here sets the default: index 0 selects WGS84, and the chosen value is
            // passed to CCExcelMaker.Init when a block file is made.
            cboCoordinate.ItemsSource = new List<EnumHelper.Coordinate> { EnumHelper.Coordinate.WGS84, EnumHelper.Coordinate.CGCS2000 };
            cboCoordinate.SelectedIndex = 0;
        }

        private void btnSelectOutputDir_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderSelectDialog
            {
                Title = (string)this.FindResource("selectFolder"),
            };
            if (!(bool)dialog.ShowDialog()) { return; }

            var outdir = dialog.FileName;
            this.txtOutputDir.Text = outdir;
        }

        private void KMLListChanged()
        {
            // With no regions there is nothing to count against, so only a notice is shown; Invoke
            // is used because AddImage calls this method from a worker thread.
            if (filter.KMLList.Count == 0)
            {
                this.Dispatcher.Invoke(() => this.txtResult.Text = (string)this.FindResource("notUseKML"));
                return;
            }

            // pos is a lazy query over images, so Count and Max below each walk the list again;
            // since AddImage adds only photos with a positive relative altitude, this check fails
            // when no photo has been added.
            var pos = this.images
                .Where(x => x.POS != null)
                .Select(x => x.POS);
            if (pos.Count(y => y.RelativeAltitude != null) == 0)
            {
                this.Dispatcher.Invoke(() => this.txtResult.Text = (string)this.FindResource("notValidPOS"));
                return;
            }
            var maxRelAlt = pos.Max(y => y.RelativeAltitude ?? 0);

            int total = images.Count;
            int nopos = 0;
            int ignore = 0;
            int remain = 0;
            // The counting runs on a worker and is not awaited, so the caller returns before the
            // text changes. Each photo lands in exactly one of nopos, remain or ignore: 120
            // photos, none without POS and 80 inside, show 120, 120, 40, 80.
            Task.Run(() =>
            {
                images.ForEach(x =>
                {
                    if (x.POS == null)
                    {
                        nopos++;
                    }
                    else if (filter.CheckInKML(x.POS))
                    {
                        remain++;
                    }
                    else
                    {
                        ignore++;
                    }
                });

                this.Dispatcher.Invoke(() =>
                {
                    txtResult.Text = string.Format((string)this.FindResource("importPhotoDetail"), total, total - nopos, ignore, remain);
                });
            });
        }

        private void txtKMLDelta_LostFocus(object sender, RoutedEventArgs e)
        {
            // A margin that is not a number is reset to 0, both in the box and for clipping, so
            // the box holds a number again.
            if (!double.TryParse(this.txtKMLDelta.Text, out var delta))
            {
                this.txtKMLDelta.Text = "0";
                delta = 0;
            }
            // Every loaded region is clipped again with the new margin; Clip errors are discarded
            // here, whereas btnAddKML_Click reports them.
            filter.KMLList.ForEach(x => x.Clip(delta, out var _));

            KMLListChanged();
        }

        private void btnAddKML_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = (string)this.FindResource("selectKmlFile"),
                Filter = "(*.kml)|*.kml",
                Multiselect = true
            };
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

            // New regions get the same margin that txtKMLDelta_LostFocus applies to existing ones;
            // double.Parse needs the box to hold a number.
            var delta = double.Parse(this.txtKMLDelta.Text);
            foreach (var f in openFileDialog.FileNames)
            {
                var kml = new KMLRegion();
                // A file that fails to read or clip is reported with its error and left out, and
                // the remaining files are still processed.
                if (kml.ReadFile(f, out var err))
                {
                    if (kml.Clip(delta, out err))
                    {
                        filter.KMLList.Add(kml);
                    }
                    else
                    {
                        MyMessageBox.Show(err, (string)this.FindResource("error"));
                    }
                }
                else
                {
                    MyMessageBox.Show(err, (string)this.FindResource("error"));
                }
            }
            // List<T> raises no change notifications, so the source is cleared and set again to
            // make the list redraw.
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = filter.KMLList;
            KMLListChanged();
        }

        private void lblDeleteKML_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each row's delete label has that row's KMLRegion as its DataContext, which
            // identifies the region to remove.
            var kmlfile = (sender as System.Windows.Controls.Label).DataContext as KMLRegion;
            filter.KMLList.Remove(kmlfile);
            lvKML.ItemsSource = null;
            lvKML.ItemsSource = filter.KMLList;
            KMLListChanged();
        }

        private async void btnStartKMLProcess_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtOutputDir.Text))
            {
                MyMessageBox.Show((string)this.FindResource("selectOutputDirFirst"), "提示"); ;
                return;
            }
            if (filter.KMLList.Count == 0)
            {
                MyMessageBox.Show((string)this.FindResource("addKmlFileFirst"), "提示");
                return;
            }

            // Same position check as in KMLListChanged, made before any control is disabled, so an
            // early return leaves the page usable.
            var pos = this.images
                .Where(x => x.POS != null)
                .Select(x => x.POS);
            if (pos.Count(y => y.RelativeAltitude != null) == 0)
            {
                this.txtResult.Text = (string)this.FindResource("notValidPOS");
                return;
            }
            var maxRelAlt = pos.Max(y => y.RelativeAltitude ?? 0);

            // Controls that add photos or regions, or start another output, are disabled because
            // the worker below walks images and filter; the finally block enables them again.
            this.btnAddImage.IsEnabled = false;
            this.btnAddDir.IsEnabled = false;
            this.btnClearImage.IsEnabled = false;
            this.btnSelectOutputDir.IsEnabled = false;
            this.btnAddKML.IsEnabled = false;
            this.lvKML.IsEnabled = false;
            this.btnStartKMLProcess.IsEnabled = false;
            this.btnCreateCCBlock.IsEnabled = false;

            int total = images.Count;
            int count = 0;
            // The output folder and the copy choice are read here on the UI thread, because the
            // worker must not touch the controls.
            var dirOutput = txtOutputDir.Text;
            if (!System.IO.Directory.Exists(dirOutput)) { System.IO.Directory.CreateDirectory(dirOutput); }
            var isCopy = this.rdoCopy.IsChecked == true;
            this.txtResult.Text = string.Format((string)this.FindResource("processPercent"), count, total);
            await Task.Run(() =>
            {
                try
                {
                    // Photos without a POS or outside every region are skipped but still counted,
                    // so progress ends at total when no error occurs.
                    foreach (var image in this.images)
                    {
                        if (image.POS != null)
                        {
                            if (filter.CheckInKML(image.POS))
                            {
                                var oriName = image.FileName;
                                var path = System.IO.Path.Combine(dirOutput, oriName);
                                var index = 1;
                                // Avoids overwriting a photo with the same name by trying name(2),
                                // name(3) and so on. For example, with BRIREREL_0001.JPG already
                                // present the photo becomes BRIREREL_0001(2).JPG.
                                while (System.IO.File.Exists(path))
                                {
                                    index += 1;
                                    var suffix = System.IO.Path.GetExtension(path);
                                    var fileName = string.Format("{0}({1}){2}", System.IO.Path.GetFileNameWithoutExtension(oriName), index, suffix);
                                    path = System.IO.Path.Combine(dirOutput, fileName);
                                }
                                // Copy leaves the source in place and move takes it out of its
                                // folder; either way the target is the unique path found above.
                                if (isCopy)
                                {
                                    System.IO.File.Copy(image.FilePath, path, true);
                                }
                                else
                                {
                                    if (System.IO.File.Exists(path))
                                    {
                                        System.IO.File.Delete(path);
                                    }
                                    System.IO.File.Move(image.FilePath, path);
                                }
                            }
                        }
                        count++;
                        this.Dispatcher.Invoke(() =>
                        {
                            this.txtResult.Text = string.Format((string)this.FindResource("processPercent"), count, total);
                        });
                    }

                    // After a full run the page resets regions, groups, photos, the grid, the KML
                    // list and the output folder, so the next run starts from nothing.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.txtResult.Text = (string)this.FindResource("processComplete");
                        MyMessageBox.Show((string)this.FindResource("processComplete"), "提示");
                        this.filter.ResetKML();
                        this.groups.Clear();
                        this.images.Clear();
                        this.dgImage.ItemsSource = null;
                        this.lvKML.ItemsSource = null;
                        this.txtImageCount.Text = "0";
                        this.txtOutputDir.Text = "";
                    });
                }
                catch (Exception ex)
                {
                    // An exception stops the loop at the failing photo; files already copied or
                    // moved stay where they are, and the page state is not cleared.
                    this.Dispatcher.Invoke(() => MyMessageBox.Show(ex.Message, (string)this.FindResource("exception")));
                }
                finally
                {
                    // Runs whether the run succeeded or threw, so the controls disabled before the
                    // run are enabled again.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.btnAddImage.IsEnabled = true;
                        this.btnAddDir.IsEnabled = true;
                        this.btnClearImage.IsEnabled = true;
                        this.btnSelectOutputDir.IsEnabled = true;
                        this.btnAddKML.IsEnabled = true;
                        this.lvKML.IsEnabled = true;
                        this.btnStartKMLProcess.IsEnabled = true;
                        this.btnCreateCCBlock.IsEnabled = true;
                    });
                }
            });
        }

        private void btnCreateCCBlock_Click(object sender, RoutedEventArgs e)
        {
            // The default file name is stamped with the current local time down to the second.
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Title = (string)this.FindResource("selectSavePath"),
                FileName = string.Format("BlockImport_{0:yyyy_MM_dd_HH_mm_ss}.xlsx", DateTime.Now),
                Filter = "(*.xlsx)|*.xlsx"
            };
            if (!(saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)) { return; }

            var maker = new CCExcelMaker();
            // The coordinate system picked in cboCoordinate is handed to the maker before any
            // group is added.
            maker.Init((EnumHelper.Coordinate)this.cboCoordinate.SelectedItem);
            for (int i = 0; i < this.groups.Count; i++)
            {
                // Groups are written in the dictionary's enumeration order, and groups.ToList() is
                // rebuilt on each pass.
                var pair = this.groups.ToList()[i];
                // camera is per group, so a camera name seen in two groups gets AddGroup once with
                // each group's DewarpInfo.
                var camera = new List<string>();
                pair.Value.ForEach(x =>
                {
                    // The camera name is the first run of letters anywhere in the original name:
                    // ABC_0001.JPG gives ABC, 0001_XY.JPG gives XY, and a name with no letters
                    // gives an empty string.
                    var reg = new Regex("[a-zA-Z]+");
                    var cameraName = reg.Match(x.OriginName).Value;
                    if (!camera.Contains(cameraName))
                    {
                        camera.Add(cameraName);
                        // A camera group is registered the first time its name appears in this
                        // DewarpInfo group, before its first photo is added.
                        maker.AddGroup(cameraName, pair.Key);
                    }
                    maker.AddPhoto(cameraName, x.FilePath, x.POS);
                });
            }

            // The file is written only after every group and photo has been added.
            maker.Save2(saveFileDialog.FileName);
            this.txtResult.Text = (string)this.FindResource("generateCCBlockComplete");
        }

        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "(*.JPG)|*.JPG",
                Multiselect = true
            };
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

            // AddImage then reads each file's XMP to fill in its POS and group.
            var newImages = openFileDialog.FileNames.Select(x => new ImageInfo(x)).ToList();
            this.AddImage(newImages);
        }

        private void btnAddDir_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderSelectDialog();
            if (!(bool)dialog.ShowDialog()) { return; }

            // Searches the chosen folder and all of its subfolders.
            var newImages = Directory.GetFiles(dialog.FileName, "*.JPG", System.IO.SearchOption.AllDirectories)
                .Select(x => new ImageInfo(x)).ToList();
            this.AddImage(newImages);
        }

        private void btnClearImage_Click(object sender, RoutedEventArgs e)
        {
            // Photos and groups are cleared, but the KML regions and the output folder are kept.
            this.images.Clear();
            this.groups.Clear();
            this.dgImage.ItemsSource = null;
            this.txtResult.Text = (string)this.FindResource("imageCleared");
            this.txtImageCount.Text = "0";
        }

        private void AddImage(List<ImageInfo> newImages)
        {
            // Progress continues from the photos already loaded: with 100 loaded and 50 new, it
            // starts at 100/150 and ends at 150/150.
            int total = this.images.Count + newImages.Count;
            int count = this.images.Count;
            int excount = 0;
            int groundCount = 0;

            this.txtResult.Text = string.Format((string)this.FindResource("readImagePercent"), count, total);
            // Both output actions, and adding or clearing photos, stay disabled while photos are
            // read, because they walk or change images and groups, which the worker is still changing.
            this.btnCreateCCBlock.IsEnabled = false;
            this.btnStartKMLProcess.IsEnabled = false;
            this.btnAddImage.IsEnabled = false;
            this.btnAddDir.IsEnabled = false;
            this.btnClearImage.IsEnabled = false;

            // Reading runs on a worker that is not awaited; the handler returns at once, and the
            // controls come back in the final Invoke.
            Task.Run(() =>
            {
                newImages.ForEach(x =>
                {
                    try
                    {
                        // Only the first image in the JPG file is read. A file without XMP counts
                        // as failed, and a missing or non-numeric field makes double.Parse throw,
                        // which the catch below logs and also counts as failed.
                        var xmp = JpgFile.LoadFile(x.FilePath).Images[0].Xmp;
                        if (xmp == null) { excount++; }
                        else
                        {
                            var pos = new POS.POSInfo();
                            pos.Latitude = double.Parse(xmp.Get(JpgTool.JpgXmp.nsShare, "Lat"));
                            pos.Longitude = double.Parse(xmp.Get(JpgTool.JpgXmp.nsShare, "Lon"));
                            pos.AbsoluteAltitude = double.Parse(xmp.Get(JpgTool.JpgXmp.nsShare, "AbsAlt"));
                            pos.RelativeAltitude = double.Parse(xmp.Get(JpgTool.JpgXmp.nsShare, "RltAlt"));
                            pos.Pitch = double.Parse(xmp.Get(JpgTool.JpgXmp.nsShare, "Pitch"));
                            pos.Roll = double.Parse(xmp.Get(JpgTool.JpgXmp.nsShare, "Roll"));
                            pos.Yaw = double.Parse(xmp.Get(JpgTool.JpgXmp.nsShare, "Yaw"));
                            pos.HasIMU = true;
                            // The POS is set only after all seven fields parse, so a photo with
                            // any bad field is not given this POS.
                            x.POS = pos;
                            // A relative altitude of zero marks a ground photo: it is counted here
                            // and left out of images at the end, though it is still grouped.
                            if (pos.RelativeAltitude == 0)
                            {
                                groundCount++;
                            }

                            var dewarpData = xmp.Get(JpgTool.JpgXmp.nsShare, "ShareData");
                            // A photo joins an existing group when that key's ToString() equals
                            // the raw ShareData text; otherwise the text is read into a new
                            // DewarpInfo that becomes a new key.
                            if (this.groups.Any(y => y.Key.ToString() == dewarpData))
                            {
                                var key = groups.Single(y => y.Key.ToString() == dewarpData).Key;
                                groups[key].Add(x);
                            }
                            else
                            {
                                var dewarpInfo = new DewarpInfo(CameraDirection.None);
                                dewarpInfo.Read(dewarpData);
                                this.groups[dewarpInfo] = new List<ImageInfo>();
                                this.groups[dewarpInfo].Add(x);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("AddImage error, path=" + x.FilePath + "\n" + ex.Message + "\n" + ex.StackTrace);
                        excount++;
                    }

                    // count also includes failed photos, so progress advances once per file.
                    count++;
                    GC.Collect();

                    this.Dispatcher.Invoke(() =>
                    {
                        this.txtResult.Text = string.Format((string)this.FindResource("readImagePercent"), count, total);
                    });
                });

                // Keeps only photos with a POS and a relative altitude above zero, where a missing
                // value counts as 0; it runs on the worker after all reads and before the grid is
                // rebound.
                this.images.AddRange(newImages.Where(x => x.POS != null && x.POS.RelativeAltitude.GetValueOrDefault() > 0).ToList());

                this.Dispatcher.Invoke(() =>
                {
                    // count - excount counts readable photos, earlier loads included: 100 loaded
                    // plus 50 new, with 2 failures and 3 at ground level, shows 150, 148, 3.
                    this.txtResult.Text = string.Format((string)this.FindResource("readImageResult"), count, count - excount, groundCount);
                    this.btnAddImage.IsEnabled = true;
                    this.btnAddDir.IsEnabled = true;
                    this.btnClearImage.IsEnabled = true;
                    this.btnSelectOutputDir.IsEnabled = true;
                    this.btnAddKML.IsEnabled = true;
                    this.lvKML.IsEnabled = true;
                    this.btnStartKMLProcess.IsEnabled = true;
                    this.btnCreateCCBlock.IsEnabled = true;
                    this.dgImage.ItemsSource = null;
                    this.dgImage.ItemsSource = this.images;
                    this.txtImageCount.Text = this.images.Count.ToString();
                });

                // Counts are refreshed only when regions are loaded, and this call comes from the
                // worker, which is why KMLListChanged posts its text through the dispatcher.
                if (filter.KMLList.Count != 0)
                {
                    KMLListChanged();
                }
            });
        }

        private void txtKMLDelta_KeyDown(object sender, KeyEventArgs e)
        {
            // Return moves focus to the add-region button, so the box loses focus and the typed
            // margin is applied; marking the key handled stops it from going further.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.btnAddKML.Focus();
            }
        }
    }
}
