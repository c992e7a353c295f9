using System.Windows;
using System.Windows.Controls;

namespace SollaDex.MivaLia
{
    /// <summary>
    /// 文件夹路径
    /// </summary>
    public class FolderPath
    {
        /// <summary>
        /// 文件夹全路径
        /// </summary>
        public string fullPath { get; set; }

        /// <summary>
        /// Empty constructor so fullPath can be set with an object initializer.
        /// </summary>
        public FolderPath() { }
    }
}
