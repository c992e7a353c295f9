/*
 * Describes one image file. The constructor copies name, full path, folder and size from a
 * FileInfo and builds a nested ImageInit with the same name, path and size. The file contents are
 * read only when fileMD5 is requested, which hashes the whole file through getMD5ByHashAlgorithm
 * on every access. GetMD5HashFromFile is a second MD5 helper; it returns lowercase hex, whereas
 * getMD5ByHashAlgorithm returns uppercase.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 图片信息
    /// </summary>
    public class ImageDetail
    {
        /// <summary>
        /// 图片名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 全路径
        /// </summary>
        public string fullName { get; set; }
        /// <summary>
        /// 路径
        /// </summary>
        public string pathName { get; set; }

        public string projectId { get; set; }


        /// <summary>
        /// 文件MD5
        /// </summary>
        public string fileMD5
        {
            get
            {
                // Recomputed on each read, so every access rereads the whole file and throws
                // ArgumentException if the file has since been removed.
                return getMD5ByHashAlgorithm(this.fullName);
            }
        }
        /// <summary>
        /// 文件大小
        /// </summary>
        public long fileSize { get; set; }

        public ImageInit imageInit { get; set; }

        public ImageDetail(string id, FileInfo file)
        {
            this.projectId = id;
            this.fullName = file.FullName;
            this.name = file.Name;
            this.pathName = file.DirectoryName;
            this.fileSize = file.Length;
            // The long size is cast to int. In an unchecked context, a file larger than
            // int.MaxValue bytes (about 2 GB) gets a wrapped value in imageInit, while fileSize
            // keeps the true length.
            this.imageInit = new ImageInit() { name = this.name, path = this.fullName, fileSize =(int) this.fileSize };
        }


        ///<summary>  
        ///根据文件的完全限定名获取该文件的哈希值  
        ///</summary>  
        ///<param name="path">文件的完全限定名</param>  
        public static string getMD5ByHashAlgorithm(string path)
        {
            if (!File.Exists(path))
            {
                throw new ArgumentException(string.Format("<{0}>, 不存在", path));
            }

            // 缓冲区16K  
            int BUFFER = 1 * 16384;
            byte[] buffer = new byte[BUFFER];

            // 读取指定的文件  
            Stream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

            // 计算MD5时用到的对象  
            HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();

            int offset = 0;
            // TransformBlock also copies its input into this array; only the running hash state
            // inside hashAlgorithm matters for the result.
            byte[] buff = new byte[BUFFER];
            // 非流的处理方式  
            while ((offset = fs.Read(buffer, 0, buffer.Length)) > 0)
            {
                // 非流的处理方式  
                // 基于块对输入和输出数组的指定区域计算加密哈希值  
                hashAlgorithm.TransformBlock(buffer, 0, offset, buff, 0);
            }

            // 处理非流模式下最后一块数据  
            hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
            // TransformFinalBlock with zero bytes completes the hash, so Hash holds 16 bytes.
            // BitConverter renders them as uppercase pairs joined by dashes, such as "AB-CD-...".
            string hash = BitConverter.ToString(hashAlgorithm.Hash);
            hashAlgorithm.Clear();

            fs.Close();
            // Removing the dashes leaves 32 uppercase hex characters.
            hash = hash.Replace("-", "");
            return hash;
        } 

        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                // ComputeHash reads the stream to its end in a single call.
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // "x2" gives two lowercase hex digits per byte, so the 16-byte hash becomes 32
                    // characters.
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file, is rethrown as a plain Exception that
                // carries only the original message.
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }

        /// <summary>
        /// 用于生成圖片信息的类
        /// </summary>
        public class ImageInit
        {
            /// <summary>
            /// 文件名称
            /// </summary>
            public string name { get; set; }
            /// <summary>
            /// 文件完整路径
            /// </summary>
            public string path { get; set; }
            /// <summary>
            /// 文件大小
            /// </summary>
            public int fileSize { get; set; }
        }


    }
}
