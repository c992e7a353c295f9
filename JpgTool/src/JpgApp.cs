/*
 * Holds one JPEG APPn segment as the raw bytes read from the image. ParseBytes checks the
 * four-byte header, takes the marker byte and the big-endian length, and copies the whole segment,
 * and ToBytes returns that copy unchanged. Subclasses override parsing, serialization, Tag and
 * Children to interpret particular segments.
 */
using System;
using System.Collections.Generic;

namespace JpgTool
{
    /// <summary>
    /// APP图场景
    /// </summary>
    public class JpgApp : IJpgNode, IDisposable
    {
        public int Position { get; private set; }

        public int Length { get; private set; }

        public virtual string Tag
        {
            get
            {
                // The marker byte is formatted as two hex digits, so AppTag 0xE1 gives "APPE1".
                return $"APP{AppTag:X2}";
            }
        }

        public IJpgNode Parent
        {
            get
            {
                return Image;
            }
        }

        public virtual List<IJpgNode> Children
        {
            get
            {
                // Returns null, so a plain APP segment acts as a leaf node.
                return default;
            }
        }

        public JpgImage Image { get; private set; }

        /// <summary>
        /// app公共资源
        /// </summary>
        public byte AppTag { get; set; }

        /// <summary>
        /// 总数据
        /// </summary>
        public byte[] Buffer { get; set; }

        public JpgApp(JpgImage image)
        {
            Image = image;
        }

        public virtual void ParseBytes(byte[] bytes, int index)
        {
            if (index < 0 || index + 4 > bytes.Length)
                throw new JpgToolException("APP segment header out of range");
            Position = index;
            AppTag = bytes[index + 1];
            var high = bytes[index + 2];
            var low = bytes[index + 3];

            // The length is big-endian and counts the two length bytes plus the payload but not
            // the marker; bytes 0x00 0x10 give 16, so Buffer becomes 18 bytes with the FF xx
            // marker first.
            Length = high * 256 + low;
            // The long cast stops index + Length from overflowing int before the bounds check.
            if ((long)index + Length + 2 > bytes.Length)
                throw new JpgToolException("APP segment length out of range");
            Buffer = new byte[Length + 2];
            Array.Copy(bytes, index, Buffer, 0, Buffer.Length);
        }

        public virtual byte[] ToBytes()
        {
            return Buffer;
        }

        public void Dispose()
        {
            // After Dispose, ToBytes returns null.
            Buffer = null;
        }
    }
}
