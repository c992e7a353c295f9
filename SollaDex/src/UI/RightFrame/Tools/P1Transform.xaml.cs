/*
 * Lets the user gather every .jpg under a chosen folder, read each photo's EXIF size and focal
 * length plus position and attitude tags from its XMP, and export the results as a timestamped POS
 * text file and a BlockImport workbook. The add-folder handler fills lstImage and the grid. The
 * export handler reads the coordinate choice on the UI thread, then walks lstImage on a worker
 * task, setting each entry's Status and feeding one CCExcelMaker and one POS list. Both buttons
 * stay disabled from the start of an export until its finally block runs, so lstImage is not
 * replaced while the worker reads it. The worker updates the UI only through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using SollaDex.Device;
using SollaDex.POS;
using JpgTool;
using SollaDex.FlightTask;
using static SollaDex.Helper.EnumHelper;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// Interaction logic for P1Transform.xaml
    /// </summary>
    public partial class P1Transform : Page
    {
        private List<ImageFileViewModel> lstImage = new List<ImageFileViewModel>();
        private bool isWorking;
        private object objLock = new object();

        public P1Transform()
        {
            InitializeComponent();

            // The combo box holds exactly these two systems, and index 0 makes WGS84 the default
            // that btnRotate_Click passes to CCExcelMaker.Init.
            cboCoordinate.ItemsSource = new List<Coordinate>() { Coordinate.WGS84, Coordinate.CGCS2000};
            cboCoordinate.SelectedIndex = 0;
        }

        private void btnAddDir_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderSelectDialog();
     
            if (!dialog.ShowDialog())
                return;
            var folder = dialog.FileName;
            // The search is recursive, and the new list replaces any earlier selection rather than
            // adding to it. Each entry keeps the bare file name, which the export later splits to
            // get the photo id, and the full path used for loading.
            lstImage = Directory.GetFiles(folder, "*.jpg", SearchOption.AllDirectories).Select(x => new ImageFileViewModel { FileName = System.IO.Path.GetFileName(x), FilePath = x }).ToList();
            // Setting ItemsSource to null before assigning the new list makes the grid drop its
            // old rows and rebind.
            dgImages.ItemsSource = null;
            dgImages.ItemsSource = lstImage;
            txtMsg.Text = Config.Language == SollaDex.Language.English ? $"Find {lstImage.Count} images" : $"找到图片{lstImage.Count}张";
        }

        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            FolderSelectDialog dialog = new FolderSelectDialog();
            dialog.Title = Config.Language == SollaDex.Language.English ? "Choose the folder" : "选择保存文件夹";
            if (!dialog.ShowDialog())
                return;
            var dir = dialog.FileName;
            txtMsg.Text = Config.Language == SollaDex.Language.English ? $"Start photo processing" : $"开始处理照片";
            // Both buttons are disabled before the worker starts and are re-enabled only in the
            // finally block below, so a second export or a new folder choice cannot swap lstImage
            // during a run.
            btnAddDir.IsEnabled = false;
            btnRotate.IsEnabled = false;
            CCExcelMaker ccExcelMaker = new CCExcelMaker();
            // The coordinate choice is read and passed to Init here on the UI thread, because the
            // worker task cannot access cboCoordinate.
            ccExcelMaker.Init((Coordinate)cboCoordinate.SelectedItem);
            Task.Run(() =>
            {
                isWorking = true;
                // total is fixed at the start and is used only in the progress text.
                var total = lstImage.Count;
                var posList = new List<POSInfo>();
                var groupAdded = false;
                try
                {
     
                    var i = 0;
                    while (i < lstImage.Count)
                    {
                        // A full garbage collection is forced before each image is loaded.
                        GC.Collect();
                        try
                        {

                            var model = lstImage[i];
                            var jpg = JpgFile.LoadFile(model.FilePath);
                            var exif = jpg.Images[0].Exif;
                            // Width, height and focal length come from EXIF and go only into the
                            // DewarpInfo; the POS record takes its values from XMP.
                            var focalLength = exif.GetFocalLength();
                            var height = exif.GetExifHeight();
                            var width = exif.GetExifWidth();
                            // The sensor size is the same fixed value for every photo and is not
                            // read from the file.
                            var sensorSize = 35.9;
                            var xmp = jpg.Images[0].Xmp;
                            // Without XMP this image is marked as failed and the loop moves on to
                            // the next one.
                            if (xmp == null)
                            {
                                model.Status = "信息提取失败";
                                i++;
                                continue;
                            }
                            POSInfo pos = new POSInfo();
                            // The id is the last '_'-separated token of the name before the first
                            // dot. For example, "BRIREREL_20230101_0042.JPG" gives "0042" and Group 42.
                            // A token that is not numeric throws, and that image is skipped.
                            var idText = model.FileName.Split('.')[0].Split('_');
                            var id = idText[idText.Length - 1];
                            pos.Group = int.Parse(id);
                            // Group is parsed before padding, then the id is left-padded with "0"
                            // to at least five characters. For example, "0042" gives Id "00042"
                            // while Group stays 42, and ids of five or more characters are kept
                            // unchanged.
                            while (id.Length < 5)
                                id = 0 + id;
                            pos.Id = id;
                            // Every record is marked as a downward-facing camera with IMU data,
                            // whatever the XMP contains.
                            pos.Direction = CameraDirection.Down;
                            // Every tag is parsed with double.Parse and the invariant culture. A
                            // missing tag throws, and the photo is marked as failed by the catch.
                            pos.Latitude = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "GpsLatitude"), CultureInfo.InvariantCulture);
                            pos.Longitude = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "GpsLongitude"), CultureInfo.InvariantCulture);
                            pos.AbsoluteAltitude = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "AbsoluteAltitude"), CultureInfo.InvariantCulture);
                            pos.RelativeAltitude = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "RelativeAltitude"), CultureInfo.InvariantCulture);
                            pos.Pitch = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "GimbalPitchDegree"), CultureInfo.InvariantCulture);
                            pos.Roll = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "GimbalRollDegree"), CultureInfo.InvariantCulture);
                            pos.Yaw = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "GimbalYawDegree"), CultureInfo.InvariantCulture);
                            pos.RtkStdLon = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "RtkStdLon"), CultureInfo.InvariantCulture);
                            pos.RtkStdLat = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "RtkStdLat"), CultureInfo.InvariantCulture);
                            pos.RtkStdHgt = double.Parse(xmp.Get(JpgXmp.nsBrirerel, "RtkStdHgt"), CultureInfo.InvariantCulture);
                            pos.RtkFlag = int.Parse(xmp.Get(JpgXmp.nsBrirerel, "RtkFlag"));
                            pos.HasIMU = true;

                            // UTCAtExposure is split at 'T' into a date part and a time part. When
                            // the tag is empty, Date and Time keep their default values.
                            var time = xmp.Get(JpgXmp.nsBrirerel, "UTCAtExposure");
                            if (!string.IsNullOrEmpty(time))
                            {
                                var tiemText = time.Split('T');
                                pos.Date = DateTime.Parse(tiemText[0]);
                                pos.Time = TimeSpan.Parse(tiemText[1]);
                            }

                            var dewarpData = xmp.Get(JpgXmp.nsBrirerel, "DewarpData");
                            var dewarpInfo = new DewarpInfo();
                            dewarpInfo.ImageDimensions.Height = height;
                            dewarpInfo.ImageDimensions.Width = width;
                            dewarpInfo.FocalLength = focalLength;
                            dewarpInfo.SensorSize = sensorSize;
                            dewarpInfo.ReadBRIRERELString(dewarpData);
                            // Only one group is created, built from the camera data of the first
                            // image that reaches this point.
                            if (!groupAdded)
                            {
                            	ccExcelMaker.AddGroup("x", dewarpInfo);
                            	groupAdded = true;
                            }
                            // Every successful photo is attached to the group named "x", the same
                            // name given to AddGroup, and is also added to posList for the text
                            // export.
                            ccExcelMaker.AddPhoto("x", model.FilePath, pos);
                            
                            posList.Add(pos);
                            model.Status = "信息提取成功";
                            // The progress text shows the index before it is incremented, so with
                            // 120 images the first success reads "0/120".
                            Dispatcher.Invoke(() => txtMsg.Text = $"{i}/{total}");
                        }
                        catch (Exception ex)
                        {
                            // An exception while reading one photo marks only that entry as failed
                            // and logs its path. The loop still increments i and goes on.
                            lstImage[i].Status = "信息提取失败";
                            Log.Error("信息提取失败\r\n" + lstImage[i].FilePath + "\r\n" + ex.Message);
                        }
                        i++;
                    }

                    try
                    {
                        // The name carries the local time to the second. If a file with that name
                        // already exists, the export stops here and nothing is written.
                        var posName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".txt";
                        var posFile = System.IO.Path.Combine(dir, posName);
                        if (File.Exists(posFile))
                        {
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                txtMsg.Text = Config.Language == SollaDex.Language.English ? "POS file already exists" : "POS文件已存在";
                            }));
                            return;
                        }
                        string msg;
                        // A failed POS save is logged and shown, but the workbook is still built
                        // afterwards.
                        if (!POSManager.SaveQXPOSToFile(posList, posFile, out msg))
                        {
                            Log.Error("POS导出失败\r\n" + msg);
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                txtMsg.Text = "POS导出失败\r\n" + msg;
                            }));
                        }

                        // The workbook name gets its own timestamp, taken separately from the POS
                        // file's.
                        var ss = string.Format("BlockImport_{0:yyyy_MM_dd_HH_mm_ss}.xlsx", DateTime.Now);
                        var file2 = System.IO.Path.Combine(dir, ss);
                        // Returning here, or in the POS check above, still re-enables both
                        // buttons in the finally block.
                        if (File.Exists(file2))
                        {
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                txtMsg.Text = Config.Language == SollaDex.Language.English ? "CC file already exist" : "CC文件已存在";
                            }));
                            return;
                        }
                        // Save2 writes the single group and every photo that the loop added.
                        ccExcelMaker.Save2(file2);
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            txtMsg.Text = Config.Language == SollaDex.Language.English ? "The data conversion was successful" : "数据转换成功";
                        }));
                    }
                    catch (Exception)
                    {
                        // Any exception while saving either file is logged with a fixed message
                        // only, without its details.
                        Log.Error("P1:生成CC失败");
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            txtMsg.Text = Config.Language == SollaDex.Language.English ? "p1:Failed to generate CC file" : "P1:生成CC失败";
                        }));
                    }
                    finally
                    {
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            btnAddDir.IsEnabled = true;
                            btnRotate.IsEnabled = true;
                        }));
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collapsing the page hides the tool without navigating away.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
