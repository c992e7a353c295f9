/*
 * Applies a staged update: after a three-second wait, merges everything under other\d in the
 * current directory into that directory, overwriting same-named files, then launches SollaDex.exe
 * from there. Any exception is logged, not rethrown, and one thrown before the launch means the
 * application is not restarted.
 */
namespace SollaDex.Replace
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.IO;
    using System.Threading;

    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Log.Info("开始替换文件");
                Thread.Sleep(3000);
                var dirApplication = Directory.GetCurrentDirectory();
                var dirUpdateTemp = Path.Combine(dirApplication, "other\\d");
                // With nothing staged it exits without starting the application.
                if (!Directory.Exists(dirUpdateTemp))
                {
                    return;
                }

                MoveDirectory(dirUpdateTemp, dirApplication);
                Log.Info("重启程序");
                // Resolved from the current directory, not this executable's location.
                var pathApp = Path.Combine(dirApplication, "SollaDex.exe");
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = pathApp,
                        UseShellExecute = false
                    }
                };
                process.Start();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Recursive merge: every file is copied over its destination namesake and then deleted,
        /// each subfolder is created only if missing and recursed into, and the emptied source
        /// folder is removed last.
        /// </summary>
        static void MoveDirectory(string dirSrc, string dirDest)
        {
            var srcDir = new DirectoryInfo(dirSrc);
            var srcFiles = srcDir.GetFiles();
            var srcSubDirs = srcDir.GetDirectories();
            var destDir = new DirectoryInfo(dirDest);
            var destSubDirs = destDir.GetDirectories();

            //1 修改文件
            foreach (var srcFile in srcFiles)
            {
                var pathDest = Path.Combine(dirDest, srcFile.Name);
                srcFile.CopyTo(pathDest, true);
                srcFile.Delete();
            }

            foreach (var srcSubDir in srcSubDirs)
            {
                var pathDest = Path.Combine(dirDest, srcSubDir.Name);
                if (!destSubDirs.Any(x => x.Name == srcSubDir.Name))
                {
                    Directory.CreateDirectory(pathDest);
                }

                MoveDirectory(srcSubDir.FullName, pathDest);
            }

            // Non-recursive delete; it succeeds because the loops above emptied the folder, and
            // throws if anything remains.
            srcDir.Delete();
        }
    }
}
