/*
 * Converts between raw TIFF/Exif field bytes and .NET numbers, using the byte order of the JpgExif
 * passed in. Every numeric read and write goes through FormatEndian, which reverses a value's
 * bytes when the file's order differs from the machine's. IsSonyMakerNote turns that reversal off.
 * Rationals are two 4-byte parts, numerator then denominator. GPS degrees are written as three
 * unsigned rationals.
 */
using System;
using System.Linq;
using System.Text;

namespace JpgTool
{
    public class TiffConvert
    {
        public JpgExif Exif { get; private set; }

        public bool IsLittleEndian { get { return Exif.IsLittleEndian; } }

        /// <summary>
        /// When true, FormatEndian returns bytes unchanged, so values are read and written in the
        /// machine's own order.
        /// </summary>
        public bool IsSonyMakerNote { get; set; }

        public TiffConvert(JpgExif exif)
        {
            Exif = exif;
        }

        /// <summary>
        /// Reverses the whole array, so it must hold exactly one value; for example big-endian
        /// {0x00,0x01} on a little-endian machine becomes {0x01,0x00} and reads as 1.
        /// </summary>
        public byte[] FormatEndian(byte[] bytes)
        {
            if (IsLittleEndian != BitConverter.IsLittleEndian && !IsSonyMakerNote)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return bytes;
        }

        /// <summary>
        /// The converter reads from index 0 after reordering, so the array must start at the value.
        /// </summary>
        public T ToValue<T>(Func<byte[], int, T> func, byte[] bytes)
        {
            bytes = FormatEndian(bytes);
            return func(bytes, 0);
        }

        public byte[] GetBytes<T>(Func<T, byte[]> func, T val)
        {
            var bytes = func(val);
            bytes = FormatEndian(bytes);
            return bytes;
        }

        /// <summary>
        /// Adds one zero byte after the ASCII text, so "AB" gives 3 bytes; no reordering is needed
        /// for single bytes.
        /// </summary>
        public byte[] GetBytes(string val)
        {
            var b = Encoding.ASCII.GetBytes(val);
            var bytes = new byte[b.Length + 1];
            b.CopyTo(bytes, 0);
            return bytes;
        }

        public ushort ToUInt16(byte[] bytes)
        {
            return this.ToValue(BitConverter.ToUInt16, bytes);
        }

        public short ToInt16(byte[] bytes)
        {
            return this.ToValue(BitConverter.ToInt16, bytes);
        }

        public uint ToUInt32(byte[] bytes)
        {
            return this.ToValue(BitConverter.ToUInt32, bytes);
        }

        public int ToInt32(byte[] bytes)
        {
            return this.ToValue(BitConverter.ToInt32, bytes);
        }

        /// <summary>
        /// Each 4-byte half is reordered on its own, since reversing all 8 bytes would swap
        /// numerator and denominator; a zero denominator gives infinity or NaN.
        /// </summary>
        public double ToURational(byte[] bytes)
        {
            var numeratorBytes = new byte[4];
            var denominatorBytes = new byte[4];

            Array.Copy(bytes, 0, numeratorBytes, 0, 4);
            Array.Copy(bytes, 4, denominatorBytes, 0, 4);

            var numerator = ToValue(BitConverter.ToUInt32, numeratorBytes);
            var denominator = ToValue(BitConverter.ToUInt32, denominatorBytes);
            return (double)numerator / denominator;
        }

        public double ToRational(byte[] bytes)
        {
            var numeratorBytes = new byte[4];
            var denominatorBytes = new byte[4];

            Array.Copy(bytes, 0, numeratorBytes, 0, 4);
            Array.Copy(bytes, 4, denominatorBytes, 0, 4);

            // Only the numerator is signed; the denominator is still read as unsigned.
            var numerator = ToValue(BitConverter.ToInt32, numeratorBytes);
            var denominator = ToValue(BitConverter.ToUInt32, denominatorBytes);
            return (double)numerator / denominator;
        }

        /// <summary>
        /// Scales and truncates, so 1.5 becomes 150000000/100000000; the product must fit a uint,
        /// so with the default denominator val stays below about 42.9.
        /// </summary>
        public byte[] GetURationalBytes(double val, uint denominator = 100000000)
        {
            var numerator = (uint)(val * denominator);
            var numeratorBytes = GetBytes(BitConverter.GetBytes, numerator);
            var denominatorBytes = GetBytes(BitConverter.GetBytes, denominator);

            var bytes = new byte[8];
            Array.Copy(numeratorBytes, 0, bytes, 0, 4);
            Array.Copy(denominatorBytes, 0, bytes, 4, 4);

            return bytes;
        }

        public byte[] GetRationalBytes(double val, uint denominator = 100000000)
        {
            var numerator = (int)(val * denominator);
            var numeratorBytes = GetBytes(BitConverter.GetBytes, numerator);
            var denominatorBytes = GetBytes(BitConverter.GetBytes, denominator);

            var bytes = new byte[8];
            Array.Copy(numeratorBytes, 0, bytes, 0, 4);
            Array.Copy(denominatorBytes, 0, bytes, 4, 4);

            return bytes;
        }

        /// <summary>
        /// Splits decimal degrees into degrees, minutes and seconds, e.g. 12.5 gives 12, 30 (0.5 ×
        /// 60) and 0.
        /// </summary>
        public byte[] GetDegreeBytes(double val)
        {
            var degree = (int)val;
            var min = (int)((val - degree) * 60);
            var sec = (((val - degree) * 60) - min) * 60;

            var degreeBytes = GetURationalBytes(degree, 1);
            var minBytes = GetURationalBytes(min, 1);
            // Seconds keep a fractional part, so they use a 10000000 denominator, while degrees
            // and minutes are whole and use 1.
            var secBytes = GetURationalBytes(sec, 10000000);

            // Three 8-byte rationals in the order degrees, minutes, seconds.
            var bytes = new byte[24];
            Array.Copy(degreeBytes, 0, bytes, 0, 8);
            Array.Copy(minBytes, 0, bytes, 8, 8);
            Array.Copy(secBytes, 0, bytes, 16, 8);

            return bytes;
        }
    }
}
