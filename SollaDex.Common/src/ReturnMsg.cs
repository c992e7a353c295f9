/*
 * A WCF data contract with no members, so it serialises empty.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class ReturnMsg
    {
    }
}
