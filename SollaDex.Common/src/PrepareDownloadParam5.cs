/*
 * Request for PrepareDownload5, naming a resource by type, camera model and resource name rather
 * than by version.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
namespace SollaDex.Common
{
    [DataContract]
    public class PrepareDownloadParam5
    {
        [DataMember]
        public DownloadType Type { get; set; }

        [DataMember]
        public string CameraModel { get; set; }

        [DataMember]
        public string ResourceName { get; set; }
    }
}
