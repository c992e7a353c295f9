/*
 * Models the Exif APP1 segment as a TIFF structure. ParseBytes lets the base class capture the raw
 * segment, then drops the ten-byte prefix of marker, length and "Exif" header. It reads the
 * byte-order mark and the first IFD offset, and collects the chain of IFDs linked through NextIFD.
 * Setters edit entries in IFD0, in the Exif sub-IFD reached through tag 0x8769, or in a GPS
 * sub-IFD under tag 0x8825. ToBytes rebuilds the entire segment from the IFD list instead of
 * returning Buffer, and TiffConvert, built around this instance, encodes and decodes the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JpgTool
{
    /// <summary>
    /// Exif场景
    /// </summary>
    public class JpgExif : JpgApp
    {
        public static readonly string Head = "Exif";

        /// <summary>
        /// 是否小端字节序
        /// </summary>
        public bool IsLittleEndian { get; private set; } = true;

        /// <summary>
        /// 文件头后的部分
        /// </summary>
        public byte[] TBuffer { get; set; }

        public List<JpgIFD> IFDs { get; set; } = new List<JpgIFD>();

        public JpgIFD ExifIFD { get; set; }

        /// <summary>
        /// Tiff工具
        /// </summary>
        public TiffConvert TiffConvert { get; set; }

        public JpgSonyMakerNote SonyMakerNote { get; set; }

        public override string Tag
        {
            get
            {
                return "Exif";
            }
        }

        public override List<IJpgNode> Children
        {
            get
            {
                return IFDs.Select(x => x as IJpgNode).ToList();
            }
        }

        public JpgExif(JpgImage image) : base(image)
        {
            // Created in the constructor because ParseBytes needs it to read the first IFD offset.
            TiffConvert = new TiffConvert(this);
        }

        public override void ParseBytes(byte[] bytes, int index)
        {
            base.ParseBytes(bytes, index);

            // The ten-byte prefix plus the eight-byte TIFF header give the minimum of 18 bytes.
            if (Buffer.Length < 18)
                throw new JpgToolException("Exif segment too short");
            // Offset 10 skips two marker bytes, two length bytes and the six-byte "Exif"
            // identifier with its two padding bytes.
            TBuffer = new byte[Buffer.Length - 10];
            Array.Copy(Buffer, 10, TBuffer, 0, TBuffer.Length);

            if (TBuffer[0] == 0x49 && TBuffer[1] == 0x49)
            {
                IsLittleEndian = true;
            }
            else if (TBuffer[0] == 0x4d && TBuffer[1] == 0x4d)
            {
                IsLittleEndian = false;
            }
            else
            {
                throw new JpgToolException("Not find endian symbol in exif");
            }
            var bIndex = new byte[4];
            Array.Copy(TBuffer, 4, bIndex, 0, 4);
            // Bytes 4 to 7 of the TIFF header hold the offset of the first IFD, decoded through
            // TiffConvert after the byte order above has been set.
            int ifdIndex = TiffConvert.ToInt32(bIndex);
            if (ifdIndex < 0 || ifdIndex >= TBuffer.Length)
                throw new JpgToolException("IFD offset out of range in exif");

            JpgIFD ifd = new JpgIFD(this);
            ifd.ParseBytes(TBuffer, ifdIndex);
            IFDs.Add(ifd);
            // Each parsed IFD carries the next one in NextIFD, so the list ends up in file order.
            while (ifd.NextIFD != default)
            {
                IFDs.Add(ifd.NextIFD);
                ifd = ifd.NextIFD;
            }
        }

        public override byte[] ToBytes()
        {
            // The NextIFD links are rebuilt from list order, so IFDs added to or removed from the
            // list are chained as they stand. Last() throws when the list is empty.
            for (int j = 0; j < IFDs.Count - 1; j++)
            {
                IFDs[j].NextIFD = IFDs[j + 1];
            }
            IFDs.Last().NextIFD = null;

            // Starts at 8, just past the TIFF header. Each IFD is serialized with its own absolute
            // offset so that it can compute the offsets it writes, and the running offset moves
            // forward by each IFD's size.
            var offset = 8;
            List<byte[]> lstIFDBytes = new List<byte[]>();
            IFDs.ForEach(x =>
            {
                var bytes = x.ToBytes(offset);
                lstIFDBytes.Add(bytes);
                offset += bytes.Length;
            });

            var tiffLen = lstIFDBytes.Sum(x => x.Length) + 8;
            var tiff = new byte[tiffLen];//头+tiff内部长度
            if (IsLittleEndian)
            {
                tiff[0] = 0x49;
                tiff[1] = 0x49;
            }
            else
            {
                tiff[0] = 0x4d;
                tiff[1] = 0x4d;
            }

            // Writes the TIFF magic number 42 and the first IFD offset 8 through TiffConvert, so
            // the first IFD always directly follows the header.
            var bit1 = TiffConvert.GetBytes<ushort>(BitConverter.GetBytes, 42);
            var bit2 = TiffConvert.GetBytes<uint>(BitConverter.GetBytes, 8);
            Array.Copy(bit1, 0, tiff, 2, 2);
            Array.Copy(bit2, 0, tiff, 4, 4);

            offset = 8;
            lstIFDBytes.ForEach(x =>
            {
                Array.Copy(x, 0, tiff, offset, x.Length);
                offset += x.Length;
            });

            // Adds two length bytes and the six-byte Exif identifier to the TIFF size. With one
            // 100-byte IFD, tiffLen is 108, len is 116 and the array is 118 bytes with length
            // field 0x00 0x74. The (ushort) cast keeps only the low 16 bits.
            int len = tiffLen + 8;
            byte[] bytes = new byte[len + 2];
            bytes[0] = 0xff;
            bytes[1] = 0xe1;
            // The JPEG length field is big-endian whatever the TIFF byte order, so the host-order
            // bytes are reversed on little-endian machines.
            var b = BitConverter.GetBytes((ushort)len);
            if (BitConverter.IsLittleEndian)
                b = b.Reverse().ToArray();
            Array.Copy(b, 0, bytes, 2, 2);
            // Only the four letters are copied; bytes 8 and 9 stay zero as the identifier's
            // padding.
            Array.Copy(Encoding.ASCII.GetBytes(Head), 0, bytes, 4, 4);

            Array.Copy(tiff, 0, bytes, 10, tiff.Length);

            return bytes;
        }

        /// <summary>
        /// 设置经纬高数据
        /// </summary>
        public void SetGPS(double lat, double lon, double alt)
        {
            // The reference letters and the altitude flag (0 above sea level, 1 below) carry the
            // sign, so the magnitudes are stored as unsigned rationals.
            var latRef = lat >= 0 ? "N" : "S";
            var lonRef = lon >= 0 ? "E" : "W";
            var altRef = alt >= 0 ? 0 : 1;
            lat = Math.Abs(lat);
            lon = Math.Abs(lon);
            alt = Math.Abs(alt);

            var eleLatRef = TiffConvert.GetBytes(latRef);
            var eleLat = TiffConvert.GetDegreeBytes(lat);
            var eleLonRef = TiffConvert.GetBytes(lonRef);
            var eleLon = TiffConvert.GetDegreeBytes(lon);
            var eleAltRef = new byte[] { (byte)altRef };
            // Altitude is scaled by 1000, which keeps three decimal places.
            var eleAlt = TiffConvert.GetURationalBytes(alt, 1000);

            var gpsIFE = IFDs.First().Entrys.Where(x => x.EntryTag == 0x8825);
            if (gpsIFE.Count() == 0)
            {
                var entry = new JpgIFDEntry(IFDs.First())
                {
                    EntryTag = 0x8825,
                    Type = EntryType.ULong,
                    Length = 1
                };
                IFDs.First().Entrys.Add(entry);

                var gpsIFD = new JpgIFD(entry);
                entry.Children.Add(gpsIFD);

                var gpsVerEntry = new JpgIFDEntry(gpsIFD)
                {
                    EntryTag = 0x0000,
                    Type = EntryType.UByte,
                    Length = 4,
                    Value = new byte[] { 2, 3, 0, 0 }
                };
                gpsIFD.Entrys.Add(gpsVerEntry);

                var gpsLatRefEntry = new JpgIFDEntry(gpsIFD)
                {
                    EntryTag = 0x0001,
                    Type = EntryType.String,
                    Length = 2,
                    Value = eleLatRef
                };
                gpsIFD.Entrys.Add(gpsLatRefEntry);

                var gpsLatEntry = new JpgIFDEntry(gpsIFD)
                {
                    EntryTag = 0x0002,
                    Type = EntryType.URational,
                    Length = 3,
                    Value = eleLat
                };
                gpsIFD.Entrys.Add(gpsLatEntry);

                var gpsLonRefEntry = new JpgIFDEntry(gpsIFD)
                {
                    EntryTag = 0x0003,
                    Type = EntryType.String,
                    Length = 2,
                    Value = eleLonRef
                };
                gpsIFD.Entrys.Add(gpsLonRefEntry);

                var gpsLonEntry = new JpgIFDEntry(gpsIFD)
                {
                    EntryTag = 0x0004,
                    Type = EntryType.URational,
                    Length = 3,
                    Value = eleLon
                };
                gpsIFD.Entrys.Add(gpsLonEntry);

                var gpsAltRef = new JpgIFDEntry(gpsIFD)
                {
                    EntryTag = 0x0005,
                    Type = EntryType.UByte,
                    Length = 1,
                    Value = eleAltRef
                };
                gpsIFD.Entrys.Add(gpsAltRef);

                var gpsAltEntry = new JpgIFDEntry(gpsIFD)
                {
                    EntryTag = 0x0006,
                    Type = EntryType.URational,
                    Length = 1,
                    Value = eleAlt
                };
                gpsIFD.Entrys.Add(gpsAltEntry);
            }
            else
            {
                // Single() throws if IFD0 has more than one 0x8825 entry, and the cast gives null
                // if the first child is not a JpgIFD.
                var gpsIFD = gpsIFE.Single().Children.First() as JpgIFD;

                if (gpsIFD.Entrys.Exists(x => x.EntryTag == 0x0000))
                {
                    gpsIFD.Entrys.Single(x => x.EntryTag == 0x0000).Value = new byte[] { 2, 3, 0, 0 };
                }
                else
                {
                    var gpsVerEntry = new JpgIFDEntry(gpsIFD)
                    {
                        EntryTag = 0x0000,
                        Type = EntryType.UByte,
                        Length = 4,
                        Value = new byte[] { 2, 3, 0, 0 }
                    };
                    gpsIFD.Entrys.Add(gpsVerEntry);
                }
                // In an existing GPS IFD only the version is added when missing; tags 1 to 6 are
                // overwritten only when present, so a missing one stays missing.
                if (gpsIFD.Entrys.Exists(x => x.EntryTag == 0x0001))
                {
                    gpsIFD.Entrys.Single(x => x.EntryTag == 0x0001).Value = eleLatRef;
                }
                if (gpsIFD.Entrys.Exists(x => x.EntryTag == 0x0002))
                {
                    gpsIFD.Entrys.Single(x => x.EntryTag == 0x0002).Value = eleLat;
                }
                if (gpsIFD.Entrys.Exists(x => x.EntryTag == 0x0003))
                {
                    gpsIFD.Entrys.Single(x => x.EntryTag == 0x0003).Value = eleLonRef;
                }
                if (gpsIFD.Entrys.Exists(x => x.EntryTag == 0x0004))
                {
                    gpsIFD.Entrys.Single(x => x.EntryTag == 0x0004).Value = eleLon;
                }
                if (gpsIFD.Entrys.Exists(x => x.EntryTag == 0x0005))
                {
                    gpsIFD.Entrys.Single(x => x.EntryTag == 0x0005).Value = eleAltRef;
                }
                if (gpsIFD.Entrys.Exists(x => x.EntryTag == 0x0006))
                {
                    gpsIFD.Entrys.Single(x => x.EntryTag == 0x0006).Value = eleAlt;
                }
            }
        }

        public void SetBaselineEntry(ushort tag, EntryType type, byte[] val)
        {
            // IFD0 holds the baseline TIFF tags, and SetEntry decides whether to add or replace.
            var ifd = IFDs[0];
            ifd.SetEntry(tag, type, val);
        }

        public void SetExifEntry(ushort tag, EntryType type, byte[] val)
        {
            // Finds the Exif sub-IFD through its 0x8769 pointer in IFD0 rather than through
            // ExifIFD. Single() throws unless exactly one pointer entry exists.
            var ifd = IFDs[0].Entrys.Single(x => x.EntryTag == 0x8769).Children[0] as JpgIFD;
            if (ifd != default && ifd.Entrys != null)
                ifd.SetEntry(tag, type, val);
        }

        /// <summary>
        /// 设置方向标签
        /// </summary>
        public void SetOrientation(ushort o)
        {
            var val = TiffConvert.GetBytes<ushort>(BitConverter.GetBytes, o);
            // Tag 0x112 is the TIFF Orientation tag, stored as one unsigned short.
            SetBaselineEntry(0x112, EntryType.UShort, val);
        }

        /// <summary>
        /// 制作厂商
        /// </summary>
        public void SetMake(string s)
        {
            var val = TiffConvert.GetBytes(s);
            SetBaselineEntry(0x010f, EntryType.String, val);
        }

        /// <summary>
        /// 相机型号
        /// </summary>
        public void SetModel(string s)
        {
            var val = TiffConvert.GetBytes(s);
            SetBaselineEntry(0x0110, EntryType.String, val);
        }

        /// <summary>
        /// 图像处理软件
        /// </summary>
        public void SetSoftware(string s)
        {
            var val = TiffConvert.GetBytes(s);
            SetBaselineEntry(0x0131, EntryType.String, val);
        }

        /// <summary>
        /// 焦距；保存6位小数
        /// </summary>
        public void SetFocalLength(double d)
        {
            var val = TiffConvert.GetURationalBytes(d, 1000000);
            // Tag 0x920A is FocalLength in the Exif IFD.
            SetExifEntry(0x920A, EntryType.URational, val);
        }

        /// <summary>
        /// 35mm等效焦距；单位整数
        /// </summary>
        public void Set35mmFocalLength(ushort o)
        {
            var val = TiffConvert.GetBytes<ushort>(BitConverter.GetBytes, o);
            // Tag 0xA405 is FocalLengthIn35mmFilm, stored as an unsigned short.
            SetExifEntry(0xA405, EntryType.UShort, val);
        }

        public void SetDateTimeOriginal(string time)
        {
            var s = TiffConvert.GetBytes(time);
            // Tag 0x9003 is DateTimeOriginal. The string is passed through as given, with no
            // format check.
            SetExifEntry(0x9003, EntryType.String, s);
        }

        public double GetFocalLength()
        {
            var val = GetExifValue(0x920A);
            // The focal length is an unsigned rational: a 4-byte numerator then a 4-byte denominator.
            return TiffConvert.ToURational(val);
        }

        /// <summary>
        /// 获取宽
        /// </summary>
        public double GetExifWidth()
        {
            var val = GetExifValue(0xA002);
            // Tag 0xA002 is PixelXDimension. Its first bytes are read as a 16-bit value and
            // widened to double.
            return TiffConvert.ToUInt16(val);
        }

        /// <summary>
        /// 获取高
        /// </summary>
        public double GetExifHeight()
        {
            // Tag 0xA003 is PixelYDimension, read the same way as the width.
            var val = GetExifValue(0xA003);
            return TiffConvert.ToUInt16(val);
        }

        public byte[] GetExifValue(ushort tag)
        {
            // Reads go through ExifIFD, not the 0x8769 lookup used by SetExifEntry, so this
            // returns null whenever ExifIFD has not been assigned.
            if (ExifIFD == null)
                return default;
            var collection = ExifIFD.Entrys.Where(x => x.EntryTag == tag);
            // A tag that is absent or appears more than once gives null instead of an exception.
            if (collection.Count() != 1)
                return default;
            return collection.Single().Value;
        }
    }
}
