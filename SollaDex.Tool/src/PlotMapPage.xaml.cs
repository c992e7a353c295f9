/*
 * Draws POS tracks and KML regions dropped onto the page on the map control. Each .txt file is
 * parsed into a list of positions, which may be transformed by the virtual device's flight offset,
 * and the list is added to map.POSList as one entry. Each .kml file is read into a KMLRegion and
 * added to map.KMLList. Files of any other type, and KML files that fail to read, produce a
 * message box and are skipped while the remaining files are still handled. The map is redrawn once
 * after all files, and the hint text is hidden as soon as one file loads.
 */
using SollaDex.Device;
using SollaDex.KML;
using SollaDex.POS;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.Tool
{
    /// <summary>
    /// PlotMapPage.xaml 的交互逻辑
    /// </summary>
    public partial class PlotMapPage : Page
    {
        public PlotMapPage()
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

        /// <summary>
        /// Runs the same loading path as Grid_Drop for a single fixed file path.
        /// </summary>
        public void test()
        {
            string path = @"C:\Users\user\Desktop\新建文件夹\1.txt";
            var files = new string[] { path };
            if (files.Length == 0)
            {
                return;
            }

            foreach (string filePath in files)
            {
                // Extensions are compared in upper case, so .txt, .TXT and .Txt all match.
                if (System.IO.Path.GetExtension(filePath).ToUpper() == ".TXT")
                {
                    POSFileParser _posFileParser = new POSFileParser();
                    _posFileParser.ParseFile(filePath);
                    var posList = _posFileParser.GetAllPOS();
                    // Tracks are converted only when every position has a direction; otherwise the
                    // file is plotted as read.
                    if (posList.All(x => x.Direction != CameraDirection.None))
                    {
                        // Each position is passed to POSManager.Transfer with its own direction
                        // and the flight manager's offset, and the results replace the list.
                        posList = posList.Select(x => POSManager.Transfer(x, x.Direction, Device.DeviceManager.VirtualDevice.FlightManager.Offset)).ToList();
                    }
                    // Each file adds its own list, so several files stay separate entries on the
                    // map.
                    map.POSList.Add(posList);
                    txtTip.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (System.IO.Path.GetExtension(filePath).ToUpper() == ".KML")
                {
                    KMLRegion kml = new KMLRegion();
                    string errMsg;
                    bool ret = kml.ReadFile(filePath, out errMsg);
                    if (ret)
                    {
                        map.KMLList.Add(kml);
                        txtTip.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        MessageBox.Show(errMsg);
                    }
                }
                else
                {
                    MessageBox.Show("wrong file type");
                }
            }

            // Redraws once, after every file has been added.
            map.RefreshMap();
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

            // Files are handled in drop order, and a failed or unsupported file does not stop the
            // rest.
            foreach (string filePath in files)
            {
                if (System.IO.Path.GetExtension(filePath).ToUpper() == ".TXT")
                {
                    POSFileParser _posFileParser = new POSFileParser();
                    _posFileParser.ParseFile(filePath);
                    var posList = _posFileParser.GetAllPOS();
                    // An empty file gives an empty list, for which All is true; Select then yields
                    // another empty list, which is still added below.
                    if (posList.All(x => x.Direction != CameraDirection.None))
                    {
                        posList = posList.Select(x => POSManager.Transfer(x, x.Direction, Device.DeviceManager.VirtualDevice.FlightManager.Offset)).ToList();
                    }
                    map.POSList.Add(posList);
                    txtTip.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (System.IO.Path.GetExtension(filePath).ToUpper() == ".KML")
                {
                    KMLRegion kml = new KMLRegion();
                    string errMsg;
                    // On failure, ReadFile's message is shown and the region is not added.
                    bool ret = kml.ReadFile(filePath, out errMsg);
                    if (ret)
                    {
                        map.KMLList.Add(kml);
                        txtTip.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        MessageBox.Show(errMsg);
                    }
                }
                else
                {
                    MessageBox.Show("wrong file type");
                }
            }

            // The map is redrawn even when every file was rejected.
            map.RefreshMap();
        }

    }
}
