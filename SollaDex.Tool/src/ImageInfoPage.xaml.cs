/*
 * Shows the structure and XMP metadata of a JPEG dropped onto the page. The drop handler reads the
 * whole file into memory once and uses those bytes twice. JpgFile.LoadBytes builds the tree shown
 * in treeJpgStruct, and GetXMP scans the same buffer for an XMP packet. When a packet parses, its
 * XML text goes to txtXMP and the attributes of one nested element go to dgXMP; otherwise txtXMP
 * shows a notice and dgXMP is emptied.
 */
using JpgTool;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace SollaDex.Tool
{
    /// <summary>
    /// ImageInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class ImageInfoPage : Page
    {
        public ImageInfoPage(bool isw = true)
        {
            InitializeComponent();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.All;
            else
                e.Effects = DragDropEffects.None;
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            var obj = e.Data.GetData(DataFormats.FileDrop, false);
            if (!(obj is string[]))
            {
                return;
            }

            var files = (string[])obj;
            if (files.Length == 0)
            {
                return;
            }

            // Only the first dropped file is used, and only when its extension is .jpg in any
            // letter case; anything else leaves the page as it was.
            string path = files[0];
            if (Path.GetExtension(path).ToLower() != ".jpg")
            {
                return;
            }

            txtPath.Text = path;

            byte[] bytes;
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
            }
            var jpg = JpgFile.LoadBytes(bytes);
            treeJpgStruct.ItemsSource = null;
            treeJpgStruct.ItemsSource = new List<JpgTool.JpgFile> { jpg };

            var xml = GetXMP(bytes);
            if (xml == null)
            {
                txtXMP.Text = "没有XMP信息";
                dgXMP.ItemsSource = null;
                return;
            }

            using (var msTempHere = new MemoryStream())
            {
                xml.Save(msTempHere);
                msTempHere.Position = 0;
                using (StreamReader srTempHere = new StreamReader(msTempHere))
                {
                    txtXMP.Text = srTempHere.ReadToEnd();
                }
            }

            // The grid lists the attributes of the element two levels below the root, reached
            // through the first node at each level.
            var attributes = ((xml.Root.FirstNode as XElement).FirstNode as XElement).Attributes().ToList();
            dgXMP.ItemsSource = attributes;
        }
        
        private XDocument GetXMP(byte[] buffer)
        {
            // ASCII decoding maps each byte to exactly one char, so the indexes found here are
            // byte offsets into buffer and can be reused for the UTF-8 decode below.
            string str = Encoding.ASCII.GetString(buffer);
            int start = str.IndexOf("<x:xmpmeta");
            int end = str.IndexOf("</x:xmpmeta>");
            if (start == -1 || end == -1)
            {
                return null;
            }
            // Moves end past the closing tag: a closing tag found at offset 500 gives end 512, so
            // the decoded range runs from start up to byte 511.
            end += "</x:xmpmeta>".Length;

            try
            {
                str = Encoding.UTF8.GetString(buffer, start, end - start);
                // Text that is not well-formed XML is treated as no XMP.
                return XDocument.Parse(str);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Raised when the closing tag comes before the opening one, which makes the byte
                // count negative; this is also reported as no XMP.
                return null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }
    }
}
