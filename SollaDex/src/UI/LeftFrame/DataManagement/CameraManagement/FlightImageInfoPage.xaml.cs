/*
 * Shows the images and POS records of one flight. The constructor gives five camera-position grids
 * the same twelve columns. Set must then be called to bind a flight's image lists, fill the detail
 * text and pass its positions to the map. Picking a row in any grid decodes a small preview, turns
 * or mirrors it by the camera's configured orientation, and shows the row's details. The map tab
 * refreshes once, on its first focus, and both export buttons pass a chosen .txt path to the
 * flight stored by Set.
 */
using Microsoft.Win32;
using SollaDex.Flight;
using SollaDex.Imaging;
using SollaDex.POS;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SollaDex.UI.LeftFrame.DataManagement.CameraManagement
{
    /// <summary>
    /// FlightImageInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class FlightImageInfoPage : Page
    {
        public event Action<TabItem> ReturnEvent;

        /// <summary>
        /// Stored by Set and read by both export handlers, so Set has to run before either button
        /// is used.
        /// </summary>
        private IFlight flight;
        /// <summary>
        /// Becomes true on the map tab's first focus, so the delayed refresh is scheduled only once
        /// per page.
        /// </summary>
        private bool hasShowMap = false;

        private List<DataGrid> lstDataGrid;

        public TabItem TabItem { get; set; }

        public FlightImageInfoPage()
        {
            // Must come first, because it creates the grid fields that the list below reads.
            InitializeComponent();

            lstDataGrid = new List<DataGrid>
            {
                dgFront,
                dgBack,
                dgLeft,
                dgRight,
                dgDown
            };

            // Each grid gets the same twelve fixed-width text columns, with headers taken from
            // resources. FindResource throws if a key is absent. Every value binds to the row's
            // TransferedPOS except the name, which comes from OriginName.
            lstDataGrid.ForEach(x =>
            {
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(70, DataGridLengthUnitType.Pixel), Header = (string)FindResource("number"), Binding = new Binding("TransferedPOS.Id") });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(60, DataGridLengthUnitType.Pixel), Header = (string)FindResource("group"), Binding = new Binding("TransferedPOS.Group") });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(120, DataGridLengthUnitType.Pixel), Header = (string)FindResource("name"), Binding = new Binding("OriginName") });
                // Latitude and longitude show eight decimals, so 30.5 appears as 30.50000000,
                // while the altitudes below keep three.
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(140, DataGridLengthUnitType.Pixel), Header = (string)FindResource("lat"), Binding = new Binding("TransferedPOS.Latitude") { StringFormat = "F8" } });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(140, DataGridLengthUnitType.Pixel), Header = (string)FindResource("lon"), Binding = new Binding("TransferedPOS.Longitude") { StringFormat = "F8" } });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(120, DataGridLengthUnitType.Pixel), Header = (string)FindResource("absAlt"), Binding = new Binding("TransferedPOS.AbsoluteAltitude") { StringFormat = "F3" } });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(120, DataGridLengthUnitType.Pixel), Header = (string)FindResource("rltAlt"), Binding = new Binding("TransferedPOS.RelativeAltitude") { StringFormat = "F3" } });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(90, DataGridLengthUnitType.Pixel), Header = (string)FindResource("pitch"), Binding = new Binding("TransferedPOS.Pitch") });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(90, DataGridLengthUnitType.Pixel), Header = (string)FindResource("roll"), Binding = new Binding("TransferedPOS.Roll") });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(90, DataGridLengthUnitType.Pixel), Header = (string)FindResource("yaw"), Binding = new Binding("TransferedPOS.Yaw") });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(70, DataGridLengthUnitType.Pixel), Header = (string)FindResource("rtkFlag"), Binding = new Binding("TransferedPOS.RtkFlag") });
                x.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(180, DataGridLengthUnitType.Pixel), Header = (string)FindResource("shotTime"), Binding = new Binding("TransferedPOS.CreateTime") { StringFormat = "yyyy-MM-dd HH:mm:ss" } });
            });
        }

        /// <summary>
        /// Fills the text boxes and grids from one flight. Unless the flight index is -1, it then
        /// adds the transferred and original POS of all its images to the map as one list each. A
        /// second call appends further lists rather than replacing the earlier ones.
        /// </summary>
        public void Set(IFlight flight)
        {
            this.flight = flight;
            this.txtPOS.Text = flight.POSDetail;
            this.txtPhoto.Text = flight.PhotoDetail;

            this.dgFront.ItemsSource = flight.FrontImage;
            dgBack.ItemsSource = flight.BackImage;
            dgLeft.ItemsSource = flight.LeftImage;
            dgRight.ItemsSource = flight.RightImage;
            dgDown.ItemsSource = flight.DownImage;

            if (flight is SingleCameraFlight)   //如果是单相机起飞，只显示正射影像，其它摄影位置不显示
            {
                tiFront.Visibility = Visibility.Collapsed;
                tiBack.Visibility = Visibility.Collapsed;
                tiLeft.Visibility = Visibility.Collapsed;
                tiRight.Visibility = Visibility.Collapsed;

                // Selecting the down tab keeps the selection off the four tabs that were just
                // collapsed.
                this.tcImage.SelectedItem = tiDown;
            }

            // Index -1 hides only the precise-POS export and returns before anything is added to
            // the map. The original-POS button stays visible.
            if (flight.FlightIndex == -1)
            {
                this.btnExportPOS.Visibility = Visibility.Collapsed;
                return;
            }

            map.POSList.Add(flight.GetAllImage().Select(x => x.TransferedPOS).ToList());
            map.ori_POSList.Add(flight.GetAllImage().Select(x => x.POS).ToList());
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ReturnEvent?.Invoke(TabItem);
        }

        /// <summary>
        /// Reads the grid from sender, so one handler can serve any of the five grids.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            // The selection is null when a grid is cleared or rebound. The previous preview and
            // details then stay as they were.
            if (dataGrid.SelectedItem == null)
            {
                return;
            }

            ImageInfo img = dataGrid.SelectedItem as ImageInfo;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad reads the whole file during EndInit, so the image file is not kept open after
            // decoding.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.UriSource = new Uri(img.FilePath, UriKind.Absolute);
            // Decodes at 200 pixels wide, with the height scaled to keep the aspect ratio, so
            // large photos stay cheap to preview.
            bitmapImage.DecodePixelWidth = 200;
            bitmapImage.EndInit();

            this.imgSelected.Source = bitmapImage;

            RotateTransform rotate = this.imgSelected.RenderTransform as RotateTransform;
            {
                // The orientation configured for the image's camera direction picks a rotation
                // angle and, through RightToLeft flow, a horizontal mirror. For example, 4 gives
                // 180 degrees mirrored and 6 gives 90 degrees unmirrored. Any value outside 1 to 8
                // shows the image upright and unmirrored.
                switch (Config.TargetDevice.Orientation[img.Camera.Direction])
                {
                    case 1: rotate.Angle = 0; imgSelected.FlowDirection = FlowDirection.LeftToRight; break;
                    case 2: rotate.Angle = 0; imgSelected.FlowDirection = FlowDirection.RightToLeft; break;
                    case 3: rotate.Angle = 180; imgSelected.FlowDirection = FlowDirection.LeftToRight; break;
                    case 4: rotate.Angle = 180; imgSelected.FlowDirection = FlowDirection.RightToLeft; break;
                    case 5: rotate.Angle = 270; imgSelected.FlowDirection = FlowDirection.RightToLeft; break;
                    case 6: rotate.Angle = 90; imgSelected.FlowDirection = FlowDirection.LeftToRight; break;
                    case 7: rotate.Angle = 90; imgSelected.FlowDirection = FlowDirection.RightToLeft; break;
                    case 8: rotate.Angle = 270; imgSelected.FlowDirection = FlowDirection.LeftToRight; break;
                    default:
                        rotate.Angle = 0;
                        imgSelected.FlowDirection = FlowDirection.LeftToRight;
                        break;
                }
            }
            // Details appear only once a preview is set, and focusing the map tab hides them
            // again.
            grdDetail.Visibility = Visibility.Visible;
            grdDetail.DataContext = img;
        }

        private void tiMap_GotFocus(object sender, RoutedEventArgs e)
        {
            grdDetail.Visibility = Visibility.Collapsed;

            if (!hasShowMap)
            {
                hasShowMap = true;
                // A worker thread waits 200 ms and then runs the refresh on the UI thread through
                // Dispatcher.Invoke, so the refresh happens after this handler has returned.
                Task.Run(() =>
                {
                    Thread.Sleep(200);
                    this.Dispatcher.Invoke(() =>
                    {
                        map.RefreshMap();
                    });
                });
            }
        }

        /// <summary>
        /// Cancelling the dialog does nothing. A failed export shows the message returned by the
        /// flight.
        /// </summary>
        private void btnExportPOS_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("导出精准POS");
            SaveFileDialog dialog = new SaveFileDialog()
            {
                Title = "选择保存路径",
                Filter = "*.txt|*.txt",
            };

            string msg;
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            if (!flight.ExportSinglePOS(dialog.FileName, out msg))
            {
                MyMessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Same flow as the precise export, but it writes the original POS.
        /// </summary>
        private void btnExportOriginPOS_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("导出原POS");
            SaveFileDialog dialog = new SaveFileDialog()
            {
                Title = "选择保存路径",
                Filter = "*.txt|*.txt",
            };

            string msg;
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            if (!flight.ExportOriginPOS(dialog.FileName, out msg))
            {
                MyMessageBox.Show(msg, "Error");
            }
        }
    }
}
