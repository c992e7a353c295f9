/*
 * Archives a path by starting WinRAR.exe from a WinRAR folder under the current working directory
 * with its add command, then waits for it to finish. The result is true once the process has
 * exited. Any exception, such as a missing executable, yields false.
 */
using System;
using System.Diagnostics;

namespace SollaDex.Helper
{
    public class RarHelper
    {
        public static bool RAR(String path, string rarPath, string rarName)
        {
            bool isok = false;
            try
            {
                string strRar = System.Environment.CurrentDirectory + "\\WinRAR\\WinRAR.exe";
                // For example, rarName "out.rar" and path "data" give: a "out.rar" "data".
                // Relative paths resolve against rarPath, the working directory.
                String cmd = string.Format("a \"{0}\" \"{1}\"", rarName, path);
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = strRar;
                info.UseShellExecute = false;
                info.Arguments = cmd;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.WorkingDirectory = rarPath;
                Process pro = new Process();
                pro.StartInfo = info;
                pro.Start();
                pro.WaitForExit();
                if (pro.HasExited)
                {
                    isok = true;
                }
                pro.Close();
            }
            catch (Exception)
            {
            }
            return isok;
        }
    }
}
