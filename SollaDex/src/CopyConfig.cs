/*
 * Serializable set of options that control photo copying. Config.ReadConfig fills most of it from
 * the Copy section, and WriteConfig saves part of it. ShareDB passes one instance into each copy
 * task file and reads it back when a task is resumed.
 */
using SollaDex.Helper;

namespace SollaDex
{
    [System.Serializable]
    public class CopyConfig
    {
        /// <summary>
        /// 是否拷贝被忽略（在Ignore文件夹中）的图片
        /// </summary>
        public bool NotCopyIgnore { get; set; }
        /// <summary>
        /// 是否显示拷贝速度
        /// </summary>
        public bool ShowCopySpeed { get; set; }

        public bool WriteMetadata { get; set; }
        public WriteMetadataMethod WriteMetadataMethod { get; set; }

        public bool WriteFlightDegree { get; set; }
        public bool WriteGimbalDegree { get; set; }
        public bool WriteRtkStd { get; set; }
        public bool WriteSpeed { get; set; }

        public bool GenerateExcel { get; set; }
        /// <summary>
        /// Defaults to WGS84, which is also the value Config falls back to.
        /// </summary>
        public EnumHelper.Coordinate Coordinate { get; set; } = EnumHelper.Coordinate.WGS84;

        public CopyRtkLevel CopyRtkLevel { get; set; }

        public bool IgnoreLow { get; set; }
        public double IgnoreLowHeight { get; set; }

        public bool RotatePhoto { get; set; }

        /// <summary>
        /// Stays int.MaxValue unless ReadConfig reads a MaxCount element, which it does not do when
        /// the config file is missing.
        /// </summary>
        public int CopyMaxCount { get; set; } = int.MaxValue;

        /// <summary>
        /// 是否移除标志为无效的图片
        /// </summary>
        public bool IgnoreRemove { get; set; }
        /// <summary>
        /// 是否在目标文件夹中生成mrk文件
        /// </summary>
        public bool CreateMrkFile { get; set; }
    }
}
