using System;
using Newtonsoft.Json;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 影像位置信息
    /// </summary>
    public class PhotoInfo
    {
        /// <summary>
        /// 图片名称，必填，字符串
        /// </summary>
        [JsonProperty(Order = 0)]
        public string photoFileName { get; set; }

        /// <summary>
        /// 东，必填，Double，东北天坐标
        /// </summary>
        [JsonProperty(Order = 1)]
        public double x0 { get; set; }

        /// <summary>
        /// 北，必填，Double，东北天坐标
        /// </summary>
        [JsonProperty(Order = 2)]
        public double y0 { get; set; }

        /// <summary>
        /// 天，必填，Double，东北天坐标
        /// </summary>
        [JsonProperty(Order = 3)]
        public double z0 { get; set; }

        /// <summary>
        /// azimuth方位角 对应无人机偏航角度Oc=YawDegrees；必填，Double，角度（-180~180）
        /// </summary>
        [JsonProperty(Order = 4)]
        public double yaw { get; set; }

        /// <summary>
        /// 俯仰角 对应无人机云台角度Ok=GimbalPitchDegree; 必填，Double，角度（-90~90,向上为正）
        /// </summary>
        [JsonProperty(Order = 5)]
        public double pitch { get; set; }
        /// <summary>
        /// 横滚角 对应无人机云台横滚角度； 必填，Double，角度（-90~90正右反左）
        /// </summary>
        [JsonProperty(Order = 6)]
        public double roll { get; set; }



    }
}
