using SollaDex.Device;
using System;

namespace SollaDex
{
    // Temporary, until Main.xaml.cs and MainWindow.xaml.cs are in the build: the members of those
    // windows that ShareClient and the write-POS tasks name. Delete this file when they come in.
    public partial class Main
    {
        public static Main Instance { get; private set; }
        public bool IsWorking { get; set; }
        public IDevice Device { get; set; }
        public static System.Windows.Controls.Frame MiddleFrame { get; set; }
        public event System.Action Tool_V;
        public UI.RightFrame.CameraPage cameraPage { get; set; }
        public event Action CopyDataSpeed_S;
    }

    public partial class MainWindow
    {
        public static MainWindow Instance { get; private set; }
        public static IDevice Device { get; set; }
        public bool IsWorking { get; set; }
    }

    namespace UI.RightFrame
    {
        // Temporary, until CameraPage.xaml.cs is in the build: the members the data pages name.
        public partial class CameraPage : System.Windows.Controls.Page
        {
            public static CameraPage Instance;
            public Action<IDevice> FlightResetAcion;
            public Action FlightRefreshAcion;
            public void RefreshDiskState() { }
        }
    }
}
