/*
 * Reads exposure settings and a shutter count from the EXIF data of a JPEG with Sony makernotes. A
 * static byte-to-byte table is loaded once from other\desc.info. Get resets all fields, then reads
 * the EXIF sub-IFD and Sony makernote directories. It passes three bytes of makernote tag 0x9050
 * through the table to build the shutter count. Read errors are logged, which leaves the fields
 * reset or only partly filled.
 */
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Exif.Makernotes;
using MetadataExtractor.Formats.Jpeg;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaDex.Device.SubDevice
{
    public class CameraStatus
    {
        static Dictionary<byte, byte> dicDesc;

        static CameraStatus()
        {
            dicDesc = new Dictionary<byte, byte>();
            // The path is relative to the current working directory. Each line is "key:value" in
            // hexadecimal, and a later line overrides an earlier key. A missing file or malformed
            // line throws here, and every later use of the type then fails with
            // TypeInitializationException.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), @"other\desc.info")))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    var items = line.Split(':');
                    // Base 16 parsing reads "1F" as 31.
                    var key = Convert.ToByte(items[0], 16);
                    var value = Convert.ToByte(items[1], 16);
                    dicDesc[key] = value;
                }
            }
        }

        public string FilePath { get; set; }
        public string ExposureTime { get; set; }
        public string ISOSpeedRatings { get; set; }


        public string Contrast { get; set; }
        public string Saturation { get; set; }
        public string Sharpness { get; set; }
        public string WhiteBalanceMode { get; set; }
        public int? ShutterCount { get; set; } = null;
        public int? ShutterActCount { get; set; } = null;
        /// <summary>
        /// Prefers ShutterActCount and falls back to ShutterCount when it is null. Get only ever
        /// sets ShutterCount.
        /// </summary>
        public int? shutter => ShutterActCount ?? ShutterCount;
        public void Reset()
        {
            this.FilePath = "";
            this.ExposureTime = "";
            this.ISOSpeedRatings = "";


            this.Contrast = "";
            this.Saturation = "";
            this.Sharpness = "";
            this.WhiteBalanceMode = "";
            this.ShutterCount = null;
            this.ShutterActCount = null;
        }
        public void Get(string path, bool is5100)
        {
            // Resetting first keeps values from a previous image from surviving when this one
            // lacks a tag or throws.
            Reset();
            FilePath = path;
            try
            {
                var directories = JpegMetadataReader.ReadMetadata(this.FilePath, new IJpegSegmentMetadataReader[] { new ExifReader() });

                var subIfdDirectory = directories.FirstOrDefault(x => x is ExifSubIfdDirectory);
                // Only Sony Type1 or Type6 makernotes are used. For other cameras the makernote
                // fields stay null.
                var makeNotesDirectory = directories.FirstOrDefault(x => x is SonyType1MakernoteDirectory || x is SonyType6MakernoteDirectory);
                // First throws when the tag name is absent. That jumps to the catch and leaves the
                // later fields unset.
                this.ExposureTime = subIfdDirectory?.Tags.First(x => x.Name == "Exposure Time").Description;
                this.ISOSpeedRatings = subIfdDirectory?.Tags.First(x => x.Name == "ISO Speed Ratings").Description;

                this.Contrast = makeNotesDirectory?.Tags.First(x => x.Name == "Contrast").Description;
                this.Saturation = makeNotesDirectory?.Tags.First(x => x.Name == "Saturation").Description;
                this.Sharpness = makeNotesDirectory?.Tags.First(x => x.Name == "Sharpness").Description;
                this.WhiteBalanceMode = makeNotesDirectory?.Tags.First(x => x.Name == "White Balance").Description;
                var tagBuffer = makeNotesDirectory?.GetByteArray(0x9050);
                if (tagBuffer != null)
                {
                    // The three count bytes sit at offsets 50–52 when is5100 is set, and at 58–60
                    // otherwise.
                    if (is5100)
                    {
                        var c1 = dicDesc[tagBuffer[50]];
                        var c2 = dicDesc[tagBuffer[51]];
                        var c3 = dicDesc[tagBuffer[52]];
                        // The mapped bytes are combined low byte first: 0x10, 0x02, 0x00 give 16 +
                        // 2*256 = 528. A byte missing from the table or a short buffer throws, and
                        // the catch below handles it.
                        ShutterCount = c1 + c2 * 256 + c3 * 256 * 256;
                    }
                    else
                    {
                        var c1 = dicDesc[tagBuffer[58]];
                        var c2 = dicDesc[tagBuffer[59]];
                        var c3 = dicDesc[tagBuffer[60]];
                        ShutterCount = c1 + c2 * 256 + c3 * 256 * 256;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs a generic message plus the exception. Get returns normally, so callers
                // cannot tell a failed read from a missing tag.
                Log.Error("读取相机状态错误");
                Log.Exception(ex);
            }

        }
    }
}
