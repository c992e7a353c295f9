/*
 * Parses a JPEG byte stream from its start marker into a list of marker segments and a final scan
 * stream, and writes it back. ParseBytes walks markers, turning APP1 segments with the Exif or XMP
 * header into JpgExif or JpgXmp and others into plain JpgApp, until the SOS marker hands the rest
 * to JpgStream. The same class serves thumbnails found inside Exif, with positions then based on
 * the Exif segment. ToBytes joins the start marker, segments and stream into a buffer rounded up
 * to a 4096-byte boundary. NewXmp, SetXmp and SetExif swap the metadata segments kept in Apps.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace JpgTool 
{
	public class JpgImage : IJpgNode, IDisposable
	{
		public int Position { get; private set; }
		public int Length { get; private set; }
		public string Tag { get { return "Image"; } }
		public IJpgNode Parent { get; private set; }
		public List<JpgApp> Apps { get; set; } = new List<JpgApp>();
		public List<IJpgNode> Children { get { return new Func<List<IJpgNode>>(() => { List<IJpgNode> children = new List<IJpgNode>(); Apps.ForEach(x => children.Add(x)); children.Add(Stream); return children; })(); } }

		public JpgExif Exif {get; set;}
		public JpgXmp Xmp { get; set; }
		public JpgStream Stream { get; set; }

		public JpgImage(IJpgNode parent)
		{
			Parent = parent;
		}

		public void ParseBytes(byte[] bytes, int index)
		{
			if (Parent is JpgFile)
			{
				Position = index;
			}
			else if (Parent is JpgIFDEntry)
			{
				JpgIFDEntry entry = Parent as JpgIFDEntry;
				// A thumbnail index is relative to the TIFF data, so the Exif base and 10 are
				// added.
				Position = (int)index + entry.Exif.Position + 10;
			}

			// Skips the two start-of-image bytes.
			index += 2;

			bool _hasSs = false;

			//应用段
			while (index < bytes.Length - 1)
			{
				//跳过填充符
				if (bytes[index] != 0xFF)
				{
					index += 1;
					continue;
				}
				index += 1;

				//除无内容段，其它段落都以两字节长度开头
				if (bytes[index] == 0x00 || bytes[index] == 0xFF)
				{
					index += 1;
					continue;
				}

				//不需要解析的图像数据
				if (bytes[index] == 0xDA)
				{
					_hasSs = true;
					// Steps back so the stream starts at the 0xFF of FF DA.
					index -= 1;
					Stream = new JpgStream(this);
					Stream.ParseBytes(bytes, index);
					index += Stream.Length;
					break;
				}

				//解析段落
				index -= 1;
				JpgApp app = new JpgApp(this);

				if (bytes[index + 1] == 0xE1)
				{
					// The header text starts four bytes in, after the two marker bytes and two
					// length bytes.
					if (Encoding.ASCII.GetString(bytes, index + 4, JpgExif.Head.Length) == JpgExif.Head)
					{
						app = new JpgExif(this);
						Exif = app as JpgExif;
					}
					else if (Encoding.ASCII.GetString(bytes,index + 4, JpgXmp.Head.Length) == JpgXmp.Head)
					{
						app = new JpgXmp(this);
						if (Xmp == null)
						{
							Xmp = app as JpgXmp;
						}
						else
						{
							// Later XMP segments are parsed only to skip their length and are not
							// added to Apps, so they are dropped when written back.
							app.ParseBytes(bytes, index);
							index += app.Length + 2;
							continue;
						}
					}
				}

				app.ParseBytes(bytes, index);
				Apps.Add(app);
				index += app.Length + 2;
			}

			if (!_hasSs)
			{
				throw new JpgToolException("Not find start symbol of jpg stream");
			}

			this.Length = index - this.Position;
		}

		public byte[] ToBytes()
		{
			List<byte[]> list = Apps.Select(x => x.ToBytes()).ToList();
			byte[] streamBytes = Stream.ToBytes();

			int lenth = list.Sum(x => x.Length) + streamBytes.Length + 2;
			// Rounds up to the next multiple of 4096, always adding room: 5000 gives 8192 and 4096
			// also gives 8192, the spare bytes left zero.
			byte[] tmp = new byte[lenth - lenth % 4096 + 4096];

			//填充SOI符号
			tmp[0] = 0xFF;
			tmp[1] = 0xD8;

			//填充应用段
			int _offset = 2;
			for (int i = 0; i < list.Count; i++)
			{
				Array.Copy(list[i], 0, tmp, _offset, list[i].Length);
				_offset += list[i].Length;
			}

			//填充Stream
			Array.Copy(streamBytes, 0, tmp, _offset, streamBytes.Length);

			return tmp;
		}

        public void NewXmp()
        {
            //删除全部Xmp节点
            if (Xmp != null && Apps.Contains(Xmp))
            {
                Apps.Remove(Xmp);
            }

            Xmp = new JpgXmp(this);
            Xmp.Init();
            Apps.Add(Xmp);
        }

        /// <summary>
        /// A null argument only removes the current XMP segment.
        /// </summary>
        public void SetXmp(JpgXmp xmp)
        {
            //删除全部Xmp节点
            if (Xmp != null && Apps.Contains(Xmp))
            {
                Apps.Remove(Xmp);
                Xmp = null;
            }

            if(xmp != null)
            {
                Xmp = xmp;
                Apps.Add(Xmp);
            }
        }

        public void SetExif(JpgExif exif)
        {
            //删除Exif节点
            if (Exif != null && Apps.Contains(Exif))
            {
                Apps.Remove(Exif);
                Exif = null;
            }

            if (exif != null)
            {
                Exif = exif;
                Apps.Add(Exif);
            }
        }

        /// <summary>
        /// Each segment is disposed and its slot set to null, leaving the list's count unchanged.
        /// </summary>
        public void Dispose()
        {
            if (Apps.Any())
            {
                for (int i = 0; i < Apps.Count; i++)
                {
                    Apps[i].Dispose();
                    Apps[i] = null;
                }
            }
        }

	}
}
