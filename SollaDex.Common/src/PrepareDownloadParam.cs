/*
 * Request to prepare a download, selecting the resource by type, version and a Bits string.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class PrepareDownloadParam
    {
        [DataMember]
        public DownloadType Type { get; set; }

        [DataMember]
        public System.Version Version { set; get; }

        [DataMember]
        public string Bits { get; set; }

    }
}
