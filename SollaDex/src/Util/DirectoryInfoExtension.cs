using System.IO;

namespace SollaDex.Util
{
    public static class DirectoryInfoExtension
    {
        /// <summary>
        /// Deletes the folder with everything in it, clearing read-only files first.
        /// </summary>
        public static void ForceDelete(this DirectoryInfo dir)
        {
            foreach (FileInfo file in dir.GetFiles("*", SearchOption.AllDirectories))
            {
                file.Attributes = FileAttributes.Normal;
            }
            dir.Delete(true);
        }
    }
}
