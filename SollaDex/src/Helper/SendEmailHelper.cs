/*
 * Stores the message fields and SMTP settings in the constructor, lets the caller attach files,
 * and creates an SmtpClient from the stored settings only when Send is called. Recipient and
 * attachment lists are single strings separated by semicolons. The constructor and AddAttachments
 * stop at the first error, so fields or attachments set before the error stay in place and Send
 * uses them.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.IO;
using System.Windows;
using System.Net.Mime;
using System.Net;

namespace SollaDex.Helper
{
    /// <summary>
    /// Builds one HTML mail at construction time and sends it over SMTP; every step logs exceptions
    /// to the console, and a failed send is thrown on to the caller.
    /// </summary>
    class SendEmailHelper
    {
        /// <summary>
        /// Send checks this for null before building a client.
        /// </summary>
        private MailMessage mMailMessage = null;
        private SmtpClient mSmtpClient = null;

        private int mSenderPort;
        private string mSenderServerHost;
        private string mSenderPassword;
        private string mSenderUsername;
        private bool mEnableSsl;
        private bool mEnablePwdAuthentication;

        public SendEmailHelper(string server, string toMail,
                           string toCC, string fromMail, string subject,
                           string emailBody, string username, string password,
                           string port, bool sslEnable, bool pwdCheckEnable)
        {
            try
            {
                mMailMessage = new MailMessage();
                foreach (var mail in toMail.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    mMailMessage.To.Add(mail);
                }
                foreach (var mail in toCC.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    mMailMessage.CC.Add(mail);
                }
                mMailMessage.From = new MailAddress(fromMail);
                mMailMessage.Subject = subject;
                mMailMessage.Body = emailBody;
                mMailMessage.IsBodyHtml = true;

                mMailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                mMailMessage.Priority = MailPriority.Normal;

                this.mSenderServerHost = server;
                this.mSenderUsername = username;
                this.mSenderPassword = password;
                this.mSenderPort = Convert.ToInt32(port);
                this.mEnableSsl = sslEnable;
                this.mEnablePwdAuthentication = pwdCheckEnable;
            }
            catch (Exception ecx)
            {
                // A bad port string throws here after the host, user name and password are stored,
                // which leaves the port at 0 and both flags false.
                Console.WriteLine(ecx.ToString());
            }
        }


        public void AddAttachments(string attachmentsPath)
        {
            try
            {
                // Empty entries are kept here, unlike in the recipient lists. An error stops the
                // loop, and only files added before it stay attached.
                var arrFilePath = attachmentsPath.Split(';');
                for (int i = 0; i < arrFilePath.Length; i++)
                {
                    var attachment = new System.Net.Mail.Attachment(arrFilePath[i], MediaTypeNames.Application.Octet);
                    var disposition = attachment.ContentDisposition;
                    // The file's creation, write and access times are copied into the attachment's
                    // Content-Disposition header.
                    disposition.CreationDate = System.IO.File.GetCreationTime(arrFilePath[i]);
                    disposition.ModificationDate = System.IO.File.GetLastWriteTime(arrFilePath[i]);
                    disposition.ReadDate = System.IO.File.GetLastAccessTime(arrFilePath[i]);

                    mMailMessage.Attachments.Add(attachment);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public void Send()
        {
            try
            {
                if (mMailMessage != null)
                {
                    // Each Send builds a new client from the stored settings.
                    this.mSmtpClient = new SmtpClient();

                    this.mSmtpClient.Host = this.mSenderServerHost;
                    this.mSmtpClient.Port = this.mSenderPort;

                    this.mSmtpClient.UseDefaultCredentials = false;
                    this.mSmtpClient.EnableSsl = this.mEnableSsl;
                    if (this.mEnablePwdAuthentication)
                    {
                        NetworkCredential DefaultCredentials = new NetworkCredential(mSenderUsername, mSenderPassword);
                        // NetworkCredential.GetCredential returns the credential itself, so both
                        // branches end with the same user name and password.
                        this.mSmtpClient.Credentials = DefaultCredentials.GetCredential(mSmtpClient.Host, mSmtpClient.Port, "NTLM");
                    }
                    else
                    {
                        this.mSmtpClient.Credentials = new NetworkCredential(mSenderUsername, mSenderPassword);
                    }

                    this.mSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    this.mSmtpClient.Send(mMailMessage);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // A bare throw passes the original exception on with its stack trace.
                throw;
            }

        }
    }
}
