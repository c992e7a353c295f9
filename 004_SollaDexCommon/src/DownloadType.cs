using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace SollaDex.Common
{

    [DataContract]
    public enum DownloadType
    {
        [EnumMember]
        Version = 0,

        [EnumMember]
        Firmware = 1,
		
		[EnumMember]
        CameraInfo= 2,

		[EnumMember]
        RepairResource = 3
    }
}
