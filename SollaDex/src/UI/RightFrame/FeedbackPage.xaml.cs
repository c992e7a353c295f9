/*
 * Collects a contact and an advice text, refuses the submission with a localized prompt when
 * either is blank, and otherwise passes both to the Feedback call on a new ShareClient service
 * before reporting success. SendMail builds an HTML mail from the same two values through
 * SendEmailHelper, logging and rethrowing any failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SollaDex.Helper;
using System.Net.Mail;
using SollaDex.Common;
using SollaDex.UI.Control;

namespace SollaDex.UI.RightFrame
{
    /// <summary>
    /// FeedbackPage.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackPage : Page
    {
        public FeedbackPage()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input counts as empty, so a box holding only spaces stops the
            // submission before any service call.
            if (string.IsNullOrWhiteSpace(txtContact.Text) || string.IsNullOrWhiteSpace(txtAdvice.Text))
            {
                MyMessageBox.Show(Config.Language == SollaDex.Language.English
                  ? "Please fill in the complete contents"
                  : "请完整填写内容", "提示");
                return;
            }
            ShareClient.NewService().Feedback(this.txtContact.Text, this.txtAdvice.Text);
            // Success is shown once Feedback returns; if it throws, this line is never reached.
            MyMessageBox.Show(Config.Language == SollaDex.Language.English ? "Submitted successfully" : "已提交成功", "提示");
        }

        private void SendMail(string contack, string advice)
        {
            try
            {
                var smtpServer = "smtp.mail.example";

                var mailTo = $"feedback@mail.example;support@mail.example";
                var mailCC = "service@mail.example";
                var mailFrom = "feedback@mail.example";
                var mailSubject = $"航测管家客户反馈";
                var mailUserName = "feedback@mail.example";
                var mailPassword = "<SMTP_PASSWORD>";
                var mailPort = "25";
                // The body joins the two values with <br> tags, so it is meant to be read as HTML.
                var mailBody = $"客户联系方式:{contack}<br>问题描述: {advice}<br><br><br><br><br>请相关人员及时跟进。";

                var sendEmail = new SendEmailHelper(smtpServer, mailTo, mailCC, mailFrom, mailSubject, mailBody, mailUserName, mailPassword, mailPort, false, false);
                sendEmail.Send();
            }
            catch (Exception exception)
            {
                Log.Error("问题反馈发送邮件失败:" + exception.Message);
                // A bare throw rethrows the original exception with its stack trace after logging,
                // so the caller still sees the failure.
                throw;
            }
        }
    }
}
