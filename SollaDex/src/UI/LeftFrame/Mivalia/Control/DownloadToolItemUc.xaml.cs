/*
 * A user control for one download entry whose click handlers pass paths to the Windows shell,
 * which opens a file with its associated program or a folder in the file browser. The open-file
 * handler reads the path from the DataContext. The other handler asks shell32 for the current
 * user's Downloads folder through the nested helper, which ConfigHelper also uses as its fallback
 * download path.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace SollaDex.UI.LeftFrame.Mivalia.Control
{
    /// <summary>
    /// DownloadToolItemUc.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadToolItemUc : UserControl
    {
        public DownloadToolItemUc()
        {
            InitializeComponent();
        }

        private void OpenFile_OnClick(object sender, RoutedEventArgs e)
        {
            // The direct cast requires DataContext to be a DownloadItemInfo when clicked, and
            // UseShellExecute lets the shell choose the program for a document path.
            Process.Start(new ProcessStartInfo { FileName = ((DownloadItemInfo)DataContext).FilePath, UseShellExecute = true });
        }

        public static class KnownFolderHelper
        {
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]  //此API在shlobj.h头文件中定义 
            static extern int SHGetKnownFolderPath(
                [MarshalAs(UnmanagedType.LPStruct)]Guid rfid,
                uint dwFlags,
                IntPtr hToken,
                out string pszPath);
            public static string GetDownload()
            {
                // Flags 0 and a zero token request the current user's path with default behaviour.
                SHGetKnownFolderPath(KnownFolder.Downloads, 0, IntPtr.Zero, out string pPath);
                return pPath;
                
            }
        }

        // 在这里定义我们所需要找的windows系统下各类型文件夹的ID
        public static class KnownFolder
        {
            // 下载
            public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
           
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {

            string pPath=KnownFolderHelper.GetDownload();

           Process.Start(new ProcessStartInfo { FileName = pPath, UseShellExecute = true });
        }
    }
}
