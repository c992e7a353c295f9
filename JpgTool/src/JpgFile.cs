/*
 * Loads a JPEG from a path or a byte array, keeps the raw bytes in Buffer and parses the first
 * image found at an SOI marker into a JpgImage node; ToBytes and Save write that node tree back
 * out. CoverMetadata instead patches the file at FilePath in place, replacing the adjacent Exif
 * and XMP segments and shifting the rest of the file. Rotation sets the Exif orientation tag,
 * decodes Buffer with System.Drawing, copies the pixels unchanged, re-encodes at quality 95 and
 * loads the result as a new JpgFile with the old Exif and XMP attached. The memory-heavy steps
 * catch OutOfMemoryException, force a collection and retry after a pause, and rotation runs under
 * one static lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace JpgTool
{
    /// <summary>
    /// Jpg图像场景
    /// </summary>
    public class JpgFile : IJpgNode, IDisposable
    {
        /// <summary>
        /// Stays true after the first parse, so a second ParseBytes call on the same object stops
        /// at its first SOI without adding an image.
        /// </summary>
        private bool hasReadStart = false;

        /// <summary>
        /// Static, so the lock in ImageRotate is shared by every JpgFile in the process.
        /// </summary>
        private static object rotateLock = new object();

        /// <summary>
        /// JPG段场景；
        /// 无JPG图像 throw；
        /// </summary>
        public List<JpgImage> Images { get; set; } = new List<JpgImage>();

        /// <summary>
        /// The file is the root node, so its own offset within the buffer is always zero.
        /// </summary>
        public int Position => 0;

        public int Length { get; private set; }

        public string Tag { get => "Jpg File"; }

        public IJpgNode Parent => null;

        public List<IJpgNode> Children => Images.Select(x => x as IJpgNode).ToList();

        public string FilePath { get; private set; }

        /// <summary>
        /// 文件总数据
        /// </summary>
        public byte[] Buffer { get; set; }

        /// <summary>
        /// Instances come only from LoadFile or LoadBytes, which parse the data before returning
        /// the object.
        /// </summary>
        private JpgFile()
        {
        }

        public static JpgFile LoadFile(string filePath)
        {
            // Only OutOfMemoryException is retried, after a GC and a 500 ms pause; other
            // exceptions pass straight through.
            int tryCount = 3;
            // With tryCount starting at 3, the loop condition holds for 3, 2 and 1, giving three
            // attempts before the final throw.
            while (tryCount-- > 0)
            {
                try
                {
                    byte[] bytes;
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        bytes = new byte[fileStream.Length];
                        // A single Read call is taken to fill the whole array.
                        fileStream.Read(bytes, 0, bytes.Length);
                    }

                    // The array is handed over as Buffer, and FilePath is set afterwards so that
                    // CoverMetadata on this object writes back to the same file.
                    var jpgFile = LoadBytes(bytes);
                    jpgFile.FilePath = filePath;

                    return jpgFile;
                }
                catch (OutOfMemoryException e)
                {
                    Log.Error("42内存错误：" + e.Message);
                    GC.Collect();

                    Task.Delay(500).Wait();
                    continue;
                }
            }
            throw new JpgToolException("load file exception 06290842");
        }

        public static JpgFile LoadBytes(byte[] bytes)
        {
            // A single attempt: an OutOfMemoryException leads to a collection and a pause, and
            // then the JpgToolException below is thrown instead of a retry.
            int tryCount = 1;
            while (tryCount-- > 0)
            {
                try
                {
                    JpgFile jpgFile = new JpgFile();
                    jpgFile.Buffer = bytes;
                    jpgFile.ParseBytes(bytes, 0);
                    jpgFile.Length = bytes.Length;

                    return jpgFile;
                }
                catch (OutOfMemoryException)
                {
                    GC.Collect();

                    Task.Delay(500).Wait();
                    continue;
                }
            }
            throw new JpgToolException("load file exception 06290852");
        }

        public void ParseBytes(byte[] bytes, int index)
        {
            Length = bytes.Length;
            // The bound keeps index + 1 inside the array when the two marker bytes are checked.
            while (index < bytes.Length - 1)
            {
                // The scan looks for the first SOI marker 0xFFD8; once hasReadStart is set, a
                // later SOI stops parsing, so only one image is kept and the object is meant to be
                // parsed once.
                if (bytes[index] == 0xff && bytes[index + 1] == 0xd8)
                {
                    if (hasReadStart)
                        break;
                    var jpgImage = new JpgImage(this);
                    jpgImage.ParseBytes(bytes, index);

                    Images.Add(jpgImage);
                    // Skips past the whole image by the length it reports, so marker-like bytes
                    // inside it are not scanned again.
                    index += jpgImage.Length;

                    hasReadStart = true;
                }
                else
                {
                    index++;
                }
            }
            if (Images.Count == 0)
                throw new JpgToolException("Not contain jpg image");
        }

        /// <summary>
        /// 保存时生成数据
        /// </summary>
        public byte[] ToBytes()
        {
            // Images are concatenated in list order; after parsing the list holds one image.
            List<byte[]> lstChildBytes = Images.Select(x => x.ToBytes()).ToList();
            byte[] retBytes = new byte[lstChildBytes.Sum(x => x.Length)];
            for (int i = 0, index = 0; i < lstChildBytes.Count; i++)
            {
                Array.Copy(lstChildBytes[i], 0, retBytes, index, lstChildBytes[i].Length);
                index += lstChildBytes[i].Length;
            }
            return retBytes;
        }

        /// <summary>
        /// 覆盖原文件，仅覆盖对应区间
        /// </summary>
        public void CoverMetadata(JpgExif exif, JpgXmp xmp)
        {
            // The Exif and XMP segments are rewritten as one block, so when XMP exists it must
            // directly follow Exif.
            if (xmp.Position != 0)
            {
                // Example: Exif at Position 2 with Length 100 covers bytes 2 to 103, so the XMP
                // segment must start at 104. An XMP Position of 0 is taken to mean there is no XMP
                // segment.
                if (exif.Position + exif.Length + 2 != xmp.Position)
                {
                    throw new JpgToolException("exif and xmp are not adjacent");
                }
            }

            // The old span counts each segment as Length plus 2, matching the adjacency test; with
            // the example above and an XMP Length of 50, len is 102 + 52 = 154.
            int len = exif.Length + 2;
            if (xmp.Length != 0)
                len += xmp.Length + 2;

            byte[] bytes = new byte[len];
            // Tag 37500 is removed from the Exif IFD before serializing.
            var list = exif.ExifIFD.Entrys.Where(x => x.EntryTag == 37500);
            if (list.Count() != 0)
            {
                list.ToList().ForEach(x => exif.ExifIFD.Entrys.Remove(x));
            }
            var a = exif.ToBytes();
            var b = xmp.ToBytes();
            bytes = new byte[a.Length + b.Length];
            Array.Copy(a, 0, bytes, 0, a.Length);
            Array.Copy(b, 0, bytes, a.Length, b.Length);

            // The bytes starting at exif.Position are rewritten, the rest of the file is moved
            // after the new segments and the file length is adjusted.
            using (var fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite))
            {
                // Everything after the old segments is read into memory first, because writing new
                // segments of a different size would otherwise overwrite it; in the example
                // reading starts at 156.
                fileStream.Position = exif.Position + len;
                byte[] tail = new byte[fileStream.Length - fileStream.Position];
                int read = 0;
                // Read may return fewer bytes than asked, so it is repeated until the tail is full
                // or the stream ends.
                while (read < tail.Length)
                {
                    int n = fileStream.Read(tail, read, tail.Length - read);
                    if (n == 0)
                        break;
                    read += n;
                }
                fileStream.Position = exif.Position;
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Write(tail, 0, read);
                // Truncates the file when the new segments are shorter than the old ones; when
                // they are longer, the writes have already extended it.
                fileStream.SetLength(fileStream.Position);
            }
        }

        public void Save(string path)
        {
            int tryCount = 3;
            while (tryCount-- > 0)
            {
                try
                {
                    var bytes = ToBytes();
                    // FileMode.Create replaces any existing file at the path.
                    using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        fileStream.Write(bytes, 0, bytes.Length);
                    }
                    return;
                }
                catch (OutOfMemoryException e)
                {
                    Log.Error("54内存错误：" + e.Message);
                    GC.Collect();

                    Task.Delay(500).Wait();
                    continue;
                }
            }
            throw new JpgToolException("load file exception 06290854");
        }

        public void Dispose()
        {
            // Afterwards Images holds null entries, so any method that reads Images[0] would fail
            // on this object.
            if (Images.Any())
            {
                for (int i = 0; i < Images.Count; i++)
                {
                    Images[i].Dispose();
                    Images[i] = default;
                }
            }
            Buffer = null;
        }

        public JpgFile RotateImage(RotateType rotateType)
        {
            // These are Exif orientation values: 1 upright, 3 turned 180 degrees, 6 and 8 the two
            // quarter turns.
            var ort = 1;
            switch (rotateType)
            {
                case RotateType.Rotate90:
                    ort = 6;
                    break;
                case RotateType.Rotate180:
                    ort = 3;
                    break;
                case RotateType.Rotate270:
                    ort = 8;
                    break;
                case RotateType.None:
                default:
                    ort = 1;
                    break;
            }
            // Requires the first image to have an Exif segment.
            Images[0].Exif.SetOrientation((ushort)ort);
            // Only the Exif orientation tag changes here; ImageRotate then re-encodes from Buffer,
            // which was loaded before this change.
            return ImageRotate();
        }

        public JpgFile Rotate(RotateType rotateType = RotateType.Rotate180)
        {
            var exif = Images[0].Exif;
            // Orientation defaults to 1 when the first IFD has no 0x0112 tag.
            ushort o = 1;
            exif.GetExifWidth();
            exif.GetExifHeight();
            if (exif.IFDs[0] != default)
            {
                for (var i = 0; i < exif.IFDs[0].Entrys.Count; i++)
                {
                    if (exif.IFDs[0].Entrys[i].EntryTag == 0x0112)
                    {
                        var oVal = exif.IFDs[0].Entrys[i].Value;
                        o = exif.TiffConvert.ToUInt16(oVal);
                        break;
                    }
                }
            }
            // For a 180-degree turn, orientation flips between 1 and 3 and between 6 and 8; other
            // values are left as they are.
            if (rotateType == RotateType.Rotate180)
            {
                switch (o)
                {
                    case 1:
                        exif.SetOrientation(3);
                        break;
                    case 3:
                        exif.SetOrientation(1);
                        break;
                    case 8:
                        exif.SetOrientation(6);
                        break;
                    case 6:
                        exif.SetOrientation(8);
                        break;
                }
            }
            else if (rotateType == RotateType.None)
            {
                exif.SetOrientation(1);
            }

            return ImageRotate();
        }

        public JpgFile ImageRotate()
        {
            lock (rotateLock)
            {
                // The lock ensures that only one decode and re-encode runs at a time across all
                // instances.
                System.GC.Collect();
                // Stays empty if the pixel copy fails.
                byte[] bCopy = new byte[0];
                using (var msSource = new MemoryStream())
                {
                    // Decodes the bytes as loaded, not the current Exif objects, so metadata
                    // changes made since loading are not part of this stream.
                    msSource.Write(Buffer, 0, Buffer.Length);
                    msSource.Position = 0;

                    // The source stream stays open for as long as the bitmap is used, since GDI+
                    // may read from it lazily.
                    using (Bitmap bmp = (Bitmap)Image.FromStream(msSource))
                    {
                        using (var bCopied = CopyBitmap(bmp))
                        {
                            // When the copy fails, bCopy stays empty and LoadBytes will throw
                            // because no image is found.
                            if (bCopied != default)
                            {
                                using (MemoryStream msCopied = new MemoryStream())
                                {
                                    // Single throws if the system does not list exactly one JPEG
                                    // encoder.
                                    var myImageCodecInfo = ImageCodecInfo.GetImageEncoders().Single(x => x.MimeType == "image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                                    // Re-encoding uses JPEG quality 95, so each rotation is a
                                    // lossy pass.
                                    System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
                                    myEncoderParameters.Param[0] = myEncoderParameter;

                                    // The pixels were copied unchanged, so the turn itself is
                                    // carried only by the orientation tag in the Exif reattached
                                    // below.
                                    bCopied.Save(msCopied, myImageCodecInfo, myEncoderParameters);

                                    bCopy = new byte[msCopied.Length];
                                    msCopied.Position = 0;
                                    msCopied.Read(bCopy, 0, bCopy.Length);
                                }
                            }
                        }
                    }
                }

                // The re-encoded image loses its metadata, so the Exif and XMP objects from this
                // file are reattached afterwards.
                var image = JpgFile.LoadBytes(bCopy);
                // Keeping the path lets CoverMetadata on the new object update the original file.
                image.FilePath = this.FilePath;
                if (Images[0].Exif != default)
                {
                    var tExif = Images[0].Exif;
                    image.Images[0].SetExif(tExif);
                }
                if (Images[0].Xmp != default)
                {
                    image.Images[0].SetXmp(Images[0].Xmp);
                }
                System.GC.Collect();
                return image;
            }
        }

        /// <summary>
        /// 快速读写复制图像
        /// </summary>
        public static unsafe Bitmap CopyBitmap(Bitmap source)
        {
            // The copy has the source's size and pixel format; indexed formats also need the
            // palette, or their indices would map to other colours.
            Bitmap dest = new Bitmap(source.Width, source.Height, source.PixelFormat);
            if ((source.PixelFormat & PixelFormat.Indexed) != 0)
                dest.Palette = source.Palette;
            if (!(source.Width == dest.Width && source.Height == dest.Height && source.PixelFormat == dest.PixelFormat))
                return default;

            // Only 8-, 24- and 32-bit formats are copied; other formats return default.
            int pixelSize = Image.GetPixelFormatSize(source.PixelFormat) / 8;
            // Example: 24bppRgb gives 24 / 8 = 3 and is copied; a 16-bit format gives 2 and a
            // 1-bit indexed format gives 0, and both return default.
            switch (pixelSize)
            {
                case 1:
                case 3:
                case 4:
                    break;
                default:
                    return default;
            }

            BitmapData bitmapData1 = null;
            BitmapData bitmapData2 = null;
            try
            {
                // Both bitmaps stay locked until the unlocks below so that their pixel memory can
                // be reached through raw pointers.
                bitmapData1 = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, source.PixelFormat);
                bitmapData2 = dest.LockBits(new Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.ReadWrite, dest.PixelFormat);
                // Example: 101 pixels at 3 bytes give 303 bytes of data, and since GDI+ pads rows
                // to multiples of 4 bytes the stride is 304, so gap is 1.
                int width = bitmapData1.Width * pixelSize;  //宽度，需要考虑每像素字节个数，乘以对应的倍数
                int height = bitmapData1.Height;//高度
                int stride = bitmapData1.Stride;//步长

                byte* pointer1 = (byte*)(void*)bitmapData1.Scan0;   //第1个数据区的指针
                byte* pointer2 = (byte*)(void*)bitmapData2.Scan0;   //第2个数据区的指针
                // Bytes past the pixel data in each row are padding; they are skipped in both
                // bitmaps, which works because both share the same format and width and so the
                // same stride.
                int gap = stride - width;

                // Copies byte by byte across each row's pixel data, then jumps both pointers over
                // the padding to the next row.
                for (int row = 0; row < height; ++row)
                {
                    for (int col = 0; col < width; ++col, ++pointer1, ++pointer2)
                    {
                        *pointer2 = *pointer1;
                    }
                    pointer1 += gap;
                    pointer2 += gap;
                }

                // Unlocking writes the copied data back into dest before it is returned.
                source.UnlockBits(bitmapData1); //解锁
                dest.UnlockBits(bitmapData2);   //解锁

                return dest;
            }
            catch
            {
                return default;
            }
        }
    }
}
