/*
 * Message contract whose body carries only the requested Version.
 */
using System;
using System.ServiceModel;

namespace SollaDex.Common
{
    [MessageContract]
    public class DownloadParam
    {
        [MessageBodyMember]
        public Version Version { get; set; }
    }
}
