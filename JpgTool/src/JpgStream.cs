/*
 * Holds the JPEG data from the SOS marker through the end-of-image marker as one opaque buffer.
 * ParseBytes scans for FF D9, skipping FF 00 stuffing and FF FF fill, then copies the whole range;
 * ToBytes returns it unchanged.
 */
using System;
using System.Collections.Generic;

namespace JpgTool 
{
	public class JpgStream : IJpgNode
	{
		int position;

		public int Position { get { return position; } }
		public int Length { get { return Buffer.Length; } }
		public string Tag { get { return "Stream"; } }
		public IJpgNode Parent { get { return Image; } }
		public List<IJpgNode> Children { get { return null; } }

		public byte[] Buffer { get; set; }
		public JpgImage Image { get; set; }

		public JpgStream(JpgImage image)
		{
			Image = image;
		}

		public void ParseBytes(byte[] bytes, int index)
		{
			position = index;
            // Skips the FF DA bytes themselves.
            index += 2;

			bool _hasSof = false;

			//扫描段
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

				//结束扫描
				if (bytes[index] == 0xD9)
				{
					_hasSof = true;
                    // Steps past D9 so the buffer ends with FF D9.
                    index += 1;
                    break;
				}
			}

			if (_hasSof)
			{
				Buffer = new byte[index - position];
				Array.Copy(bytes, position, Buffer, 0, Buffer.Length);
			}
			else
			{
				throw new JpgToolException("Not find end symbol of jpg stream");
			}
		}

		public byte[] ToBytes()
		{
			return Buffer;
		}
	}
}
