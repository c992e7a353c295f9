/*
 * Message contract for uploading a file: device identity, file name and size go as SOAP headers
 * and the content as the stream body. UploadPOS and UploadLog take it.
 */
using System.IO;
using System.ServiceModel;

namespace SollaDex.Common
{
    [MessageContract]
    public class UploadParam
    {
        [MessageHeader]
        public string IP { get; set; }

        [MessageHeader]
        public string MAC { get; set; }

        [MessageHeader]
        public string DeviceModel { get; set; }

        [MessageHeader]
        public string SerialNumber { set; get; }

        [MessageHeader]
        public string FileName { get; set; }

        [MessageHeader]
        public long FileSize { get; set; }

        [MessageBodyMember]
        public MemoryStream Stream { get; set; }
    }
}
