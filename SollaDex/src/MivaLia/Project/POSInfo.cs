/*
 * Carries the image POS payload: per-photo positions, camera groups, the coordinate system and the
 * project id. The JsonProperty orders serialize them in that sequence.
 */
using Newtonsoft.Json;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 影像POS信息
    /// </summary>
    public class POSInfo
    {
        [JsonProperty(Order = 0)]
        public PhotoInfo[] posList { get; set; }
        [JsonProperty(Order = 1)]
        public PhotoGroup[] photoGroupList { get; set; }

        /// <summary>
        /// 坐标系：必填 "4326":WGS84,"4490":2000系；
        /// </summary>
        [JsonProperty(Order = 2)]
        public string crsId { get; set; }

        /// <summary>
        ///平台架次标识，系统自动生成，可空
        /// </summary>
        [JsonProperty(Order = 3)]
        public string projectId { get; set; }
    }
}
