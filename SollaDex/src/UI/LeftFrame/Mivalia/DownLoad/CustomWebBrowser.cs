using System;
using CefSharp.Wpf;

namespace SollaDex.UI.LeftFrame.Mivalia.DownLoad
{
    /// <summary>
    /// 项目数据页的浏览器：页面发起的下载交给 DownloadCallBackEvent（下载列表）
    /// </summary>
    public class CustomWebBrowser : ChromiumWebBrowser
    {
        /// <summary>
        /// Raised with the download's address and the file name the server suggests.
        /// </summary>
        public event Action<string, string> DownloadCallBackEvent;

        /// <summary>
        /// Called by the browser engine's download handler when the page starts a download.
        /// </summary>
        public void OnBeforeDownload(string url, string suggestedFileName)
        {
            DownloadCallBackEvent?.Invoke(url, suggestedFileName);
        }
    }
}
