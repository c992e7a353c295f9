namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// 相机型号类
    /// </summary>
    public class CameraModel
    {
        /// <summary>
        /// 相机型号名称（如DJI FC3170）
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 最宽像幅，宽的像素数
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// 最窄像幅，窄的像素数
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 像元尺寸（根据官网数据看，x和y一定相等）
        /// </summary>
        public double UnitSize { get; set; }
        /// <summary>
        /// 镜头焦距
        /// </summary>
        public double FocusLength { get; set; }

        /// <summary>
        /// Lists and combo boxes that show a CameraModel display its Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// 相机型号系列类
    /// </summary>
    public class CameraSeries
    {
        /// <summary>
        /// 相机型号系列名称（如DJI FC3170）
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 相机型号信息
        /// </summary>
        public CameraModel cameraModel { get; set; }
    }
}
