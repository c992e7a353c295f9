/*
 * Serializable pair of sub-user ID and task ID, exchanged as a WCF data contract.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class CostInfo
    {
        [DataMember]
        public long subUserId { get; set; }

        [DataMember]
        public long taskId { get; set; }
    }
}
