/*
 * Fills the camera settings page from the current device when it loads, and returns early if there
 * is no device or it is not connected. Otherwise it shows the shutter count stored under
 * CameraDirection.None, binds five camera status controls, and shows the maintenance-board support
 * flag. Any value the device lacks has its controls hidden.
 */
using System;
using System.Linq;
using SollaDex.Device;
using System.Windows;
using System.Windows.Controls;


namespace SollaDex.UI.LeftFrame.Other
{
    /// <summary>
    /// CameraSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class CameraSettingPage : Page
    {
        public CameraSettingPage()
        {
            InitializeComponent();
            
            
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            IDevice device = DeviceManager.Device;
            // With no device, or one not yet connected, nothing is bound and the page keeps its
            // XAML defaults.
            if (device == null)
            {
                return;
            }
            if (device.State!= DeviceState.Connected)
            {
                return;
            }

            // Only the entry keyed by CameraDirection.None is shown. Without it, both the label
            // and the text box collapse rather than show an empty value.
            if (device.ShutterDic.Count>0 && device.ShutterDic.Keys.Contains(CameraDirection.None))
            {
                this.txtshuttercount.Text = device.ShutterDic[CameraDirection.None].ToString();
            }
            else
            {
                this.lblshuttercount.Visibility = Visibility.Collapsed;
                this.txtshuttercount.Visibility = Visibility.Collapsed;
            }
             // Each status control takes the matching camera's Status object as its DataContext,
             // so its XAML bindings read from that object.
             this.csFront.DataContext = device.FrontCamera.Status;
            this.csBack.DataContext = device.BackCamera.Status;
            this.csLeft.DataContext = device.LeftCamera.Status;
            this.csRight.DataContext = device.RightCamera.Status;
            this.csDown.DataContext = device.DownCamera.Status;

            //标定板 是否支持
            if (device.IsMainTainDevice!=null)
            {
                this.txtismaintain.Text = device.IsMainTainDevice == true ? "支持" : "不支持";
            }
            else
            {
                this.infoGrid.Visibility = Visibility.Collapsed;
            }
            

        }
    }
}
