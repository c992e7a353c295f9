/*
 * Keeps the last login in a three-line file: the user name, "True" or "False" for keeping the
 * password, and the kept password. That password is protected with DPAPI for the current Windows
 * user and Base64-encoded. The constructor loads the file and SaveFile rewrites it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SollaDex.UserManagement
{
    /// <summary>
    /// Remember-me file: the last user name, whether to keep the password, and the password
    /// (encrypted for the current Windows user) when it is kept.
    /// </summary>
    public class LoginHelper
    {
        /// <summary>
        /// A relative path, resolved against the process's current directory.
        /// </summary>
        private const string FilePath = "other\\login.info";

        public string User { get; private set; } = "";

        public bool IsSave { get; private set; }

        public string PW { get; private set; } = "";

        public LoginHelper()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }
                string[] lines = File.ReadAllLines(FilePath);
                User = lines[0];
                IsSave = bool.Parse(lines[1]);
                if (IsSave && lines.Length > 2 && lines[2] != "")
                {
                    PW = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(lines[2]), null, DataProtectionScope.CurrentUser));
                }
            }
            catch (Exception ex)
            {
                // Any read, parse or decrypt failure, such as an empty file, is logged, and the
                // fields keep whatever was read before it.
                Log.Warn("读取登录信息失败：" + ex.Message);
            }
        }

        public void SaveFile(string user, string pw, bool isSave)
        {
            User = user;
            IsSave = isSave;
            PW = isSave ? pw : "";
            // Without saving, the third line is empty, which the constructor treats as no
            // password.
            string protectedPW = isSave ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pw), null, DataProtectionScope.CurrentUser)) : "";
            Directory.CreateDirectory("other");
            File.WriteAllLines(FilePath, new[] { user, isSave.ToString(), protectedPW });
        }
    }
}
