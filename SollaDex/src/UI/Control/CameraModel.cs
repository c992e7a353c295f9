namespace SollaDex.UI.Control
{
    /// <summary>
    /// Plain holder of one camera's image size in pixels, pixel pitch in micrometres and focal
    /// length in millimetres.
    /// </summary>
    public class CameraModel
    {
        /// <summary>
        /// 相机名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 图片宽 单位为像素点
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 图片高 单位为像素点
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// 像素点尺寸 单位为微米
        /// </summary>
        public double UnitSize { get; set; }

        /// <summary>
        /// 镜头焦距 毫米
        /// </summary>
        public double FocusLength { get; set; }

        /// <summary>
        /// Returns Name so a list or combo box bound to these objects shows the camera name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
