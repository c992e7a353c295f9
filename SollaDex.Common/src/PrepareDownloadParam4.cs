/*
 * Same keys as PrepareDownloadParam3 plus an OffsetType string; it is the argument of
 * PrepareDownload4.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class PrepareDownloadParam4
    {
        [DataMember]
        public DownloadType Type { get; set; }

        [DataMember]
        public string Model { set; get; }

        [DataMember]
        public System.Version Version { set; get; }      

        [DataMember]
        public string OffsetType { set; get; }
    }
}
