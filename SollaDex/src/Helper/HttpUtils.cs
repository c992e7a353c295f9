using System.Net;
using System.Text;

namespace SollaDex.Helper
{
    public static class HttpUtils
    {
        /// <summary>Posts the file as multipart/form-data (field "file"); the server's answer, or the error's text.</summary>
        public static string PostFormData(string url, string filePath)
        {
            try
            {
                using (var client = new WebClient())
                    return Encoding.UTF8.GetString(client.UploadFile(url, "POST", filePath));
            }
            catch (WebException e)
            {
                return e.Message;
            }
        }
    }
}
