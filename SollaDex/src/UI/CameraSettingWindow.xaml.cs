/*
 * Fills the camera settings window from DeviceManager.Device when the window loads, and leaves it
 * unfilled if the device is not connected. It shows the shutter count, binds each of the five
 * camera status panels to that camera's Status object, and shows whether the device is a
 * maintenance device.
 */
using SollaDex.Device;
using SollaDex.UI.Control;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI
{
    /// <summary>
    /// CameraSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CameraSettingWindow : Window
    {
        public CameraSettingWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IDevice device = DeviceManager.Device;
            if (device.State != SollaDex.Device.DeviceState.Connected)
                return;

            // The count is shown only for the CameraDirection.None entry; without that key, both
            // the label and the box are hidden rather than left empty.
            if (device.ShutterDic.Count > 0 && device.ShutterDic.Keys.Contains(CameraDirection.None))
                txtshuttercount.Text = device.ShutterDic[CameraDirection.None].ToString();
            else
            {
                lblshuttercount.Visibility = Visibility.Hidden;
                txtshuttercount.Visibility = Visibility.Hidden;
            }

            csFront.DataContext = device.FrontCamera.Status;
            csBack.DataContext = device.BackCamera.Status;
            csLeft.DataContext = device.LeftCamera.Status;
            csRight.DataContext = device.RightCamera.Status;
            csDown.DataContext = device.DownCamera.Status;
            // IsMainTainDevice is a nullable bool: true or false picks the text, and null hides
            // the whole info grid.
            if (device.IsMainTainDevice != null)
                txtismaintain.Text = device.IsMainTainDevice == true ? "支持" : "不支持";
            else
            {
                infoGrid.Visibility = Visibility.Hidden;
            }
        }
    }
}
