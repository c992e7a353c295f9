/*
 * Plain data holders for a camera model's name, pixel width and height, unit size and focus
 * length, plus a named series that groups one such model.
 */
namespace SollaDex.GIS.UI
{
    /// <summary>
    /// 相机型号信息
    /// </summary>
    public class CameraModel
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double UnitSize { get; set; }
        public double FocusLength { get; set; }

        /// <summary>
        /// Returns only Name, so any control that shows these objects through ToString displays the
        /// model name; a null Name gives null text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// 相机型号系列
    /// </summary>
    public class CameraSeries
    {
        /// <summary>
        /// 相机型号系列
        /// </summary>
        public string Name { set; get; }
        /// <summary>
        /// 相机型号
        /// </summary>
        public CameraModel cameraModel { set; get; }
    }
}
