using Ionic.Zip;
using System;

namespace SollaDex.Helper
{
    public static class ZipHelper
    {
        /// <summary>
        /// Extracts every entry of the zip into dir, overwriting; on failure returns false with the
        /// reason in errorMsg.
        /// </summary>
        public static bool UnZipFile(string zipPath, string dir, out string errorMsg)
        {
            errorMsg = "";
            try
            {
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    zip.ExtractAll(dir, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }
    }
}
