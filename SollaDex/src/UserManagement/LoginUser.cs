using System;
using System.Security.Cryptography;
using System.Text;

namespace SollaDex.UserManagement
{
    /// <summary>
    /// The account signed in on UserPage.
    /// </summary>
    public class LoginUser
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// MD5 of Password as upper-case hex.
        /// </summary>
        public string PasswordHash
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Password ?? ""))).Replace("-", "");
                }
            }
        }
    }
}
