/*
 * A user record: name, role, group, the camera and drone serial numbers tied to the user, join and
 * creation times, and a nullable update time.
 */
using System;

namespace SollaDex.ProjectManageEntities
{
    public class UserEntity
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string UserRole { get; set; }
        public string GroupName { get; set; }
        public string CameraSn { get; set; }
        public string DroneSn { get; set; }
        public DateTime JoinTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime? UpdatedTime { get; set; }
    }
}
