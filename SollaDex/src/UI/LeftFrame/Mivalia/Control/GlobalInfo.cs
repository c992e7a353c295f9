using System.Collections.Generic;

namespace SollaDex.UI.LeftFrame.Mivalia.Control
{
    /// <summary>
    /// 全局变量储存
    /// </summary>
    public class GlobalInfo
    {
        /// <summary>
        /// 下载数据储存类
        /// </summary>
        public static DownloadSetting DownloadSetting { get; set; } = new DownloadSetting();

        /// <summary>
        /// 收藏夹数据储存类
        /// </summary>
        public static FavoritesSetting FavoritesSetting { get; set; } = new FavoritesSetting();
    }

    /// <summary>
    /// 下载数据储存
    /// </summary>
    public class DownloadSetting
    {
        /// <summary>
        /// 任务集合
        /// </summary>
        public List<DownloadItemInfo> DownloadItemInfos { get; set; }
    }

    /// <summary>
    /// 收藏夹数据储存
    /// </summary>
    public class FavoritesSetting
    {
        /// <summary>
        /// 任务集合
        /// </summary>
        public List<TreeNode> FavoritesInfos { get; set; }
    }
}
