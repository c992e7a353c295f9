/*
 * Shows POS text files and KML regions dropped onto the page on a shared map control.
 * Grid_DragEnter accepts only file drops. Grid_Drop then handles each file by its extension,
 * appending a POS list or a KML region to the map's collections, and redraws the map once after
 * all files. test runs the same handling on one fixed file path. Page_Loaded swaps the tip and
 * title texts for two version lines.
 */
using SollaDex.Device;
using SollaDex.KML;
using SollaDex.POS;
using SollaDex.UI.Control;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// Interaction logic for PlotMapPage.xaml
    /// </summary>
    public partial class PlotMapPage : Page
    {
        public PlotMapPage()
        {
            InitializeComponent();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get a drop effect; any other data shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }
        /// <summary>
        /// Runs the same steps as Grid_Drop on a single fixed path instead of on dropped files.
        /// </summary>
        public void test()
        {
            var path = @"C:\Users\briladex\Desktop\新建文件夹\1.txt";
            var files = new string[] { path };
            if (files.Length == 0)
                return;
            foreach (var file in files)
            {
                if (Path.GetExtension(file).ToUpper() == ".TXT")
                {
                    //Read pos
                    var reader = new POSFileParser();
                    reader.ParseFile(file);
                    var posList = reader.GetAllPOS();

                    if (posList.All(x => x.Direction != CameraDirection.None))
                    {
                        posList = posList.Select(x => POSManager.Transfer(x, x.Direction, DeviceManager.VirtualDevice.FlightManager.Offset)).ToList();
                    }
                    map.POSList.Add(posList);
                    map.ori_POSList.Add(posList.Where(x => x.Direction == CameraDirection.Down).ToList());

                    txtTip.Visibility = Visibility.Collapsed;
                }
                else if (Path.GetExtension(file).ToUpper() == ".KML")
                {
                    //paser kml
                    var kmlRegion = new KMLRegion();
                    string msg;
                    var result = kmlRegion.ReadFile(file, out msg);
                    if (result)
                    {
                        map.KMLList.Add(kmlRegion);
                        txtTip.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        MyMessageBox.Show(msg, "提示");
                    }
                }
                else
                {
                    MyMessageBox.Show("wrong file type", "提示");
                }
            }
            //进行刷新 重绘
            map.RefreshMap();
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            object dragdropData = e.Data.GetData(DataFormats.FileDrop, false);
            // Data that is not a file list, or an empty list, ends the handler without refreshing
            // the map.
            if (!(dragdropData is string[]))
                return;
            string[] files = (string[])dragdropData;
            if (files.Length == 0)
                return;

            foreach (var file in files)
            {
                // Extensions are compared upper-cased, so ".txt" and ".TXT" both count as POS
                // files.
                if (Path.GetExtension(file).ToUpper() == ".TXT")
                {
                    //Read pos
                    var reader = new POSFileParser();
                    reader.ParseFile(file);
                    var posList = reader.GetAllPOS();

                    // The offset transfer is applied only when every record has a direction, so a
                    // single record with CameraDirection.None leaves the whole file untransformed.
                    // An empty list passes this check, because All is true when there are no
                    // items.
                    if (posList.All(x => x.Direction != CameraDirection.None))
                    {
                        posList = posList.Select(x => POSManager.Transfer(x, x.Direction, DeviceManager.VirtualDevice.FlightManager.Offset)).ToList();
                    }
                    // Each file is added as its own list, so several dropped files stay separate;
                    // ori_POSList keeps only that list's downward records.
                    map.POSList.Add(posList);
                    map.ori_POSList.Add(posList.Where(x => x.Direction == CameraDirection.Down).ToList());

                    txtTip.Visibility = Visibility.Collapsed;
                }
                else if (Path.GetExtension(file).ToUpper() == ".KML")
                {
                    //paser kml
                    var kmlRegion = new KMLRegion();
                    string msg;
                    // A KML file that fails to read is reported with the reader's message and is
                    // not added to the map.
                    var result = kmlRegion.ReadFile(file, out msg);
                    if (result)
                    {
                        map.KMLList.Add(kmlRegion);
                        txtTip.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        MyMessageBox.Show(msg, "提示");
                    }
                }
                else
                {
                    // Any other extension is reported, and the loop goes on with the remaining
                    // files.
                    MyMessageBox.Show("wrong file type", "提示");
                }
            }

            // The map is redrawn once, after all dropped files have been handled.
            map.RefreshMap();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // For the TTA and ATL version lines, the tip and title are replaced with alternate
            // resources; other lines keep their existing texts.
            if (Config.VersionLine == "TTA" ||
                 Config.VersionLine == "ATL")
            {
                txtTip.Text = this.FindResource("dragPOSorKML2") as string;
                lblTitle.Content = this.FindResource("sharePOSMap2") as string;
            }
        }

        private void Label2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
