/*
 * Lists downloads and runs each one with its own WebClient. DownloadFile records the item both in
 * GlobalInfo.DownloadSetting and in the collection bound to icItems, then keeps the item's
 * Progress text current from the client's events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Windows.Controls;
using SollaDex.UI.LeftFrame.Mivalia.DownLoad;

namespace SollaDex.UI.LeftFrame.Mivalia.Control
{
    /// <summary>
    /// 下载列表：项目数据页发起的下载
    /// </summary>
    public partial class DownloadToolUc : UserControl
    {
        private readonly ObservableCollection<DownloadItemInfo> items = new ObservableCollection<DownloadItemInfo>();

        public DownloadToolUc()
        {
            InitializeComponent();
            icItems.ItemsSource = items;
        }

        /// <summary>
        /// Fetches url into the download folder (ConfigHelper) as fileName and lists it with its progress.
        /// </summary>
        public void DownloadFile(string url, string fileName)
        {
            // The configuration is loaded on first use, since the target path comes from its
            // DownLoadPath.
            if (ConfigHelper.Config == null)
            {
                ConfigHelper.LoadLocalConfig();
            }
            DownloadItemInfo item = new DownloadItemInfo { Url = url, FileName = fileName, FilePath = Path.Combine(ConfigHelper.Config.DownLoadPath, fileName) };
            if (GlobalInfo.DownloadSetting.DownloadItemInfos == null)
            {
                GlobalInfo.DownloadSetting.DownloadItemInfos = new List<DownloadItemInfo>();
            }
            GlobalInfo.DownloadSetting.DownloadItemInfos.Add(item);
            // The collection feeds icItems, so it is changed on the UI thread.
            Dispatcher.Invoke(() => items.Add(item));
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (s, e) => item.Progress = e.ProgressPercentage + "%";
            client.DownloadFileCompleted += (s, e) =>
            {
                // On failure Progress shows the error message instead of a percentage; the client
                // is disposed either way.
                item.Progress = e.Error == null ? "100%" : e.Error.Message;
                client.Dispose();
            };
            client.DownloadFileAsync(new Uri(url), item.FilePath);
        }
    }
}
