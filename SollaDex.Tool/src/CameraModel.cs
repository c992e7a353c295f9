/*
 * Plain data holders: a camera model with sensor pixel dimensions, unit size and focal length, and
 * a named series that points at one such model.
 */
namespace SollaDex.Tool
{
    public class CameraModel
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double UnitSize { get; set; }
        public double FocusLength { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class CameraSeries
    {
        public string Name { get; set; }
        public CameraModel cameraModel { get; set; }
    }


}
