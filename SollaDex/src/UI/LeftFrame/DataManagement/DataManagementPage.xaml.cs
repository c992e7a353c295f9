/*
 * Hosts the data-management entry page and routes its three buttons into the LeftFrame navigation
 * frame, reusing cached sub-pages where it can. The camera flight page is built lazily from
 * DeviceManager's current device. The constructor subscribes to two events on the main window's
 * camera page, so those events can rebuild that page for a new device (ResetFlight) or refresh it
 * in place (RefreshFlight). Each button handler checks Main.Instance.IsWorking and refuses to
 * navigate while it is set, and the camera button also requires a connected device.
 */
using SollaDex.Device;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.DataManagement.CameraManagement;
using SollaDex.UI.LeftFrame.DataManagement.LocalManagement;
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI.LeftFrame.DataManagement
{
    public partial class DataManagementPage : Page
    {
        /// <summary>
        /// Read through on every access rather than stored, so a device connected or removed after
        /// construction is seen by the next click.
        /// </summary>
        public static IDevice Device => DeviceManager.Device;
        public FlightManagementPage flightManagementCamera { get; set; }
        public LocalManagementPage localManagementPage { get; set; }
        public DataImagePage dataImagePage { get; set; }

        public DataManagementPage()
        {
            InitializeComponent();
            // FlightRefreshAcion re-reads the existing flight page; FlightResetAcion replaces it
            // with one bound to the device it passes.
            Main.Instance.cameraPage.FlightRefreshAcion += RefreshFlight;
            Main.Instance.cameraPage.FlightResetAcion += ResetFlight;
        }

        private void btnFlight_Camera_Click(object sender, RoutedEventArgs e)
        {
            if (Device == null)
            {
                MyMessageBox.Show("请连接相机", "提示");
                return;
            }

            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }

            // The flight page is created and refreshed once, then reused. Later clicks navigate to
            // the same instance without calling Refresh, so its contents change only through
            // RefreshFlight or ResetFlight.
            if (flightManagementCamera == null)
            {
                flightManagementCamera = new FlightManagementPage(Device) { Parent = LeftFrame };
                flightManagementCamera.Refresh();
            }
            LeftFrame.NavigationService.Navigate(flightManagementCamera);
        }

        /// <summary>
        /// Unlike the button path, this always builds a fresh page for the given device and skips
        /// the IsWorking check. A null device leaves the current page and navigation untouched.
        /// </summary>
        public void ResetFlight(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            flightManagementCamera = new FlightManagementPage(device) { Parent = LeftFrame };
            flightManagementCamera.Refresh();
            LeftFrame.NavigationService.Navigate(flightManagementCamera);
        }

        /// <summary>
        /// Does nothing until the flight page has been created at least once.
        /// </summary>
        public void RefreshFlight()
        {
            if (flightManagementCamera != null)
            {
                flightManagementCamera.Refresh();
                LeftFrame.NavigationService.Navigate(flightManagementCamera);
            }
        }

        /// <summary>
        /// Opens the camera flight view on load when a device is already connected. Passing null
        /// sender and args works because the handler ignores both, and its IsWorking check still
        /// applies.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Device != null)
            {
                btnFlight_Camera_Click(null, null);
            }
        }

        private void btnFlight_Local_Click(object sender, RoutedEventArgs e)
        {
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }

            // The page is rebuilt when its RealDevice is null, so a page created with no device is
            // replaced once one is connected. Otherwise the cached page is kept, even if Device
            // has changed since.
            if (localManagementPage == null || localManagementPage.RealDevice == null)
            {
                localManagementPage = new LocalManagementPage(Device);
            }
            LeftFrame.NavigationService.Navigate(localManagementPage);
        }

        private void btnPhoto_Local_Click(object sender, RoutedEventArgs e)
        {
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }

            // Created on first use and kept; it takes no device, so it never needs rebuilding
            // here.
            if (dataImagePage == null)
            {
                dataImagePage = new DataImagePage();
            }
            LeftFrame.NavigationService.Navigate(dataImagePage);
        }
    }
}
