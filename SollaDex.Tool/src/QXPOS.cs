using System;

namespace SollaDex.Tool
{
    /// <summary>
    /// One plane record: position and attitude at the time of an exposure. Every field is nullable,
    /// and all fields are null when the line could not be split into nine fields.
    /// </summary>
    public class QXPOS
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public TimeSpan? Time { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public double? Latitude { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        public double? Longitude { get; set; }

        /// <summary>
        /// 海拔高度
        /// </summary>
        public double? AbsoluteAltitude { get; set; }

        /// <summary>
        /// 俯仰角
        /// </summary>
        public double? Pitch { get; set; }

        /// <summary>
        /// 滚转角
        /// </summary>
        public double? Roll { get; set; }

        /// <summary>
        /// 偏航角/航向角
        /// </summary>
        public double? Yaw { get; set; }

    }

}
