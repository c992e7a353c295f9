using System.Windows.Threading;
using System.Windows;

namespace SollaDex.UI
{
    /// <summary>
    /// Interaction logic for WaitDialog.xaml
    /// </summary>
    public partial class WaitDialog : Window
    {
        /// <summary>
        /// No logic of its own; its content comes from the XAML.
        /// </summary>
        public WaitDialog()
        {
            InitializeComponent();
        }
    }
}
