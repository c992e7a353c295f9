/*
 * Kinds of resource a download request can name. Each member is marked EnumMember, because the
 * data contract serializer only accepts enum members that carry that attribute.
 */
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
        RepairResource = 3,

        [EnumMember]
        Update = 4,

        [EnumMember]
        Software = 5,

        [EnumMember]
        Lense = 6,

        [EnumMember]
        控制箱AD校准参数 = 7
    }
}
