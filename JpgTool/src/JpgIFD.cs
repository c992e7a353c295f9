/*
 * Parses and rebuilds one TIFF image file directory inside an Exif block, reading byte order
 * through Exif.TiffConvert. ParseBytes reads the two-byte entry count, builds a JpgIFDEntry for
 * each 12-byte record and follows the trailing next-directory offset into a chained JpgIFD. Before
 * parsing, it refuses any offset already used by a directory on the path up to the Exif node.
 * ToBytes lays out the count, the 12-byte entry heads, the next-directory pointer and then every
 * value longer than four bytes, with offsets counted from a caller-given base. SetEntry adds or
 * updates an entry by tag and type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace JpgTool 
{
	public class JpgIFD : IJpgNode
	{
		public int Position { get; private set; }
		public int Length { get; private set; }
		public string Tag { get { return "IFD"; } }
		public IJpgNode Parent { get; private set; }

		public List<JpgIFDEntry> Entrys { get; private set; } = new List<JpgIFDEntry>();

		public List<IJpgNode> Children { get { return Entrys.Select(x => x as IJpgNode).ToList(); } }

		public JpgExif Exif {
			get;
			private set;
		}

		public JpgIFD NextIFD { get; set; }

		/// <summary>
		/// Index this directory was read from, or -1 before parsing; IsOpenOffset compares new
		/// offsets against it to stop pointer loops.
		/// </summary>
		private int offset = -1;
		/// <summary>
		/// Directory whose next-directory pointer led here, letting loop checks walk back along a
		/// chain.
		/// </summary>
		private JpgIFD previous;

		public JpgIFD(IJpgNode parent)
		{
			Parent = parent;
			// Nested directories take their Exif from the parent so every level shares one
			// Position base and one TiffConvert.
			if (parent is JpgExif)
				Exif = parent as JpgExif;
			else if (parent is JpgIFDEntry)
				Exif = (parent as JpgIFDEntry).Exif;
			else if (parent is JpgSonyMakerNote)
				Exif = (parent as JpgSonyMakerNote).Exif;
			else
				throw new JpgToolException("IFD parent type error");
		}

		public void ParseBytes(byte[] bytes, int index)
		{
			// Checked before offset is recorded, so the check never matches this directory's own
			// earlier value.
			if (IsOpenOffset(index))
			{
				throw new JpgToolException("IFD offset loop");
			}
			offset = index;
			// Turns a TIFF-relative index into a file position by adding the Exif segment's
			// Position and a fixed 10.
			Position = Exif.Position + index + 10;
			byte[] tmp = new byte[2];
			byte[] tmpLong = new byte[4];
			Array.Copy(bytes, index, tmp, 0, 2);
			UInt16 entryNumber = Exif.TiffConvert.ToUInt16(tmp);

			// Two count bytes, 12 per entry and four next-pointer bytes, so 3 entries give 6 + 36
			// = 42.
			Length = 6 + entryNumber * 12;
			int startIndex = 0;
			for (int i = 0; i < entryNumber; i++)
			{
				startIndex = 2 + i * 12;
				// A record that fails to parse is logged and skipped, so Entrys can hold fewer
				// items than the stored count.
				try
				{
					JpgIFDEntry entry = new JpgIFDEntry(this);
					entry.ParseBytes(bytes, index + startIndex);
					Entrys.Add(entry);
				}
				catch (Exception e)
				{
					Log.Error("JpgIFD.ParseBytes error, " + e.Message);
				}
			}

			// The next-directory offset sits right after the last 12-byte record; zero ends the
			// chain.
			startIndex = 2 + entryNumber * 12;
			Array.Copy(bytes, index + startIndex, tmpLong, 0, 4);
			Int32 nextIfdOffset = Exif.TiffConvert.ToInt32(tmpLong);
			if (nextIfdOffset != 0)
			{
				// The chained directory keeps the same parent, and previous lets IsOpenOffset see
				// this directory too.
				NextIFD = new JpgIFD(Parent);
				NextIFD.previous = this;
				NextIFD.ParseBytes(bytes, nextIfdOffset);
			}
		}

		/// <summary>
		/// Walks from this node up through parents until the Exif node, checking every JpgIFD met
		/// and its previous chain; a directory at offset 8 whose next pointer is 8 is caught here.
		/// </summary>
		private bool IsOpenOffset(int index)
		{
			IJpgNode node = this;
			while (node != null && !(node is JpgExif))
			{
				for (JpgIFD ifd = node as JpgIFD; ifd != null; ifd = ifd.previous)
				{
					if (ifd.offset == index)
						return true;
				}
				node = node.Parent;
			}
			return false;
		}

		public byte[] ToBytes()
		{
			return ToBytes(0);
		}

		/// <summary>
		/// offset is where this directory will start, relative to the TIFF data; value offsets
		/// written below add it.
		/// </summary>
		public byte[] ToBytes(int offset)
		{
			//先构造所有的Entry的数据
			Dictionary<JpgIFDEntry, byte[]> dicEntry = new Dictionary<JpgIFDEntry, byte[]>();
			if (Entrys == null)
				return null;
			Entrys.ForEach(x => dicEntry[x] = x.ToBytes());

			//计算IFD的总长度
			int totalLen = dicEntry.Values.Sum(x => 12 + ((x.Length > 4) ? (x.Length) : 0)) + 6;

			//构建IFD的数据块
			byte[] result = new byte[totalLen];

			//写入Count
			byte[] entryNumberBytes = Exif.TiffConvert.GetBytes<ushort>(BitConverter.GetBytes, (ushort)Entrys.Count);
			result[0] = entryNumberBytes[0];
			result[1] = entryNumberBytes[1];


			// Without a NextIFD the four pointer bytes stay zero, ending the chain.
			if (NextIFD != null)
			{
				int nextIfdOffset = offset + totalLen;
				byte[] b = Exif.TiffConvert.GetBytes<uint>(BitConverter.GetBytes, (uint)nextIfdOffset);
				Array.Copy(b, 0, result, Entrys.Count * 12 + 2, 4);
			}

			//写入各个Entry数据
			int _offset = 6 + 12 * Entrys.Count;
			for (int i = 0; i < dicEntry.Count; i++)
			{
				JpgIFDEntry enrty = dicEntry.Keys.ToList()[i];
				byte[] entryBytes = dicEntry[enrty];

				byte[] b1 = Exif.TiffConvert.GetBytes<UInt16>(BitConverter.GetBytes, enrty.EntryTag);
				byte[] b2 = Exif.TiffConvert.GetBytes<UInt16>(BitConverter.GetBytes, (ushort)enrty.Type);
				byte[] b4 = Exif.TiffConvert.GetBytes<UInt32>(BitConverter.GetBytes, (uint)enrty.Length);
				byte[] entryHead = new byte[12];
				Array.Copy(b1, 0, entryHead, 0, 2);
				Array.Copy(b2, 0, entryHead, 2, 2);
				Array.Copy(b4, 0, entryHead, 4, 4);

				// Values of up to four bytes go inline in the head's last four bytes, left-aligned
				// with zeros after them.
				if (entryBytes.Length <= 4)
				{
					Array.Copy(entryBytes, 0, entryHead, 8, entryBytes.Length);
				}
				else
				{
					int valueOffset = _offset + offset;
					// Sub-directory entries are serialized again with their final position so
					// their inner offsets are correct; the length stays as measured above because
					// the base only changes pointer values.
					if (enrty.EntryTag == 0x8769 || enrty.EntryTag == 0xA005 || enrty.EntryTag == 0x8825)
					{
						entryBytes = enrty.ToBytes(valueOffset);
					}
					Array.Copy(Exif.TiffConvert.GetBytes<uint>(BitConverter.GetBytes, (uint)valueOffset), 0, entryHead, 8, 4);
					Array.Copy(entryBytes, 0, result, _offset, entryBytes.Length);
					_offset += entryBytes.Length;
				}

				int offsetHead = 2 + i * 12;
				Array.Copy(entryHead, 0, result, offsetHead, 12);
			}

			return result;
		}

		/// <summary>
		/// Matches on both tag and type; Single throws when more than one entry matches. Length is
		/// an element count, so 8 bytes as URational give 1.
		/// </summary>
		public void SetEntry(ushort tag, EntryType type, Byte[] value)
		{
			IEnumerable<JpgIFDEntry> _entrys = from x in Entrys where x.EntryTag == tag && x.Type == type select x;
			if (_entrys.Count() == 0)
			{
				JpgIFDEntry entry = new JpgIFDEntry(this)
				{
					EntryTag = tag,
					Type = type,
					Length = value.Length / type.Length(),
					Value = value
				};
				Entrys.Add(entry);
			}
			else
			{
				JpgIFDEntry entry = _entrys.Single();
				entry.Value = value;
                entry.Length = value.Length / type.Length();
            }
		}
	}
}
