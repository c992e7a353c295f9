/*
 * Data shapes for project tasks and route planning: a styled polygon with an ordered list of
 * coordinates, a coordinate whose getters reformat the stored strings, and route settings held by
 * a base class and three variants for around, ground and facade routes. The coordinate getters
 * normalise on read, latitude and longitude to at most six decimals and height to at most ten
 * characters. The paths and points lists start null until assigned.
 */
using System.Collections.Generic;

namespace SollaDex.Model
{
    // 作业任务管理
    public class ProjectTaskModel
    {
    }

    // 待作业区域
    public class SurveyArea
    {
    }

    // 已完成作业范围
    public class SurveyFinishedArea
    {
    }

    // 预置控制点
    public class PresetControlPoint
    {
    }

    // 已测控制点
    public class HasSetControlPoint
    {
    }

    /// <summary>
    /// Styling values such as lineWidth, lineColor and fillTran are kept as strings; nothing here
    /// validates them.
    /// </summary>
    public class PropertyPolygonModel
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 面积
        /// </summary>
        public double area { get; set; }

        /// <summary>
        /// 长度
        /// </summary>
        public double length { get; set; }

        /// <summary>
        /// 线宽
        /// </summary>
        public string lineWidth { get; set; }

        /// <summary>
        /// 线颜色
        /// </summary>
        public string lineColor { get; set; }

        /// <summary>
        /// 是否显示线
        /// </summary>
        public bool showLine { get; set; }

        /// <summary>
        /// 填充颜色
        /// </summary>
        public string fillColor { get; set; }

        /// <summary>
        /// 颜色透明度
        /// </summary>
        public string fillTran { get; set; }

        /// <summary>
        /// paths has no initializer, so it is null until assigned.
        /// </summary>
        public List<CoordinateModel> paths { get; set; }
    }

    public class CoordinateModel
    {
        /// <summary>
        /// 坐标编号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        private string _latitude;
        public string latitude
        {
            get
            {
                // Text that parses as a double in the current culture comes back rounded to at
                // most six decimals with trailing zeros dropped: "30.1234567" reads as "30.123457"
                // and "30.500" as "30.5". Text that does not parse, including null, is returned
                // unchanged, and the stored string is never altered.
                if (double.TryParse(_latitude, out double result))
                    return result.ToString("0.######");
                return _latitude;
            }
            set
            {
                _latitude = value;
            }
        }

        /// <summary>
        /// 经度
        /// </summary>
        private string _longitude;
        public string longitude
        {
            get
            {
                // Same six-decimal rule as latitude.
                if (double.TryParse(_longitude, out double result))
                    return result.ToString("0.######");
                return _longitude;
            }
            set
            {
                _longitude = value;
            }
        }

        /// <summary>
        /// 高度
        /// </summary>
        private string _height;
        public string height
        {
            get
            {
                // Takes the largest i from 10 down to 1 that is not above the length and keeps
                // that many leading characters, which truncates to 10 characters: "123.4567891234"
                // becomes "123.456789". Shorter text is kept whole, and null or empty strings skip
                // the loop. The cut is written back into the field, so every later read sees the
                // shortened value.
                for (int i = 10; i > 0; i--)
                {
                    if (_height != null && _height.Length >= i)
                    {
                        _height = _height.Substring(0, i);
                        break;
                    }
                }
                return _height;
            }
            set
            {
                _height = value;
            }
        }
    }

    /// <summary>
    /// Shared route settings; points has no initializer and stays null until set.
    /// </summary>
    public class RouteSetterBase
    {
        public int DeviceSelectedIndex { get; set; }
        public double FocalLength { get; set; }//焦距

        public double FlightSpeed { get; set; }// 飞行速度 m/s
        public double HeadOverlap { get; set; }// 航向重叠度
        public double SideOverlap { get; set; }// 旁向重叠度
        public List<RoutePlanningLib.PointLatLngEx> points { get; set; }
        public double ShootInterval { get; set; }
    }
    public class AroundRouteSetter : RouteSetterBase
    {
        public double Expansion { get; set; }  // 扩展边界距离
        public double FlightHeight { get; set; }  // 飞行高度
        public double Resolution { get; set; }  // 分辨率
        public double PointCount { get; set; }  // 多边化点数
        public double Angle { get; set; }  // 方向角      
    }
    public class GroundRouteSetter : RouteSetterBase
    {
        public double TakeOffHeight { get; set; }  // 起飞点高      
        public double Expansion { get; set; }  // 扩展边界距离
        public double FlightHeight { get; set; }  // 飞行高度
        public double Resolution { get; set; }  // 分辨率
        public double GroundAngle { get; set; }  // 地面倾角       
    }
    public class FacadeRouteSetter : RouteSetterBase
    {
        public double DistanceFromObject { get; set; } // 离物距离
        public double ImageDpi { get; set; } // 重建中航线间距
        public double FacadeHigh { get; set; }  // 立面下界
        public double FlightHigh { get; set; }  // 飞行高度
        public double FlightLow { get; set; }  // 飞行高度
        /// <summary>
        /// CollectSelectedIndex, like DeviceSelectedIndex, holds a selection index as a plain int
        /// with no range check here.
        /// </summary>
        public int CollectSelectedIndex { get; set; }
        public double FacadeAngle { get; set; }  // 立面航摄方式 倾角 旁向重叠度       
    }
}
