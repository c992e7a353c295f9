/*
 * Represents an XMP APP1 segment as an XDocument whose rdf:Description element holds properties as
 * attributes. ParseBytes lets JpgApp fill Buffer, cuts out the x:xmpmeta element and re-stamps the
 * namespace declarations and toolkit attribute; Init builds an empty document instead. Get, Set
 * and Check read, write and remove attributes on that element. ToBytes serializes the document and
 * builds a complete segment with marker, length, header, space padding and xpacket tail. Init or
 * ParseBytes must run before the other members, because xdoc and desc are null until then.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Xml;



namespace JpgTool
{
    public class JpgXmp : JpgApp
    {
		/// <summary>
		/// Matched against the APP1 payload to tell XMP segments from others.
		/// </summary>
		public static readonly string Head = "http://ns.adobe.com/xap/1.0/";
		public static readonly string Declaration = "<?xpacket begin=\"   \" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>";
		public static readonly string Tail = "<?xpacket end=\"w\"?>";

		public static readonly XNamespace nsX = "adobe:ns:meta/";
		public static readonly XNamespace nsRdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
		public static readonly XNamespace nsTiff = "http://ns.adobe.com/tiff/1.0/";
		public static readonly XNamespace nsExif = "http://ns.adobe.com/exif/1.0/";
		public static readonly XNamespace nsXmp = "http://ns.adobe.com/xap/1.0/";
		public static readonly XNamespace nsXmpMM = "http://ns.adobe.com/xap/1.0/mm/";
		public static readonly XNamespace nsDc = "http://purl.org/dc/elements/1.1/";
		public static readonly XNamespace nsCrs = "http://ns.adobe.com/camera-raw-settings/1.0/";
		public static readonly XNamespace nsBrirerel = "http://www.brirerel.com/drone-brirerel/1.0/";
		public static readonly XNamespace nsShare = "http://www.lanbelio.com/";

		public override string Tag { get { return "XMP"; } }

		private XDocument xdoc;
		/// <summary>
		/// Description element that every Get, Set and Check reads or changes.
		/// </summary>
		private XElement desc;

		public JpgXmp(JpgImage image) : base(image)
		{
		}

		public void Init()
        {
			xdoc = new XDocument();
			XElement x = new XElement(nsX + "xmpmeta", new XAttribute(XNamespace.Xmlns + "x", nsX.NamespaceName), new XAttribute(nsX + "xmptk", $"JpgTool {JpgToolInfo.Version}"), new XAttribute(nsX + "at", "tticbjzp"));
			xdoc.Add(x);
			XElement rdf = new XElement(nsRdf + "RDF", new XAttribute(XNamespace.Xmlns + "rdf", nsRdf.NamespaceName));
			x.Add(rdf);
			desc = new XElement(nsRdf + "Description", new XAttribute(nsRdf + "about", "BRIREREL Meta Data")
				, new XAttribute(XNamespace.Xmlns + "tiff", nsTiff.NamespaceName)
				, new XAttribute(XNamespace.Xmlns + "exif", nsExif.NamespaceName)
				, new XAttribute(XNamespace.Xmlns + "xmp", nsXmp.NamespaceName)
				, new XAttribute(XNamespace.Xmlns + "xmpMM", nsXmpMM.NamespaceName)
				, new XAttribute(XNamespace.Xmlns + "dc", nsDc.NamespaceName)
				, new XAttribute(XNamespace.Xmlns + "crs", nsCrs.NamespaceName)
				, new XAttribute(XNamespace.Xmlns + "drone-brirerel", nsBrirerel.NamespaceName)
				, new XAttribute(XNamespace.Xmlns + "share", nsShare.NamespaceName)
				, new XAttribute(nsShare + "toolkit", $"JpgTool {JpgToolInfo.Version}"));
			rdf.Add(desc);
		}

		public string Get(XNamespace ns, string name)
		{
			return this.Get(ns + name);
		}

		public string Get(XName name)
		{
			XAttribute attr = this.desc.Attribute(name);
			if (attr == null)
			{
				return null;
			}
			else
			{
				return attr.Value;
			}
		}

		/// <summary>
		/// Removes the attribute if present; an absent one is a no-op.
		/// </summary>
		public void Check(XNamespace ns, string name)
		{
			XAttribute attr = this.desc.Attribute(ns + name);
			if (attr != null)
			{
				attr.Remove();
			}
		}

        public void Set(XNamespace ns, string name, string value)
        {
            this.Set(ns + name, value);
        }

		/// <summary>
		/// Adds the attribute when absent, otherwise replaces its value.
		/// </summary>
		public void Set(XName name, string value)
		{
			XAttribute attr = desc.Attribute(name);
			if (attr == null)
			{
				desc.Add(new XAttribute(name, value));
			}
			else
			{
				attr.Value = value;
			}
		}

		public override void ParseBytes(byte[] bytes, int index)
		{
			base.ParseBytes(bytes, index);
			string xmpString = System.Text.Encoding.UTF8.GetString(this.Buffer);
			int xmpIndex = xmpString.IndexOf("<x:xmpmeta");
			int xmpEndIndex = xmpString.IndexOf("</x:xmpmeta>");
			if (xmpIndex == -1 || xmpEndIndex == -1)
			{
				throw new JpgToolException("Not find xmp content");
			}

			// 12 is the length of "</x:xmpmeta>", so the closing tag stays in the cut.
			xmpString = xmpString.Substring(xmpIndex, xmpEndIndex - xmpIndex + 12);
			xdoc = XDocument.Parse(xmpString);
			// Takes the first child of the root's first child as Description; a non-element node
			// in either place leaves null.
			desc = (xdoc.Root.FirstNode as XElement).FirstNode as XElement;

			desc.SetAttributeValue(nsRdf + "about", "BRIREREL Meta Data");
			desc.SetAttributeValue(XNamespace.Xmlns + "tiff", nsTiff.NamespaceName);
			desc.SetAttributeValue(XNamespace.Xmlns + "exif", nsExif.NamespaceName);
			desc.SetAttributeValue(XNamespace.Xmlns + "xmp", nsXmp.NamespaceName);
			desc.SetAttributeValue(XNamespace.Xmlns + "xmpMM", nsXmpMM.NamespaceName);
			desc.SetAttributeValue(XNamespace.Xmlns + "dc", nsDc.NamespaceName);
			desc.SetAttributeValue(XNamespace.Xmlns + "crs", nsCrs.NamespaceName);
			desc.SetAttributeValue(XNamespace.Xmlns + "drone-brirerel", nsBrirerel.NamespaceName);
			desc.SetAttributeValue(XNamespace.Xmlns + "share", nsShare.NamespaceName);
			desc.SetAttributeValue(nsShare + "toolkit", $"JpgTool {JpgToolInfo.Version}");
		}

		public override byte[] ToBytes()
		{
			byte[] middle;
			using (MemoryStream ms = new MemoryStream())
			{
				XDocument tmpDoc = new XDocument(xdoc);
				XmlWriterSettings xws = new XmlWriterSettings() { Indent = true, NewLineChars = "\r\n" };

				XmlWriter writer = XmlWriter.Create(ms, xws);
				tmpDoc.Save(writer);

				writer.Flush();
				writer.Close();

				List<byte> list = new List<byte>(ms.ToArray());
				List<byte> Tmp_List = new List<byte>();
				for (int i = 43; i < list.Count; i++)
				{
					Tmp_List.Add(list[i]);
					// A line feed is added after each quote followed by a space, so a="1" b="2"
					// puts b on its own line.
					if (i < list.Count - 1 && list[i] == 0x22 && list[i + 1] == 0x20)
					{
						Tmp_List.Add(0x0A);
					}
				}
				middle = Tmp_List.ToArray();
			}

			byte[] xmpHead = System.Text.Encoding.ASCII.GetBytes(Head);
			byte[] xmpTail = System.Text.Encoding.ASCII.GetBytes(Tail);

			// Rounds up to a multiple of 256, always adding room: 1000 gives 1024 and 1024 gives
			// 1280.
			int totalLen = middle.Length + xmpHead.Length + xmpTail.Length + 10;
			int App1MarkerLength = totalLen - totalLen % 256 + 256;

			// The length field leaves out the two marker bytes and is written big-endian.
			byte[] bytesLength = System.BitConverter.GetBytes((ushort)(App1MarkerLength - 2));
			if (System.BitConverter.IsLittleEndian)
			{
				bytesLength = bytesLength.Reverse().ToArray();
			}

			byte[] result = new byte[App1MarkerLength];
			for (int i = 0; i < result.Length; i++)
			{
				// Spaces fill all bytes between the body and the tail as padding.
				result[i] = 0x20;
			}

			result[0] = 0xFF;
			result[1] = 0xE1;

			result[2] = bytesLength[0];
			result[3] = bytesLength[1];

			int index = 4;
			System.Array.Copy(xmpHead, 0, result, index, xmpHead.Length);
			index += xmpHead.Length;

			//字符分割符
			result[index] = 0x00;
			index += 1;

			System.Array.Copy(middle, 0, result, index, middle.Length);
			
			// The tail goes at the very end; the 10 in totalLen covers four marker and length
			// bytes and the separator, leaving at least five spaces before it.
			index = result.Length - xmpTail.Length;
			System.Array.Copy(xmpTail, 0, result, index, xmpTail.Length);

			return result;
		}
    }
}
