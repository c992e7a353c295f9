using System;
using Newtonsoft.Json;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 影像POS信息相机信息
    /// </summary>
   public class PhotoGroup
    {
        /// <summary>
        /// 影像目录: 必须是相对路径，以../开始; 必填，字符串
        /// </summary>
        [JsonProperty(Order = 0)]
        public string groupPath { get; set; }

        /// <summary>
        /// 宽度；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 1)]
        public double width { get; set; }
        /// <summary>
        /// 高度；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 2)]
        public double height { get; set; }


        /// <summary>
        /// 焦距；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 3)]
        public double focalLength { get; set; }
        /// <summary>
        /// 传感器尺寸；必填，Double
        /// </summary>
        [JsonProperty(Order = 4)]
        public double sensorSize { get; set; }

        /// <summary>
        /// 主点X坐标；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 5)]
        public double principalPointX { get; set; }
        /// <summary>
        /// 主点Y坐标；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 6)]
        public double principalPointY { get; set; }
        /// <summary>
        /// 畸变参；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 7)]
        public double k1 { get; set; }

        /// <summary>
        /// 畸变参；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 8)]
        public double k2 { get; set; }

        /// <summary>
        /// 畸变参；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 9)]
        public double k3 { get; set; }

        /// <summary>
        /// 畸变参；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 10)]
        public double p1 { get; set; }

        /// <summary>
        /// 畸变参；必填，Double  0.1mm
        /// </summary>
        [JsonProperty(Order = 11)]
        public double p2 { get; set; }

    }
}
