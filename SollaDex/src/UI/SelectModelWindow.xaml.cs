/*
 * Offers five fixed device models in a combo box and previews the chosen one with an image. OK
 * copies the selection into Result and closes with DialogResult true. Close and Cancel close with
 * false, so a caller should read Result only after a true dialog result.
 */
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI
{
    /// <summary>
    /// SelectModelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectModelWindow : Window
    {
        public DeviceModel Result { get; set; }
        public SelectModelWindow()
        {
            InitializeComponent();
            cboDevice.ItemsSource = new List<DeviceModel> { DeviceModel.SHARE102SPROV2, DeviceModel.PSDK102S单卡口, DeviceModel.PSDK102S双卡口, DeviceModel.PSDK102S_O2, DeviceModel.PSDK102S_V2};
            // Preselecting the first entry means OK always has an item to cast into Result.
            cboDevice.SelectedIndex = 0;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = (DeviceModel)cboDevice.SelectedItem;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void cboDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected; casting the null SelectedItem to the enum
            // would throw.
            if (cboDevice.SelectedIndex == -1)
            {
                return;
            }
            switch ((DeviceModel)cboDevice.SelectedItem)
            {
                // The single-slot, O2 and V2 variants share the -O image, while the dual-slot
                // model gets the -T image.
                case DeviceModel.PSDK102S单卡口:
                case DeviceModel.PSDK102S_O2:
                case DeviceModel.PSDK102S_V2:
                    img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/Model/PSDK102S-O.png", UriKind.Relative));
                    break;
                case DeviceModel.PSDK102S双卡口:
                    img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/Model/PSDK102S-T.png", UriKind.Relative));
                    break;
                default:
                    // Models with no picture, such as SHARE102SPROV2, clear the preview instead of
                    // keeping the previous image.
                    img.Source = null;
                    break;
            }
        }
    }
}
