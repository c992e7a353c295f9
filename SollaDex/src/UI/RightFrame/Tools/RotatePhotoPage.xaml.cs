/*
 * Rotates the JPEG photos found under a chosen folder in place, either by a fixed turn the user
 * picks or by applying each photo's EXIF Orientation tag. The folder scan fills a list of view
 * models shown in the grid. Each batch handler walks that list on a background thread, writes each
 * file back, sets the row's Status and posts progress to the UI through the dispatcher. The
 * isWorking flag keeps a second batch from starting and blocks navigating back while one runs. The
 * fixed turn goes through JpgTool, falling back to GDI+ when that throws, while the orientation
 * handlers share RotateEachImage, which re-encodes at JPEG quality 95 and resets the tag to 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.UI.Control;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// RotatePhotoPage.xaml 的交互逻辑
    /// </summary>
    public partial class RotatePhotoPage : Page
    {
        /// <summary>
        /// EXIF tag 0x0112 (Orientation); the value 1 means the stored pixels are already upright,
        /// and values 2 to 8 ask a viewer to turn or mirror them.
        /// </summary>
        private const int OrientationPropertyId = 274;

        public RotatePhotoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Navigating back is refused while a batch is running.
        /// </summary>
        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isWorking)
            {
                MyMessageBox.Show("当前不能返回", "提示");
                return;
            }
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// The photos the batch handlers work through; the folder handler replaces the whole list
        /// on each scan.
        /// </summary>
        private List<ImageFileViewModel> lstImage = new List<ImageFileViewModel>();

        /// <summary>
        /// Scans the chosen folder and all its subfolders for .jpg files, replacing the list and
        /// rebinding the grid; cancelling the dialog leaves the current list unchanged.
        /// </summary>
        private void btnAddDir_Click(object sender, RoutedEventArgs e)
        {

            FolderSelectDialog fsd = new FolderSelectDialog();
            if (!fsd.ShowDialog()) return;

            string path = fsd.FileName;

            lstImage = Directory.GetFiles(path, "*.jpg", SearchOption.AllDirectories).Select(x => new ImageFileViewModel
                {
                    FileName = Path.GetFileName(x),
                    FilePath = x,
                }).ToList();

            dgImages.ItemsSource = null;
            dgImages.ItemsSource = lstImage;

            // The photo count is shown in English or Chinese, following the configured language.
            txtMsg.Text = Config.Language == SollaDex.Language.English ?
                string.Format("Find {0} images", lstImage.Count) :
                string.Format("找到图片{0}张", lstImage.Count);
        }

        /// <summary>
        /// Set when a batch starts and cleared when it ends; while it is set, further batch clicks
        /// return at once and navigating back is refused.
        /// </summary>
        private bool isWorking = false;

        /// <summary>
        /// Held around the GDI+ fallback so only one fallback decode and re-encode runs at a time.
        /// </summary>
        private object objLock = new object();

        #region 00度偏直北的方向拍摄
        /// <summary>
        /// These three buttons differ only in rType: 270, 90 or None (upright).
        /// </summary>
        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            RotateImg(JpgTool.RotateType.Rotate270);
        }

        private void btnrotatePictureCorrecting_Click(object sender, RoutedEventArgs e)
        {
            RotateImg(JpgTool.RotateType.Rotate90);
        }

        private void btnRotatePositive_Click(object sender, RoutedEventArgs e)
        {
            RotateImg(JpgTool.RotateType.None);
        }

        /// <summary>
        /// Every caller passes rType explicitly, so the default value is not used by the buttons on
        /// this page.
        /// </summary>
        private void RotateImg(JpgTool.RotateType rType = JpgTool.RotateType.Rotate90)
        {
            if (isWorking) return;
            isWorking = true;
            txtMsg.Text = "开始旋转照片";
            btnAddDir.IsEnabled = false;
            btnRotate.IsEnabled = false;
            btnRotatePositive.IsEnabled = false;
            // The background task is not awaited, so this method returns at once; the end of the
            // run reaches the UI only through the dispatcher calls inside.
            Task.Run(new Action(() =>
                {
                    isWorking = true;
                    int rotated = 0;
                    int total = lstImage.Count;
                    try
                    {
                        foreach (var viewModel in lstImage)
                        {
                            GC.Collect();
                            try
                            {
                                // The JpgTool rotation is tried first, and its result is saved
                                // over the same path.
                                JpgTool.JpgFile.LoadFile(viewModel.FilePath).RotateImage(rType).Save(viewModel.FilePath);
                            }
                            catch (Exception)
                            {
                                // When JpgTool throws, the photo is decoded with GDI+, turned as
                                // rType asks and re-encoded at JPEG quality 95 over the original
                                // file.
                                var imgBytes= new byte[0];
                                lock (objLock)
                                {
                                    // The bytes are read into memory first, so the Bitmap does not
                                    // hold the file open and the same path can be overwritten
                                    // below.
                                    using (var bitmap = new Bitmap(new MemoryStream(System.IO.File.ReadAllBytes(viewModel.FilePath))))
                                    {
                                        // Rotate90, Rotate270 and Rotate180 map to the matching
                                        // GDI+ turns; any other value, including None, leaves the
                                        // pixels unturned, so the file is only re-encoded.
                                        bitmap.RotateFlip(rType == JpgTool.RotateType.Rotate90 ? RotateFlipType.Rotate90FlipNone
                                            : rType == JpgTool.RotateType.Rotate270 ? RotateFlipType.Rotate270FlipNone
                                            : rType == JpgTool.RotateType.Rotate180 ? RotateFlipType.Rotate180FlipNone : RotateFlipType.RotateNoneFlipNone);
                                        using (var bitmapCopy = JpgTool.JpgFile.CopyBitmap(bitmap))
                                        {
                                            using (var ms = new MemoryStream())
                                            {
                                                // Get an ImageCodecInfo object that represents the JPEG codec.
                                                ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageEncoders().Single(x => x.MimeType == "image/jpeg");

                                                // Create an Encoder object for the Quality parameter.
                                                System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Quality;

                                                // Create an EncoderParameters object. 
                                                EncoderParameters encoderParameters = new EncoderParameters(1);

                                                // Save the bitmap as a JPEG file with quality level 95. 
                                                EncoderParameter encoderParameter = new EncoderParameter(encoder, 95L);
                                                encoderParameters.Param[0] = encoderParameter;

                                                bitmapCopy.Save(ms, imageCodecInfo, encoderParameters);
                                                imgBytes = new byte[ms.Length];
                                                ms.Position = 0;
                                                ms.Read(imgBytes, 0, imgBytes.Length);

                                                // FileMode.Create truncates the original, so the
                                                // file is replaced by the new JPEG bytes.
                                                using (var file = new System.IO.FileStream(viewModel.FilePath, FileMode.Create, System.IO.FileAccess.Write))
                                                {
                                                    file.Write(imgBytes, 0, imgBytes.Length);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Status raises PropertyChanged, so the grid row shows the new text.
                            viewModel.Status = (Config.Language == SollaDex.Language.Chinese) ? "已旋转" : "Rotated";
                            GC.Collect();
                             // The counter counts every photo handled, so the text reads n/total,
                             // e.g. "3/10" after the third of ten.
                             this.Dispatcher.Invoke(() => txtMsg.Text = string.Format("{0}/{1}",
                                 ++rotated,
                                 total));
                        }

                        // Reached only when every photo was handled without an uncaught exception.
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                btnAddDir.IsEnabled = true;
                                btnRotate.IsEnabled = true;
                                btnRotatePositive.IsEnabled = true;
                                btnRotatePositive.IsEnabled = true;
                                txtMsg.Text = (Config.Language == SollaDex.Language.Chinese) ? "完成" : "Finish";
                            }));
                    }
                    catch (Exception ex)
                    {
                        // An exception escaping the GDI+ fallback lands here: the remaining photos
                        // are skipped, the error text is shown and the status reads Failed.
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(ex.ToString());
                                btnAddDir.IsEnabled = true;
                                btnRotate.IsEnabled = true;
                                btnRotatePositive.IsEnabled = true;
                                txtMsg.Text = (Config.Language == SollaDex.Language.Chinese) ? "失败" : "Failed";
                            }));
                    }
                    finally
                    {
                        // Cleared in all cases, so a failed run does not lock the page.
                        isWorking = false;
                    }
                }));
        }
        #endregion

        #region 偏重北方向拍摄
        /// <summary>
        /// Applies each photo's EXIF orientation to its pixels and resets the tag. Unlike the
        /// fixed-turn batch, a failing photo is marked Exception and the loop moves on to the next
        /// one.
        /// </summary>
        private async void btnRotateImageAuto_Click(object sender, RoutedEventArgs e)
        {
            if (isWorking) return;
            isWorking = true;
            txtMsg.Text = (Config.Language == SollaDex.Language.Chinese) ? "开始旋转照片" : "Start rotating the photo";
            btnAddDir.IsEnabled = false;
            btnRotate.IsEnabled = false;
            btnRotatePositive.IsEnabled = false;
            await Task.Run(() =>
            {
                isWorking = true;
                int rotated = 0;
                int total = lstImage.Count;
                foreach (var viewModel in lstImage)
                {
                    try
                    {
                        // The counter grows only for photos actually rewritten, so after a folder
                        // of ten with four untagged photos the text ends at "6/10".
                        if (RotateEachImage(viewModel.FilePath, true))
                        {
                            viewModel.Status = (Config.Language == SollaDex.Language.Chinese) ? "已旋转" : "Rotated";
                            this.Dispatcher.Invoke(() => txtMsg.Text = string.Format("{0}/{1}",
                                ++rotated,
                                total));
                        }
                        else
                        {
                            viewModel.Status = (Config.Language == SollaDex.Language.Chinese) ? "跳过处理" : "Skip";
                        }
                    }
                    catch (Exception ex)
                    {
                        viewModel.Status = (Config.Language == SollaDex.Language.Chinese) ? "旋转异常" : "Exception";
                        Log.Error(viewModel.FilePath + " 旋转异常，跳过处理, " + ex.Message + ", " + ex.StackTrace);
                    }
                }

                this.Dispatcher.Invoke(new Action(() =>
                    {
                        btnAddDir.IsEnabled = true;
                        btnRotate.IsEnabled = true;
                        btnRotatePositive.IsEnabled = true;
                        btnRotatePositive.IsEnabled = true;
                        txtMsg.Text = (Config.Language == SollaDex.Language.Chinese) ? "完成" : "Finish";
                    }));
                isWorking = false;
            });
        }

        /// <summary>
        /// Returns true after rewriting the file with its Orientation tag set to 1, or false when
        /// the tag is missing or already 1. When rotateImg is true the pixels are first turned and
        /// mirrored as the tag asks; when false, only the tag changes. Any exception is logged and
        /// rethrown to the caller.
        /// </summary>
        private bool RotateEachImage(string filePath, bool rotateImg)
        {
            try
            {
                using (Bitmap img = new Bitmap(filePath))
                {

                #region  jpeg中的flag

                // Both the tag's presence and a value other than 1 are required; all other photos
                // are not opened for writing.
                if (img.PropertyIdList.Contains(OrientationPropertyId) && BitConverter.ToInt16(img.GetPropertyItem(OrientationPropertyId).Value, 0) != 1)
                {
                    PropertyItem item = img.GetPropertyItem(OrientationPropertyId);

                    // Get orientation index.
                    int orientation_index = BitConverter.ToInt16(item.Value, 0) - 1;

                    if (rotateImg)
                    {
                        // Bit 0x04 (tag values 5 to 8) transposes the image: a clockwise quarter
                        // turn followed by a horizontal flip.
                        if ((orientation_index & 0x04) != 0)
                            img.RotateFlip(RotateFlipType.Rotate90FlipX);

                        // Bit 0x02 (tag values 3, 4, 7, 8) adds a half turn. Tag 3 gives index 2,
                        // which sets only this bit, so the photo is just turned 180 degrees.
                        if ((orientation_index & 0x02) != 0)
                            img.RotateFlip(RotateFlipType.Rotate180FlipNone);

                        // Bit 0x01 (even tag values) adds a horizontal flip. Tag 6 gives index 5,
                        // setting 0x04 and 0x01: the second flip cancels the first, leaving a net
                        // quarter turn clockwise.
                        if ((orientation_index & 0x01) != 0)
                            img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    }
                    // The tag is rewritten as 1, so viewers no longer turn the saved pixels a
                    // second time.
                    byte[] newPropVal = BitConverter.GetBytes((Int16)1);
                    item.Value = newPropVal;
                    img.SetPropertyItem(item);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        ImageCodecInfo jpgEncoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

                        // Create an Encoder object based on the GUID

                        // for the Quality parameter category.
                        System.Drawing.Imaging.Encoder myEncoder =
                            System.Drawing.Imaging.Encoder.Quality;

                        // Create an EncoderParameters object.
                        // An EncoderParameters object has an array of EncoderParameter
                        // objects. In this case, there is only one
                        // EncoderParameter object in the array.
                        EncoderParameters myEncoderParameters = new EncoderParameters(1);

                        // Save the bitmap as a JPEG file with quality level 95.
                        EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 95L);
                        myEncoderParameters.Param[0] = myEncoderParameter;
                        img.Save(ms, jpgEncoder, myEncoderParameters);

                        // The Bitmap was opened from the path and holds the file open, so it is
                        // released before the same path is opened for writing.
                        img.Dispose();
                        using (var file = new System.IO.FileStream(filePath, FileMode.Create, System.IO.FileAccess.Write))
                        {
                            var bytes = ms.ToArray();
                            file.Write(bytes, 0, bytes.Length);
                        }
                    }

                    return true;
                }
                else
                {
                    // With no orientation tag, or one already at 1, the file is left as it is, and the caller shows
                    // Skip.
                    return false;
                }
                #endregion
                }
            }
            catch (Exception ex)
            {
                Log.Error(filePath + " 旋转异常，跳过处理, " + ex.Message + ", " + ex.StackTrace);
                // Rethrown so the calling loop marks this photo Exception and goes on to the next.
                throw;
            }
        }

        /// <summary>
        /// Returns the first installed encoder whose format GUID matches, or null when none does.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {

            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
        #endregion 

        /// <summary>
        /// Resets the Orientation tag to 1 without turning any pixels, so each photo then displays
        /// the way its pixels are stored. Counting, skipping and per-photo error handling are the
        /// same as in the automatic batch.
        /// </summary>
        private async void btnCameraRotateCorrect_Click(object sender, RoutedEventArgs e)
        {
            if (isWorking) return;
            isWorking = true;
            txtMsg.Text = (Config.Language == SollaDex.Language.Chinese) ? "开始旋转照片" : "Start rotating the photo";
            btnAddDir.IsEnabled = false;
            btnRotate.IsEnabled = false;
            btnRotatePositive.IsEnabled = false;
            await Task.Run(() =>
            {
                isWorking = true;
                int rotated = 0;
                int total = lstImage.Count;
                foreach (var viewModel in lstImage)
                {
                    try
                    {
                        if (RotateEachImage(viewModel.FilePath, false))
                        {
                            viewModel.Status = (Config.Language == SollaDex.Language.Chinese) ? "已旋转" : "Rotated";
                            this.Dispatcher.Invoke(() => txtMsg.Text = string.Format("{0}/{1}",
                            ++rotated,
                            total));
                        }
                        else
                        {
                            viewModel.Status = (Config.Language == SollaDex.Language.Chinese) ? "跳过处理" : "Skip";
                        }
                    }
                    catch (Exception ex)
                    {
                        viewModel.Status = (Config.Language == SollaDex.Language.Chinese) ? "旋转异常" : "Exception";
                        Log.Error(viewModel.FilePath + " 旋转异常，跳过处理, " + ex.Message + ", " + ex.StackTrace);
                    }
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    btnAddDir.IsEnabled = true;
                    btnRotate.IsEnabled = true;
                    btnRotatePositive.IsEnabled = true;
                    btnRotatePositive.IsEnabled = true;
                    txtMsg.Text = (Config.Language == SollaDex.Language.Chinese) ? "完成" : "Finish";
                }));
                isWorking = false;
            });
        }

        private void Label2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }


    }

    /// <summary>
    /// Status is assigned from the worker threads inside the batch loops. FileName and FilePath are
    /// set once by the folder scan and raise no change notification.
    /// </summary>
    public class ImageFileViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        private string status = "";
        /// <summary>
        /// Changes to Status are announced with the property name "Status", so a bound grid column
        /// refreshes.
        /// </summary>
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Status"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
