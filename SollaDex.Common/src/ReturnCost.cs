/*
 * Extends ReturnMsg with a task's cost record. Numeric fields default to -1, so values that were
 * never filled stand apart from real zeros. Timestamps are carried as strings.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class ReturnCost : ReturnMsg
    {
        [DataMember]
        public long subUserId { get; set; } = -1;

        [DataMember]
        public long taskId { get; set; } = -1;

        [DataMember]
        public int photoNum { get; set; } = -1;

        [DataMember]
        public int status { get; set; } = -1;

        /// <summary>
        /// capabilityType and the time strings have no default, so they stay null until filled.
        /// </summary>
        [DataMember]
        public string capabilityType { get; set; }

        [DataMember]
        public double cost { get; set; } = -1;

        [DataMember]
        public string createTime { get; set; }

        [DataMember]
        public string frozenTime { get; set; }

        [DataMember]
        public string unfrozenTime { get; set; }

        [DataMember]
        public string costTime { get; set; }
    }
}
