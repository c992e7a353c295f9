/*
 * Defines the request and response shapes for creating a sub-user account, plus an AES helper.
 * QXUserPost returns a fixed master user name and, on every read of masterUserPwd, a freshly
 * encrypted password. Its sub-user fields default to empty strings and subExpiredTime to null.
 * QXUserGet mirrors the reply: a code, a message, and a nested QXInfo with the sub-user id, token,
 * name and suffix.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 用于提交的数据格式
    /// </summary>
    public class QXUserPost
    {
        /// <summary>
        /// 主账号的名称 必填
        /// </summary>
        public string masterUserName
        {
            get
            {
                return "demo-master";
            }
        }
        /// <summary>
        /// 使用AES对角色的账号密码加密，必填，一定加密
        /// </summary>
        public string masterUserPwd
        {
            get
            {
                // Encrypted through AesEncrypt on each access, so the serialized value is
                // uppercase hex.
                return AES.AesEncrypt("YOUR_MASTER_PASSWORD", "YOUR_AES_KEY_16B");
            }
        }

        /// <summary>
        /// 用户登录名， 必填
        /// </summary>
        public string loginName { get;  set; } = "12345";

        /// <summary>
        /// 手机号，选填
        /// </summary>
        public string subMobile { get; set; } = "";
        /// <summary>
        /// 真实名称，，选填
        /// </summary>
        public String subRealName { get; set; } = "";
        /// <summary>
        /// 身份证号码，，选填
        /// </summary>
        public String subIdNumber { get; set; } = "";

        /// <summary>
        /// 描述，，选填
        /// </summary>
        public String subDesc { get; set; } = "";

        /// <summary>
        /// 有效期，到期后将无法申请任何数据，不填表示永久有效
        /// </summary>
        public DateTime? subExpiredTime { get; set; }

    }

    /// <summary>
    /// 使用AES对主账号密码、授权账号密码加密
    /// </summary>
    public class AES
    {
        /// <summary>
        /// AES加密
        /// 需引用：using System.Security.Cryptography;
        /// </summary>
        /// <param name="str">要加密的字符串</param>
        /// <param name="key">加密密钥，要求为16位</param>
        /// <returns></returns>
        public static string AesEncrypt(string str, string key)
        {
            // Null or empty input returns null rather than ciphertext.
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            Byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

            // The key's UTF-8 bytes set the key size, so the key must encode to 16, 24 or 32 bytes
            // or assigning Key throws; ECB mode uses no IV.
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateEncryptor();
            // PKCS7 always adds padding, so a 5-byte input becomes one 16-byte block and a 16-byte
            // input becomes two blocks.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            // Each ciphertext byte becomes two uppercase hex digits, so one block gives 32
            // characters.
            return BitConverter.ToString(resultArray, 0).Replace("-", string.Empty).ToUpper();
        }

        /// <summary>
        /// AES解密
        /// 需引用：using System.Security.Cryptography;
        /// </summary>
        /// <param name="str">要解密的字符串</param>
        /// <param name="key">加密密钥，要求为16位，和加密密钥相同</param>
        /// <returns></returns>
        public static string AesDecrypt(string str, string key)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // The input is decoded as Base64 before decryption.
            Byte[] toEncryptArray = Convert.FromBase64String(str);

            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateDecryptor();
            // Uses the same key, mode and padding settings as AesEncrypt; PKCS7 padding is checked
            // and stripped here.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Encoding.UTF8.GetString(resultArray);
        }

}


    /// <summary>
    /// 获取的数据格式
    /// </summary>
    public class QXUserGet
    {
        /// <summary>
        /// Status code of the reply, with msg as its text; data carries the created sub-user's id,
        /// token, name and suffix.
        /// </summary>
        public int code { get; set; }
        public string msg { get; set; } = "";
        public QXInfo data { get; set; }

        public class QXInfo
        {
            public long subUserId { get; set; }

            public string token { get; set; } = "";

            public string subUserName { get; set; } = "";

            public string subUserSuffix { get; set; } = "";
        }
    }
}
