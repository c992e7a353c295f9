// Stand-in for the SMS gateway that sent the sign-up / reset captcha to the phone. The "message" is
// appended to CloudStore.Folder/sms.txt ("time phone captcha"), where a person on this machine reads it.
using SollaDex.MivaLia.API;
using System;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.UserManagement
{
    public class MessageHelper
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Makes a six-digit captcha and delivers it; the reply holds statusCode ("000000" when
        /// delivered) and statusMsg.
        /// </summary>
        public static Dictionary<string, object> SendTemplateSMS(string phone, out string captcha)
        {
            lock (random)
            {
                captcha = random.Next(0, 1000000).ToString("D6");
            }
            try
            {
                string path = Path.Combine(CloudStore.Folder, "sms.txt");
                lock (CloudStore.Gate)
                {
                    Directory.CreateDirectory(CloudStore.Folder);
                    File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, phone, captcha, Environment.NewLine));
                }
                Log.Info("验证码已写入 " + path);
                return new Dictionary<string, object> { { "statusCode", "000000" }, { "statusMsg", path } };
            }
            catch (Exception ex)
            {
                return new Dictionary<string, object> { { "statusCode", "-1" }, { "statusMsg", ex.Message } };
            }
        }

        public static bool ReceiveCAPTCHA(Dictionary<string, object> response, ref string statusCode)
        {
            statusCode = response["statusCode"].ToString();
            return statusCode == "000000";
        }
    }
}
