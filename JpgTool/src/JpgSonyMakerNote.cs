/*
 * Keeps a maker note as raw bytes for writing back while also parsing the directory stored inside
 * it for reading. The first maker note created for an Exif block is registered as
 * Exif.SonyMakerNote. ToBytes returns the buffer as read, so changes to ChildIFD entries do not
 * reach the output.
 */
using System;
using System.Collections.Generic;

namespace JpgTool
{
    public class JpgSonyMakerNote : IJpgNode
    {
        public int Position { get; private set; }
        public int Length { get;  private set; }
        public string Tag { get { return $"Sony Maker Note"; } }
        public IJpgNode Parent { get { return ParentEntry; } }
        public List<IJpgNode> Children { get { return new List<IJpgNode> { ChildIFD }; } }
        public JpgExif Exif { get; private set; }
        public JpgIFDEntry ParentEntry { get; private set; }
        public JpgIFD ChildIFD { get; private set; }
        public byte[] Buffer { get; private set; }

        public JpgSonyMakerNote(JpgIFDEntry entry)
        {
            ParentEntry = entry;
            Exif = entry.Exif;
            if (Exif.SonyMakerNote == null)
            {
                Exif.SonyMakerNote = this;
            }
        }

        public void ParseBytes(byte[] bytes, int index)
        {
            Position = Exif.Position + (int)index + 10;
            // Takes the parent record's element count as the byte length.
            Length = ParentEntry.Length;
            Buffer = new byte[Length];
            Array.Copy(bytes, index, Buffer, 0, Buffer.Length);
            ChildIFD = new JpgIFD(this);
            // The inner directory starts 12 bytes into the note, after its header text.
            ChildIFD.ParseBytes(bytes, index + 12);
        }

        public byte[] ToBytes()
        {
            return Buffer;
        }
    }
}
