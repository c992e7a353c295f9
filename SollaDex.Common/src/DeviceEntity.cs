/*
 * A WCF data contract for one device's record: serial, model, owner and contact fields, activation
 * flag and time, and insurance, all sent as data members.
 */
using System;
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class DeviceEntity
    {
        [DataMember]
        public string SN { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Supplier { get; set; }

        [DataMember]
        public int Activated { get; set; }

        /// <summary>
        /// DateTime is a value type, so an unset ActivationTime holds default(DateTime), not null.
        /// </summary>
        [DataMember]
        public DateTime ActivationTime { get; set; }

        [DataMember]
        public string Insurance { get; set; }
    }
}
