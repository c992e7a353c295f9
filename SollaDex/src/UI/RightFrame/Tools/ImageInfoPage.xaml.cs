/*
 * Shows the internal structure and XMP metadata of a JPEG dropped onto the page. Grid_Drop reads
 * the whole file into memory and passes the bytes to JpgFile.LoadBytes to build the structure
 * tree. It passes the same bytes to GetXMP, which cuts out the XMP packet as an XDocument. The
 * packet is shown as raw XML, and the attributes of its first nested element are listed in a grid;
 * when no packet is found, the text shows a notice and the grid is emptied. The private test
 * method repeats these steps for a fixed path.
 */
using JpgTool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.IO;
using System.Xml.Linq;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// ImageInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class ImageInfoPage : Page
    {
        public ImageInfoPage(bool isw=true)
        {
            InitializeComponent();
        }

        private void test(bool isw)
        {
            string path = ""; 
            // When isw is false, path stays empty and the FileStream constructor below throws.
            if(isw)
            {
                 path = @"C:\Users\My\Desktop\test\1\DSC00002fanpai.JPG";
            }
            

            txtPath.Text = path;

            byte[] buffer;

            using (FileStream jpgFs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                buffer = new byte[jpgFs.Length];
                jpgFs.Read(buffer, 0, buffer.Length);
            }

            JpgFile jpgFile = JpgFile.LoadBytes(buffer);
            // Clearing first drops the previous file's tree before the new single-root list is
            // bound.
            treeJpgStruct.ItemsSource = null;
            treeJpgStruct.ItemsSource = new List<JpgFile>() { jpgFile };

            XDocument xmp = GetXMP(buffer);

            if (xmp == null)
            {
                txtXMP.Text = "没有XMP信息";
                dgXMP.ItemsSource = null;
                return;
            }

            // Serializing the XDocument gives indented XML text for the text box.
            using (MemoryStream ms = new MemoryStream())
            {
                xmp.Save(ms);
                // Save leaves the stream at its end, so it is rewound; without this, ReadToEnd
                // would return an empty string.
                ms.Position = 0;

                using (StreamReader sr = new StreamReader(ms))
                {
                    txtXMP.Text = sr.ReadToEnd();
                }
            }

            // Takes the first child element of the first child of the root, so only that element's
            // attributes reach the grid.
            var desc = (xmp.Root.FirstNode as XElement).FirstNode as XElement;
            var attributeList = desc.Attributes().ToList();
            dgXMP.ItemsSource = attributeList;
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            //整形状态判断
            if (e.Data.GetDataPresent(DataFormats.FileDrop))    //文件拖拽后鼠标形状判断 
                e.Effects = DragDropEffects.All;
            else
                e.Effects = DragDropEffects.None;
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            // The pattern match fails, and the drop is ignored, when the dragged data is not a
            // file list.
            if (!(e.Data.GetData(DataFormats.FileDrop, false) is string[] allFiles))
            {
                return;
            }

            if (allFiles.Length == 0)
            {
                return;
            }

            // Only the first dropped file is used when several are dropped.
            string path = allFiles[0];

            // The comparison is case-insensitive, so ".JPG" passes, but ".jpeg" is rejected.
            if (System.IO.Path.GetExtension(path).ToLower() != ".jpg")
            {
                return;
            }

            txtPath.Text = path;

            byte[] buffer;

            using (FileStream jpgFs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                buffer = new byte[jpgFs.Length];
                jpgFs.Read(buffer, 0, buffer.Length);
            }

            JpgFile jpgFile = JpgFile.LoadBytes(buffer);
            treeJpgStruct.ItemsSource = null;
            treeJpgStruct.ItemsSource = new List<JpgFile>() { jpgFile };

            XDocument xmp = GetXMP(buffer);

            if (xmp == null)
            {
                txtXMP.Text = "没有XMP信息";
                dgXMP.ItemsSource = null;
                return;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                xmp.Save(ms);
                ms.Position = 0;

                using (StreamReader sr = new StreamReader(ms))
                {
                    txtXMP.Text = sr.ReadToEnd();
                }
            }

            var desc = (xmp.Root.FirstNode as XElement).FirstNode as XElement;
            var attributeList = desc.Attributes().ToList();
            dgXMP.ItemsSource = attributeList;
        }

        /// <summary>
        /// Decodes the whole file as UTF-8 and cuts out the text from the
        /// first "&lt;x:xmpmeta" to the first "&lt;/x:xmpmeta&gt;". Returns null when either tag is
        /// missing or the cut-out text cannot be parsed.
        /// </summary>
        private XDocument GetXMP(byte[] buffer)
        {
            string bufferString = Encoding.UTF8.GetString(buffer);
            int s = bufferString.IndexOf("<x:xmpmeta");
            int e = bufferString.IndexOf("</x:xmpmeta>");

            if (s == -1 || e == -1)
            {
                return null;
            }

            // Moves e past the closing tag so that it is included. For example, s = 100 and a tag
            // found at 900 give e = 912 and a 812-character cut.
            e += ("</x:xmpmeta>").Length;

            try
            {
                // If the closing tag comes before the opening one, e - s is negative and Substring
                // throws; the catch below turns that into null.
                bufferString = bufferString.Substring(s, e - s);

                // Parse throws on text that is not well-formed XML; that is treated as no XMP.
                return XDocument.Parse(bufferString);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hides this page rather than navigating away from it.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
