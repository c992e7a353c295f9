/*
 * Makes the files the tests need: a unique temp folder for each call, and small JPEGs with a
 * hand-built Exif block. Jpeg encodes a plain bitmap with System.Drawing and then splices an APP1
 * Exif segment in right after the JPEG start marker. The segment holds Orientation 1 and the pixel
 * size in a little-endian TIFF structure. JpegFile writes those bytes to a path and returns it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SollaDex.Tests
{
    /// <summary>Files the tests make for themselves: temp folders and small JPEGs with an Exif block.</summary>
    static class TestData
    {
        public static string NewFolder()
        {
            // A GUID folder under the temp path's solladex-tests, so tests never share files; the
            // folders are not deleted.
            var dir = Path.Combine(Path.GetTempPath(), "solladex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A w×h JPEG whose Exif holds Orientation 1 and the pixel size (0xA002/0xA003).</summary>
        public static byte[] Jpeg(int w = 16, int h = 8)
        {
            byte[] plain;
            using (var bmp = new Bitmap(w, h))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(ms, ImageFormat.Jpeg);
                plain = ms.ToArray();
            }
            // "II" little-endian TIFF header with IFD0 at offset 8.
            var tiff = new List<byte> { 0x49, 0x49, 0x2A, 0x00, 8, 0, 0, 0 };
            // Each 12-byte IFD entry holds tag, type, count 1 and the value inline. BitConverter
            // writes in machine byte order, which matches the II header on little-endian hosts.
            void Entry(ushort tag, ushort type, uint value)
            {
                tiff.AddRange(BitConverter.GetBytes(tag));
                tiff.AddRange(BitConverter.GetBytes(type));
                tiff.AddRange(BitConverter.GetBytes(1u));
                tiff.AddRange(BitConverter.GetBytes(value));
            }
            // IFD0 at 8: Orientation and the Exif IFD pointer; Exif IFD at 8 + 2 + 2*12 + 4 = 38.
            tiff.AddRange(BitConverter.GetBytes((ushort)2));
            // Type 3 (SHORT): Orientation 1.
            Entry(0x0112, 3, 1);
            // Type 4 (LONG): offset of the Exif IFD, 38 as worked out above.
            Entry(0x8769, 4, 38);
            // A next-IFD offset of 0 ends the IFD chain.
            tiff.AddRange(BitConverter.GetBytes(0u));
            tiff.AddRange(BitConverter.GetBytes((ushort)2));
            Entry(0xA002, 4, (uint)w);
            Entry(0xA003, 4, (uint)h);
            tiff.AddRange(BitConverter.GetBytes(0u));
            var app1 = new List<byte> { 0xFF, 0xE1, 0, 0 };
            app1.AddRange(new byte[] { (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 });
            app1.AddRange(tiff);
            // The APP1 length counts its own two length bytes and the payload but not the FF E1
            // marker, hence Count − 2. It is written big-endian.
            var len = app1.Count - 2;
            app1[2] = (byte)(len >> 8);
            app1[3] = (byte)len;
            var result = new List<byte> { 0xFF, 0xD8 };
            result.AddRange(app1);
            // Skips the encoder's own two start bytes, so the result has one start marker, then
            // the Exif segment, then the encoder's segments.
            for (int i = 2; i < plain.Length; i++) result.Add(plain[i]);
            return result.ToArray();
        }

        public static string JpegFile(string dir, string name, int w = 16, int h = 8)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, Jpeg(w, h));
            return path;
        }
    }
}
