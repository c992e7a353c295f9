/*
 * Reads one 12-byte directory record of tag, type, count and value-or-offset, and keeps either its
 * raw value or a child node. Tags 0x8769, 0xA005 and 0x8825 lead to a nested JpgIFD, 0x0201 to an
 * embedded JpgImage, and 0x927C whose data starts with "SONY" to a JpgSonyMakerNote; every other
 * tag, and a maker note that fails to parse, keeps its bytes in Value. ToBytes returns the first
 * child's bytes or Value and resets Length to match.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JpgTool 
{
	public class JpgIFDEntry : IJpgNode
	{
		public int Position { get; private set; }
		public int Length { get; set; }
		public string Tag { get { return $"Entry{EntryTag:X4}"; } }
		public IJpgNode Parent { get { return IFD; } }
		public List<IJpgNode> Children { get; private set; } = new List<IJpgNode>();

		public JpgIFD IFD { get; set; }
		public JpgExif Exif { get { return IFD.Exif; } }
		public UInt16 EntryTag { get; set; }
		public EntryType Type { get; set; }

		public JpgIFDEntry(JpgIFD ifd)
		{
			IFD = ifd;
		}

		public void ParseBytes(byte[] bytes, int index)
		{
			Position = Exif.Position + (int)index + 10;
			byte[] tmp = new byte[2];
			byte[] tmpLong = new byte[4];
			Array.Copy(bytes, index, tmp, 0, 2);
			EntryTag = Exif.TiffConvert.ToUInt16(tmp);
			Array.Copy(bytes, index + 2, tmp, 0, 2);
			Type = (EntryType)Exif.TiffConvert.ToUInt16(tmp);
			Array.Copy(bytes, index + 4, tmpLong, 0, 4);
			Length = Exif.TiffConvert.ToInt32(tmpLong);

			int expansion = Type.Length();
			// Byte size of the value, e.g. 3 UShort elements make 6 bytes, too many for the inline
			// field.
			int totalLen = Length * expansion;

			//exifIFD偏移
			if (EntryTag == 0x8769 || EntryTag == 0xA005 || EntryTag == 0x8825)
			{
				Array.Copy(bytes, index + 8, tmpLong, 0, 4);
				int entryOffset = Exif.TiffConvert.ToInt32(tmpLong);
				JpgIFD _ifd = new JpgIFD(this);
				_ifd.ParseBytes(bytes, entryOffset);
				Children.Add(_ifd);

				if (EntryTag == 0x8769)
				{
					Exif.ExifIFD = _ifd;
				}

				// Throws as soon as the sub directory carries a chained next directory.
				while (_ifd.NextIFD != null)
				{
					throw new JpgToolException("Entry has more than one sub ifd");
				}

				return;
			}

			//缩略图偏移
			if (EntryTag == 0x0201)
			{
				Array.Copy(bytes, index + 8, tmpLong, 0, 4);
				int thunOffset = Exif.TiffConvert.ToInt32(tmpLong);

				JpgImage image = new JpgImage(this);
				image.ParseBytes(bytes, thunOffset);
                Children.Add(image);
				return;
			}

            //Sony厂家标准
            if (EntryTag == 0x927C)
            {
                Array.Copy(bytes, index + 8, tmpLong, 0, 4);
                int makeOffset = Exif.TiffConvert.ToInt32(tmpLong);
                // If the offset lies outside the array, GetString throws, namespc stays empty and
                // the record falls through to plain value handling.
                string namespc = "";
                try
                {
                    namespc = Encoding.ASCII.GetString(bytes, makeOffset, 4);
                }
                catch (Exception)
                {
                }
                if (namespc == "SONY")
                {
                    try
                    {
                        // The flag is raised only while the maker note parses and is cleared on
                        // both success and failure; after a failure the record is stored as a raw
                        // value.
                        Exif.TiffConvert.IsSonyMakerNote = true;
                        JpgSonyMakerNote sonyMakerNote = new JpgSonyMakerNote(this);
                        sonyMakerNote.ParseBytes(bytes, makeOffset);
                        Children.Add(sonyMakerNote);
                        Exif.TiffConvert.IsSonyMakerNote = false;
                        return;
                    }
                    catch (Exception)
                    {
                        Exif.TiffConvert.IsSonyMakerNote = false;
                    }
                }
            }

            //数据内容
			if (totalLen > 4)
			{
				Array.Copy(bytes, index + 8, tmpLong, 0, 4);
				int valueOffset = Exif.TiffConvert.ToInt32(tmpLong);
				Value = new byte[totalLen];
				Array.Copy(bytes, valueOffset, Value, 0, Value.Length);
				return;
			}

			// Up to four bytes sit in the field itself.
			Value = new byte[totalLen];
			Array.Copy(bytes, index + 8, Value, 0, Value.Length);



		}

		public byte[] ToBytes()
		{
			if (Children.Count != 0)
			{
				// A child counts as one element, the pointer written in its place.
				Length = 1;
				return Children[0].ToBytes();
			}
			else
			{
				Length = Value.Length / Type.Length();
				return Value;
			}
		}

		public byte[] ToBytes(int offset)
		{
			// Only valid when the first child is a JpgIFD, as for the three sub-directory tags.
			return (Children[0] as JpgIFD).ToBytes(offset);
		}

		public Byte[] Value { get; set; }
	}
}
