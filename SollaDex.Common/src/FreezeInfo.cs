/*
 * Data contracts for a sub-user model and, derived from it, a freeze request that adds cost, task
 * ID, photo count and a capability.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class ModelInfo
    {
        [DataMember]
        public long subUserId { get; set; }
    }

    /// <summary>
    /// FreezeInfo inherits subUserId from ModelInfo, so both contracts carry that member on the
    /// wire.
    /// </summary>
    [DataContract]
    public class FreezeInfo : ModelInfo
    {
        [DataMember]
        public double cost { get; set; }

        [DataMember]
        public long taskId { get; set; }

        [DataMember]
        public int photoNum { get; set; }

        [DataMember]
        public Capability capabilityList { get; set; }

        [DataContract]
        public class Capability
        {
            [DataMember]
            public string capabilityType { get; set; }
        }
    }
}
