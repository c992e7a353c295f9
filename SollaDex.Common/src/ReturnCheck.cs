/*
 * Extends ReturnMsg with a total amount held as a double.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class ReturnCheck : ReturnMsg
    {
        [DataMember]
        public double total { get; set; }
    }
}
