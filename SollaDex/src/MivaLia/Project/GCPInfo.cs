/*
 * Holds the control-point payload for a project. The JsonProperty orders serialize gcpList first,
 * then crsId, then projectId.
 */
using Newtonsoft.Json;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 准实体文件信息
    /// </summary>
    public class GCPInfo
    {
        /// <summary>
        /// 平台架次标识，必填，字符串
        /// </summary>
        [JsonProperty(Order = 2)]
        public string projectId { get; set; }

        /// <summary>
        /// 坐标系标识，可空，字符串：
        ///默认"4490":2000系；其他选填:"4326":WGS84,"3857":墨卡托投影
        /// </summary>
        [JsonProperty(Order = 1)]
        public string crsId { get; set; }

        /// <summary>
        /// 测线POS信息
        /// </summary>
        [JsonProperty(Order = 0)]
        public PointInfo[] gcpList { get; set; }

        /// <summary>
        /// The numeric coordinate system id is stored as text, so 4490 becomes "4490"; gcpList
        /// stays null until assigned.
        /// </summary>
        public GCPInfo(string id,int crs)
        {
            this.projectId = id;
            this.crsId = crs.ToString();
        }
    }
}
