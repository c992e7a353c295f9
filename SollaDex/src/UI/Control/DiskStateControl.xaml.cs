/*
 * Shows one sub-device drive's label, online state and used space as a progress bar and text, and
 * opens the drive's root in Explorer when the grid is clicked. Device must be assigned before
 * Refresh is called. Refresh reads the drive state again on every call, so the display changes
 * only when a caller calls it again. Clicks are throttled through the lastClick field.
 */
using SollaDex.Device;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaDex.UI.Control
{
    /// <summary>
    /// DiskStateControl.xaml 的交互逻辑
    /// </summary>
    public partial class DiskStateControl : UserControl
    {
        /// <summary>
        /// 磁盘驱动
        /// </summary>
        public ISubDivice Device{get;set;}

        public DiskStateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 刷新展示
        /// </summary>
        public void Refresh()
        {
            // There is no null check here, unlike the click handler, so Device has to be set
            // first.
            txtLabel.Text = Device.Label;
            txtState.Text = this.Device.IsConnected ? (string)this.FindResource("online") : (string)this.FindResource("offline");
            
            if (this.Device.IsConnected) {
                // When connected, the bar spans the total bytes and fills to the used bytes, which
                // is total minus free: 500 GB total with 200 GB free shows 300 GB filled.
                this.prgStorge.Foreground = new SolidColorBrush(Color.FromRgb(64, 79, 114));
                this.prgStorge.Maximum = this.Device.DriveInfo.TotalSize;
                this.prgStorge.Value = this.Device.DriveInfo.TotalSize - this.Device.DriveInfo.TotalFreeSpace;

                var gs = SollaDex.ExpandMethod.CapacityUnitConvert(this.Device.DriveInfo.TotalSize, SpaceUnit.Byte, SpaceUnit.GB);
                var use = SollaDex.ExpandMethod.CapacityUnitConvert(this.Device.DriveInfo.TotalSize - this.Device.DriveInfo.TotalFreeSpace, SpaceUnit.Byte, SpaceUnit.GB);
                // The used amount keeps at most one decimal, so 12.34 shows as "12.3" and 12 as
                // "12". Both amounts go into the "diskState" resource format.
                this.txtStorge.Text = string.Format((string)this.FindResource("diskState"), use.ToString("0.#"), gs.ToString("0,#"));
                this.grd.ToolTip = (string)this.FindResource("clickOpenFolder");
            }
            else {
                // When offline, the bar is red and full (maximum 1, value 1), the text reports 0
                // of 0, and the tooltip is cleared.
                this.prgStorge.Foreground = new SolidColorBrush(Color.FromRgb(253, 72, 38));
                this.prgStorge.Maximum = 1;
                this.prgStorge.Value = 1;
                this.txtStorge.Text = string.Format((string)this.FindResource("diskState"), 0, 0);
                this.grd.ToolTip = "";
            }
        }

        /// <summary>
        /// 最后一次单击
        /// </summary>
        DateTime lastClick;
        /// <summary>
        /// 单击
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(Device == null || !Device.IsConnected)
                return;
            // Clicks within five seconds of the last Explorer launch are ignored. lastClick starts
            // at DateTime.MinValue, so the first click always passes.
            if ((DateTime.Now - lastClick).TotalSeconds < 5) //控制单击时间
                return;            
            
            //打开磁盘根目录
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = "explorer.exe";
            // DriveInfo.Name is the drive's root, so Explorer opens at the top of the disk.
            proc.StartInfo.Arguments = Device.DriveInfo.Name;
            proc.Start();
            // This is set only after Start returns, so ignored clicks do not extend the wait.
            lastClick = DateTime.Now; 
        }
    }
}
