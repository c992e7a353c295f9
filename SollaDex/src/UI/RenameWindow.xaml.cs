/*
 * Dialog that edits a device name: the constructor fills the text box with the current name, OK
 * checks the text and exposes it through Rename with DialogResult true, and Cancel returns false.
 * Empty text is accepted only after the user confirms restoring the default name.
 */
using System.Windows;


namespace SollaDex.UI
{
    public partial class RenameWindow : Window
    {
        public string Rename { get; set; }    // 重命名之后的名字
        public string _content { get; set; }  // 进入弹出界面时的设备名

        /// <summary>
        /// 设备重命名
        /// </summary>
        public RenameWindow(string content)
        {
            InitializeComponent();
            _content = content;
            txtRename.Text = _content;
        }
        /// <summary>
        /// OK按钮点击事件
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string value = txtRename.Text;
            // Any answer but Yes returns and keeps the dialog open. Yes falls through, and because
            // the character check passes an empty string, Rename becomes empty.
            if(string.IsNullOrEmpty(value))    // 直接为空，确认是否恢复默认名
            {
                if(MessageBox.Show(FindResource("restore").ToString(), FindResource("tip").ToString(), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            if (!IsNumOrLetter(value))
            {
                MessageBox.Show(FindResource("renameError").ToString());
                return;
            }
            Rename = value;
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel按钮点击事件
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #region 内部方法
        /// <summary>
        /// Accepts ASCII letters and anything char.IsDigit treats as a digit. For example, "Cam01"
        /// passes, while "Cam_01" stops at the underscore and returns false.
        /// </summary>
        private bool IsNumOrLetter(string str)  // 字母或数字
        {
            bool ret = true;

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (!char.IsDigit(c))
                {
                    if (c < 'a' || c> 'z')
                    {
                        if (c < 'A' || c > 'Z')
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }

            return ret;
        }
        #endregion
    }
}
