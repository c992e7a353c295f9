/*
 * Data contracts for balance figures per user, user rows, share-account rows, tasks with their
 * cost and timestamps, and a link from a share user name to a user ID. Most string members start
 * as empty strings rather than null, so a new entity serializes them as empty values. DateTime
 * members left unset serialize as DateTime.MinValue.
 */
using System;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace SollaDex.Common.QXData
{
    /// <summary>
    /// Modify and Total are separate doubles; nothing here derives one from the other, so whoever
    /// fills the entity must keep them consistent.
    /// </summary>
    [DataContract]
    public class FiguresEntity
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public long QXUserId { get; set; }

        [DataMember]
        public double Modify { get; set; }

        [DataMember]
        public double Total { get; set; }

        [DataMember]
        public DateTime CreateTime { get; set; }

        [DataMember]
        public DateTime ModifyTime { get; set; }

        [DataMember]
        public string Note { get; set; } = "";

    }

    [DataContract]
    public class QXUsersEntity
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public long subUserId { get; set; }
        [DataMember]
        public string loginName { get; set; } = "";
        [DataMember]
        public string subUserName { get; set; } = "";
        [DataMember]
        public string subUserSuffix { get; set; } = "";
        [DataMember]
        public string subMobile { get; set; } = "";
        [DataMember]
        public string subRealName { get; set; } = "";
        [DataMember]
        public string subIdNumber { get; set; } = "";
        [DataMember]
        public string subDesc { get; set; } = "";
        [DataMember]
        public DateTime subExpiredTime { get; set; }

        [DataMember]
        public DateTime CreateTime { get; set; }

    }


    [DataContract]
    public class ShareUsersEntity
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public string UserName { get; set; } = "";

        /// <summary>
        /// PasswordHash holds whatever string the caller sets; nothing in this type computes or
        /// compares it.
        /// </summary>
        [DataMember]
        public string PasswordHash { get; set; } = "";

        [DataMember]
        public string DisplayName { get; set; } = "";

        [DataMember]
        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// TaskEntity carries its own ID, the owning QXUserId and a TaskId, plus four timestamps for
    /// creation, freezing, unfreezing and cost.
    /// </summary>
    [DataContract]
    public class TaskEntity
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public long QXUserId { get; set; }

        [DataMember]
        public long TaskId { get; set; }

        [DataMember]
        public double Cost { get; set; }

        /// <summary>
        /// Status is a string defaulting to "-1", unlike the numeric -1 defaults in ReturnCost, so
        /// comparisons against it must use the string form.
        /// </summary>
        [DataMember]
        public string Status { get; set; } = "-1";

        [DataMember]
        public int PhotoNum { get; set; }

        [DataMember]
        public string CapabilityType { get; set; } = "";

        [DataMember]
        public DateTime CreateTime { get; set; }

        [DataMember]
        public DateTime FrozenTime { get; set; }

        [DataMember]
        public DateTime UnfrozenTime { get; set; }

        [DataMember]
        public DateTime CostTime { get; set; }
    }

    [DataContract]
    public class UsersEntity
    {
        [DataMember]
        public long ID { get; set; }

        /// <summary>
        /// ShareUserName has no initializer, so unlike the other entities' strings it starts as
        /// null.
        /// </summary>
        [DataMember]
        public string ShareUserName { get; set; }

        [DataMember]
        public long QXUserID { get; set; }
    }
}
