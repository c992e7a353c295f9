using SollaDex.Device;

namespace SollaDex
{
    // Temporary, until MainWindow.xaml.cs is in the build: the members of that window that
    // ShareClient, the write-POS tasks and App.RunApp name. Delete this file when it comes in.
    public partial class MainWindow : System.Windows.Window
    {
        public static MainWindow Instance { get; private set; }
        public static IDevice Device { get; set; }
        public bool IsWorking { get; set; }
    }
}
