/*
 * Message contract for a file download: size, success flag and message travel as SOAP headers,
 * while the stream forms the body.
 */
using System.IO;
using System.ServiceModel;

namespace SollaDex.Common
{
    [MessageContract]
    public class DownloadResult
    {
        [MessageHeader]
        public long FileSize { get; set; }

        [MessageHeader]
        public bool IsSuccess { get; set; }

        [MessageHeader]
        public string Message { get; set; }

        [MessageBodyMember]
        public MemoryStream Stream { get; set; }
    }
}
