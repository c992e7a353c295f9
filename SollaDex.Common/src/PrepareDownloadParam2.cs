/*
 * Prepare-download request that selects the resource by type, device model and serial number
 * instead of by version.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class PrepareDownloadParam2
    {
        [DataMember]
        public DownloadType Type { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string SN { get; set; }
    }
}
