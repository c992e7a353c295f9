/*
 * One download in the list: its address, file name and target path, plus a Progress text that
 * starts at "0%" and raises a change notification on every set.
 */
using SollaDex.UI.LeftFrame.Mivalia.DownLoad;

namespace SollaDex.UI.LeftFrame.Mivalia.Control
{
    /// <summary>
    /// 下载任务
    /// </summary>
    public class DownloadItemInfo : BaseViewModel
    {
        private string _progress = "0%";

        public string Url { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }
    }
}
