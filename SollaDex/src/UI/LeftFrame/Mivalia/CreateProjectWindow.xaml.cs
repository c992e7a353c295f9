/*
 * Modal dialog that asks for a project name: OK rejects an empty or whitespace-only name with a
 * message and keeps the dialog open, otherwise it stores the name and closes with DialogResult
 * true, while Cancel closes with false.
 */
using System.Windows;
using System.Windows.Controls;
using MyMessageBox = SollaDex.UI.Control.MyMessageBox;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// CreateProjectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateProjectWindow : Window
    {

        /// <summary>
        /// Set only on a successful OK, so callers should read it only after ShowDialog returns
        /// true.
        /// </summary>
        public string projectName { get; set; }

        public CreateProjectWindow()
        {
            InitializeComponent();

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var name = txtName.Text;
            if (string.IsNullOrWhiteSpace(name))
            {
                MyMessageBox.Show("不能为空", "提示");
                return;
            }
            projectName = name;
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
