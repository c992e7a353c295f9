/*
 * Collects a contact and a piece of advice, sends them through ShareClient's feedback service and
 * then closes. Messages are in English when Config.Language is English, and in Chinese otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI
{
    /// <summary>
    /// FeedbackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        public FeedbackWindow()
        {
            this.InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must contain text that is not only whitespace; if not, the window stays
            // open after the prompt.
            if (string.IsNullOrWhiteSpace(this.txtContact.Text) || string.IsNullOrWhiteSpace(this.txtAdvice.Text))
            {
                MessageBox.Show(Config.Language == SollaDex.Language.English ? "Please fill in the complete contents" : "请完整填写内容");
                return;
            }
            ShareClient.NewService().Feedback(txtContact.Text, txtAdvice.Text);
            // The success message is shown once Feedback returns.
            MessageBox.Show(Config.Language == SollaDex.Language.English ? "Submitted successfully" : "已提交成功");
            this.Close();
        }
    }
}
