/*
 * Extends ReturnMsg with an object-typed member, whose runtime type must be known to the
 * serializer.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class testinfo:ReturnMsg
    {
        [DataMember]
        public object data { get; set; }
    }
}
