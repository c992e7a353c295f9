/*
 * Reply shared by every PrepareDownload variant: a success flag, a message, a length and a hash
 * held as raw bytes.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class PrepareDownloadResult
    {
        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public long Length { set; get; }

        [DataMember]
        public byte[] Hash { get; set; }
    }
}
