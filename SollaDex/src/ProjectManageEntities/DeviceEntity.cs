/*
 * A device record holding camera model and serial, drone model, and a user Id.
 */
namespace SollaDex.ProjectManageEntities
{
    public class DeviceEntity
    {
        public int Id { get; set; }
        public string CameraModel { get; set; }
        public string CameraSn { get; set; }
        public string DroneModel { get; set; }
        public int UserId { get; set; }
    }
}
