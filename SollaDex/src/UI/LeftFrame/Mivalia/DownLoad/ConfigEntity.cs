namespace SollaDex.UI.LeftFrame.Mivalia.DownLoad
{
    /// <summary>
    /// 配置文件
    /// </summary>
    public class ConfigEntity
    {
        /// <summary>
        /// 默认下载路径
        /// </summary>
        public string DownLoadPath { get; set; }
    }
}
