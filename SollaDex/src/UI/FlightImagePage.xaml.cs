/*
 * Shows one flight's images in five per-direction grids, a preview of the selected photo and a map
 * of its positions. The constructor adds the same twelve columns to every grid. Set must then be
 * called with a flight: it fills the grids, hides the side tabs for a single-camera flight and
 * loads the map lists. Selecting a row loads a 200-pixel-wide preview and turns or mirrors it from
 * the device's orientation setting for that camera direction. The map is refreshed once, on the
 * first focus of its tab, and the two export buttons write the flight's adjusted or original
 * positions to a chosen text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Threading;
using SollaDex.Flight;
using SollaDex.Imaging;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Input;
using SollaDex.UI.Control;

namespace SollaDex.UI {
    public partial class FlightImagePage : Page {
        /// <summary>
        /// Flight passed to Set; both export handlers call into it, so Set has to run before either
        /// button is clicked.
        /// </summary>
        private IFlight flight;
        /// <summary>
        /// Becomes true on the first focus of the map tab, so later focus events do not start
        /// another refresh.
        /// </summary>
        private bool hasShowMap = false;

        /// <summary>
        /// The five direction grids, kept only so the constructor can add identical columns to
        /// each.
        /// </summary>
        private List<DataGrid> lstDataGrid;

        /// <summary>
        /// Raised when the return label is pressed, carrying TabItem so the host can tell which tab
        /// this page belongs to.
        /// </summary>
        public event Action<TabItem> ReturnEvent;

        public TabItem TabItem { get; set; }

        public FlightImagePage() {
            InitializeComponent();
            lstDataGrid = new List<DataGrid> { dgFront, dgBack, dgLeft, dgRight, dgDown };

            // Each grid gets twelve text columns with fixed pixel widths and headers looked up
            // from resources; all but the name column bind through TransferedPOS, while the name
            // column binds OriginName on the row item itself.
            lstDataGrid.ForEach(x => {
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(70, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("number") as string,
                    Binding = new Binding("TransferedPOS.Id")
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(60, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("group") as string,
                    Binding = new Binding("TransferedPOS.Group")
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(120, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("name") as string,
                    Binding = new Binding("OriginName")
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(140, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("lat") as string,
                    Binding = new Binding("TransferedPOS.Latitude"){StringFormat = "F8"}
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(140, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("lon") as string,
                    Binding = new Binding("TransferedPOS.Longitude"){StringFormat = "F8"}
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(120, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("absAlt") as string,
                    Binding = new Binding("TransferedPOS.AbsoluteAltitude"){StringFormat = "F3"}
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(120, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("rltAlt") as string,
                    Binding = new Binding("TransferedPOS.RelativeAltitude"){StringFormat = "F3"}
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(90, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("pitch") as string,
                    Binding = new Binding("TransferedPOS.Pitch")
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(90, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("roll") as string,
                    Binding = new Binding("TransferedPOS.Roll")
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(90, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("yaw") as string,
                    Binding = new Binding("TransferedPOS.Yaw")
                });
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(70, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("rtkFlag") as string,
                    Binding = new Binding("TransferedPOS.RtkFlag")
                });
                // Shot time is formatted with a 24-hour clock to the second, e.g. 2000-01-02
                // 13:04:05.
                x.Columns.Add(new DataGridTextColumn() {
                    Width = new DataGridLength(180, DataGridLengthUnitType.Pixel),
                    Header = this.FindResource("shotTime") as string,
                    Binding = new Binding("TransferedPOS.CreateTime"){StringFormat = "yyyy-MM-dd HH:mm:ss"}
                });
            });
        }

        /// <summary>
        /// Binds each direction grid to the matching image collection of the flight and shows its
        /// detail text before adjusting tabs, the export button and the map.
        /// </summary>
        public void Set(IFlight flight) {
            this.flight = flight;

            txtSummary.Text = flight.Detail;

            dgFront.ItemsSource = flight.FrontImage;
            dgBack.ItemsSource = flight.BackImage;
            dgLeft.ItemsSource = flight.LeftImage;
            dgRight.ItemsSource = flight.RightImage;
            dgDown.ItemsSource = flight.DownImage;

            // For a single-camera flight the four side tabs are collapsed and the down tab is
            // selected, leaving it as the only visible direction tab.
            if (flight is SingleCameraFlight) {
                tiFront.Visibility = Visibility.Collapsed;
                tiBack.Visibility = Visibility.Collapsed;
                tiLeft.Visibility = Visibility.Collapsed;
                tiRight.Visibility = Visibility.Collapsed;
                tcImage.SelectedItem = tiDown;
            }

            // A FlightIndex of -1 hides the adjusted-POS export and returns before the map lists
            // are filled, so the map gets no positions from this flight.
            if (flight.FlightIndex == -1) {
                btnExportPOS.Visibility = Visibility.Collapsed;
                return;
            }
            // The map receives two lists built from GetAllImage, one of each image's TransferedPOS
            // and one of its original POS.
            map.POSList.Add(flight.GetAllImage().Select(x => x.TransferedPOS).ToList());
            map.ori_POSList.Add(flight.GetAllImage().Select(x => x.POS).ToList());
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e) {
            ReturnEvent?.Invoke(TabItem);
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DataGrid grid = sender as DataGrid;
            // Clearing the selection leaves the previous preview and detail panel as they were.
            if (grid.SelectedItem == null) return;
            ImageInfo info = grid.SelectedItem as ImageInfo;

            BitmapImage source = new BitmapImage();
            source.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not held open afterwards,
            // and DecodePixelWidth 200 decodes a small preview instead of the full-size photo.
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.UriSource = new Uri(info.FilePath, UriKind.Absolute);
            source.DecodePixelWidth = 200;
            source.EndInit();

            imgSelected.Source = source;

            // The preview's RenderTransform is used as a RotateTransform; the orientation
            // configured for the image's camera direction picks an angle and whether to mirror,
            // with RightToLeft flipping the image horizontally, e.g. 5 gives 270 degrees mirrored,
            // 6 gives 90 degrees unmirrored, and any value outside 1 to 8 shows the image
            // unchanged.
            RotateTransform t = imgSelected.RenderTransform as RotateTransform;
            switch (Config.TargetDevice.Orientation[info.Camera.Direction]) {
            case 1:
                t.Angle = 0;
                imgSelected.FlowDirection = FlowDirection.LeftToRight;
                break;
            case 2:
                t.Angle = 0;
                imgSelected.FlowDirection = FlowDirection.RightToLeft;
                break;
            case 3:
                t.Angle = 180;
                imgSelected.FlowDirection = FlowDirection.LeftToRight;
                break;
            case 4:
                t.Angle = 180;
                imgSelected.FlowDirection = FlowDirection.RightToLeft;
                break;
            case 5:
                t.Angle = 270;
                imgSelected.FlowDirection = FlowDirection.RightToLeft;
                break;
            case 6:
                t.Angle = 90;
                imgSelected.FlowDirection = FlowDirection.LeftToRight;
                break;
            case 7:
                t.Angle = 90;
                imgSelected.FlowDirection = FlowDirection.RightToLeft;
                break;
            case 8:
                t.Angle = 270;
                imgSelected.FlowDirection = FlowDirection.LeftToRight;
                break;
            default:
                t.Angle = 0;
                imgSelected.FlowDirection = FlowDirection.LeftToRight;
                break;
            }

            // The detail panel binds to the selected ImageInfo, so its fields follow the selected
            // row.
            grdDetail.Visibility = Visibility.Visible;
            grdDetail.DataContext = info;
        }

        private void tiMap_GotFocus(object sender, RoutedEventArgs e) {
            if (!hasShowMap) {
                hasShowMap = true;
                // Waiting on a pool thread keeps the window responsive; RefreshMap is then
                // marshalled back through the Dispatcher because the map is a UI control.
                Task.Run(() => {
                    //给地图一点初始化时间
                    Thread.Sleep(200);
                    this.Dispatcher.Invoke(() => { map.RefreshMap(); });
                });
            }
        }

        /// <summary>
        /// Exports only after the user confirms a path; a false return from the flight shows its
        /// message, while cancelling the dialog does nothing.
        /// </summary>
        private void btnExportPOS_Click(object sender, RoutedEventArgs e) {
            Log.Info("导出精准POS");
            var fileDialog = new Microsoft.Win32.SaveFileDialog() {
                Title = "选择保存路径",
                Filter = "*.txt|*.txt"
            };
            string msg;
            if (fileDialog.ShowDialog() == true) {
                if (!flight.ExportSinglePOS(fileDialog.FileName, out msg)) {
                    MessageBox.Show(msg, "Error");
                }
            }
        }

        /// <summary>
        /// Same flow as the adjusted export but through ExportOriginPOS; Set does not hide this
        /// button when FlightIndex is -1.
        /// </summary>
        private void btnExportOriginPOS_Click(object sender, RoutedEventArgs e) {
            Log.Info("导出原POS");
            var fileDialog = new Microsoft.Win32.SaveFileDialog() {
                Title = "选择保存路径",
                Filter = "*.txt|*.txt"
            };
            string msg;
            if (fileDialog.ShowDialog() == true) {
                if (!flight.ExportOriginPOS(fileDialog.FileName, out msg)) {
                    MessageBox.Show(msg, "Error");
                }
            }
        }
    }
}
