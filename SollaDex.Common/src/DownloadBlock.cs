/*
 * One chunk from a block-wise download, carrying its bytes, a length and an end-of-transfer flag.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class DownloadBlock
    {
        [DataMember]
        public bool IsEnd { get; set; }

        [DataMember]
        public int Length { get; set; }

        [DataMember]
        public byte[] Content { get; set; }
    }
}
