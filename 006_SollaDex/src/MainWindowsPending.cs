using SollaDex.Device;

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
    }

    public partial class MainWindow
    {
        public static MainWindow Instance { get; private set; }
        public static IDevice Device { get; set; }
        public bool IsWorking { get; set; }
    }
}
