/*
 * A WCF data contract carrying a user name and password as plain strings.
 */
using System.Runtime.Serialization;

namespace SollaDex.Common
{
    [DataContract]
    public class UserEntity
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
