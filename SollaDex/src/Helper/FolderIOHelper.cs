/*
 * Copies and deletes directory trees on disk, recursively. CopyDirectory copies a folder's files,
 * optionally filtered by extension, then calls itself for each subfolder, and returns false if any
 * level threw. DeleteDirectory removes files, then subfolders depth-first, then the folder itself.
 * Both log failures through Log.Error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SollaDex.Helper
{
    class FolderIOHelper
    {
        /// <summary>  
        /// 复制文件夹（及文件夹下所有子文件夹和文件）  
        /// </summary>  
        /// <param name="SourcePath">待复制的文件夹路径</param>  
        /// <param name="DestinationPath">目标路径</param> 
        /// <param name="overwriteexisting">是否覆盖</param> 
        public static bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting = true, string ext = "")
        {
            bool success = true;

            try
            {
                // The trailing backslash lets file and folder names be appended by plain
                // concatenation, e.g. "D:\out" and "a.txt" become "D:\out\a.txt".
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                // A missing source copies nothing and still returns true.
                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        // ext is matched as a substring of the extension, which includes the dot,
                        // so "jp" matches both .jpg and .jpeg.
                        if (string.IsNullOrEmpty(ext) || flinfo.Extension.Contains(ext))
                        {
                            flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                        }
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        // Subfolders are copied with an empty filter, so ext applies only at the
                        // top level. A failed subfolder marks the result false, but the remaining
                        // subfolders are still copied.
                        if (CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting, "") == false)
                            success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("复制文件夹出错：" + SourcePath + "\n" + ex.Message + "\n" + ex.StackTrace);
                // An exception stops copying at this level; files already copied stay in place.
                success = false;
            }

            return success;
        }
        public static void DeleteDirectory(string SourcePath)
        {
            try
            {
                if (Directory.Exists(SourcePath))//如果存在这个文件夹删除之 
                {
                    // GetFileSystemEntries lists both files and folders, so File.Exists is used to
                    // separate them.
                    foreach (string d in Directory.GetFileSystemEntries(SourcePath))
                    {
                        if (File.Exists(d))
                        {
                            File.Delete(d); //直接删除其中的文件                        
                            Console.WriteLine(d);
                        }
                        else
                        {
                            DeleteDirectory(d); //递归删除子文件夹 
                        }
                    }
                    // Directory.Delete without the recursive flag needs an empty folder, hence the
                    // loop above. If a nested delete failed and was logged, this call throws and
                    // the parent is logged as well.
                    Directory.Delete(SourcePath); //删除已空文件夹 
                }
            }
            catch (Exception)
            {
                Log.Error("初始化相机-删除文件夹失败：" + SourcePath);
            }
        }
    }
}
