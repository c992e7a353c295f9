/*
 * Rename dialog: OK rejects blank or whitespace input with a message box. Otherwise it stores the
 * text in Name and sets DialogResult to true, which closes a window shown with ShowDialog; cancel
 * sets DialogResult to false.
 */
using SollaDex.UI.DefaultWindows;
using SollaDex.UI.Control;
using System.Windows;

namespace SollaDex.GIS.UI
{
    /// <summary>
    /// ReNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReNameWindow : WindowBase
    {
        public string Name { get; set; }

        public ReNameWindow()
        {
            InitializeComponent();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string strName = this.txtName.Text;
            if (string.IsNullOrWhiteSpace(strName))
            {
                MyMessageBox.Show("不能为空", "提示");
               return;
            }
            Name = strName;
            this.DialogResult = true;
        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
