using System.Windows.Controls;

namespace SollaDex.UI.LeftFrame.Other
{
    /// <summary>
    /// One camera's status (CameraStatus as DataContext): photo, exposure, ISO, picture settings, shutter count.
    /// </summary>
    public partial class CameraInfoSetting : UserControl
    {
        public CameraInfoSetting()
        {
            InitializeComponent();
        }
    }
}
