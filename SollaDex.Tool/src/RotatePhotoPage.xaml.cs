/*
 * Collects every .jpg under a chosen folder and its subfolders and rotates each file in place on a
 * background thread, writing the result back to the same path. The three buttons pass Rotate270,
 * Rotate90 or None to RotateImg, which tries JpgTool first and falls back to GDI+ decoding and
 * JPEG re-encoding when that throws. Files are handled one at a time, with progress and per-row
 * status shown as it goes. The buttons stay disabled until the run ends, and isWorking keeps the
 * back link from leaving the page while it is set.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JpgTool;
using SollaDex.UI.RightFrame.Tools;

namespace SollaDex.Tool
{
    public partial class RotatePhotoPage : Page
    {
        /// <summary>
        /// Set and cleared on the worker thread inside RotateImg and read on the UI thread by the
        /// back handler.
        /// </summary>
        private bool isWorking = false;
        /// <summary>
        /// Replaced on each folder pick; a run works on whatever list is current when it starts.
        /// </summary>
        private List<ImageFileViewModel> lstImage = new List<ImageFileViewModel>();
        /// <summary>
        /// Held only around the fallback's decode, re-encode and write.
        /// </summary>
        private object objLock = new object();

        public RotatePhotoPage()
        {
            InitializeComponent();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isWorking)
            {
                MessageBox.Show("当前不能返回");
                return;
            }
            this.NavigationService.GoBack();
        }

        private void btnAddDir_Click(object sender, RoutedEventArgs e)
        {
            var folder = new UI.FolderSelectDialog();
            if (!folder.ShowDialog())
            {
                return;
            }
            string path = folder.FileName;
            // Each entry keeps the full path for rewriting and the bare name for display.
            lstImage = Directory.GetFiles(path, "*.jpg", SearchOption.AllDirectories).Select(x => new ImageFileViewModel()
            {
                FileName = Path.GetFileName(x),
                FilePath = x
            }).ToList();
            dgImages.ItemsSource = null;
            dgImages.ItemsSource = lstImage;
            // The message language follows Config.Language; any value other than English shows
            // Chinese text.
            txtMsg.Text = (Config.Language == SollaDex.Language.English ? $"Find {lstImage.Count} images" : $"找到图片{lstImage.Count}张");
        }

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
            // In the fallback path None maps to RotateNoneFlipNone, so there the pixels stay as
            // they are and the file is only re-encoded.
            RotateImg(JpgTool.RotateType.None);
        }
        private void RotateImg(JpgTool.RotateType rType = JpgTool.RotateType.Rotate90)
        {
            txtMsg.Text = "开始旋转照片";
            btnAddDir.IsEnabled = false;
            btnRotate.IsEnabled = false;
            btnrotatePictureCorrecting.IsEnabled = false;
            btnRotatePositive.IsEnabled = false;
            Task.Run(() =>
            {
                isWorking = true;
                int rotated = 0;
                // Taken once at the start, so progress reads as rotated/total, e.g. "3/40".
                int total = lstImage.Count;
                try
                {
                    foreach (var item in lstImage)
                    {
                        // Forces a collection before each file so buffers from the previous image
                        // are reclaimed before the next one is loaded.
                        GC.Collect();

                        try
                        {
                            // Load, rotate and save are chained, so the file is overwritten only
                            // if all three succeed.
                            JpgFile.LoadFile(item.FilePath).RotateImage(rType).Save(item.FilePath);
                        }
                        catch (Exception)
                        {
                            // Fallback used when JpgTool throws. It turns the pixels as rType
                            // asks, re-encodes them as JPEG and rewrites the file. If this path
                            // throws too, the outer catch ends the whole run and the remaining
                            // files are left untouched.
                            byte[] data;
                            lock (objLock)
                            {
                                // The whole file is read into memory first, so no handle on the
                                // file stays open when FileMode.Create truncates it below.
                                using (Bitmap bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(item.FilePath))))
                                {
                                    // Rotate90, Rotate270 and Rotate180 map to their GDI+
                                    // equivalents; any other value leaves the pixels unrotated.
                                    bmp.RotateFlip(rType == JpgTool.RotateType.Rotate90 ? RotateFlipType.Rotate90FlipNone
                                            : rType == JpgTool.RotateType.Rotate270 ? RotateFlipType.Rotate270FlipNone
                                            : rType == JpgTool.RotateType.Rotate180 ? RotateFlipType.Rotate180FlipNone : RotateFlipType.RotateNoneFlipNone);
                                    using (var img = JpgFile.CopyBitmap(bmp))
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        // Single throws if the system lists no JPEG encoder or
                                        // more than one, which sends the run to the outer catch.
                                        var ici = ImageCodecInfo.GetImageEncoders().Single(x => x.MimeType == "image/jpeg");
                                        // Re-encodes at quality 95 on the 0–100 scale.
                                        var ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
                                        var eps = new System.Drawing.Imaging.EncoderParameters(1);
                                        eps.Param[0] = ep;
                                        img.Save(ms, ici, eps);

                                        data = new byte[ms.Length];
                                        // Save leaves the stream positioned at its end, so it is
                                        // rewound before being copied into the array.
                                        ms.Position = 0;
                                        ms.Read(data, 0, data.Length);
                                        using (FileStream fs = new FileStream(item.FilePath, FileMode.Create, FileAccess.Write))
                                        {
                                            fs.Write(data, 0, data.Length);
                                        }
                                    }
                                }
                            }
                        }
                        // Reached after either path succeeds, so the row shows as rotated
                        // whichever way it was done.
                        item.Status = "已旋转";
                        GC.Collect();
                        rotated++;

                        this.Dispatcher.Invoke(() =>
                        {
                            txtMsg.Text = $"{ rotated}/{ total }";
                        });
                    }
                    // Runs only when the loop finishes; it re-enables the buttons and shows "完成".
                    this.Dispatcher.Invoke(() =>
                    {
                        btnAddDir.IsEnabled = true;
                        btnRotate.IsEnabled = true;
                        btnrotatePictureCorrecting.IsEnabled = true;
                        btnRotatePositive.IsEnabled = true;
                        txtMsg.Text = "完成";
                    });
                }
                catch (Exception ex)
                {
                    // Files processed before the failure keep their new rotation; the exception
                    // text is shown and the buttons are re-enabled.
                    this.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(ex.ToString());
                        btnAddDir.IsEnabled = true;
                        btnRotate.IsEnabled = true;
                        btnrotatePictureCorrecting.IsEnabled = true;
                        btnRotatePositive.IsEnabled = true;
                        txtMsg.Text = "失败";
                    });
                }
                finally
                {
                    // Cleared on both the success and the failure path, which lets the back link
                    // work again.
                    isWorking = false;
                }
            });
        }
    }
}
