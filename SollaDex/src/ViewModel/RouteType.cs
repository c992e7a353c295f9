using SollaDex.Model;
using System.Collections.Generic;

namespace SollaDex.ViewModel
{
    /// <summary>
    /// 航线类型; the order is NewTaskWindow's list.
    /// </summary>
    public enum RouteType
    {
        GroundRoute,
        FacadeRoute,
        AroundRoute
    }

    /// <summary>
    /// Extension methods that give readable names for route types.
    /// </summary>
    public static class RouteTypeHelper
    {
        /// <summary>
        /// 航线类型转字符串
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string TypeToString(this RouteType type)
        {
            // Only three route types have a name; any other value, including one cast from an
            // undefined number, falls through to the default.
            switch (type)
            {
                case RouteType.GroundRoute:
                    return "仿地航线";
                case RouteType.FacadeRoute:
                    return "立面航线";
                case RouteType.AroundRoute:
                    return "环绕航线";
            }

            // Fallback text for types without a mapping, so callers always get a non-null string.
            return "Unknow";
        }


    }

    /// <summary>
    /// 航线任务
    /// </summary>
    public class RouteTask
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public string TaskId { get; set; }
        /// <summary>
        /// 任务航线名称
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// 任务航线类型
        /// </summary>
        public RouteType TaskType { get; set; }

        /// <summary>
        /// 航线设置
        /// </summary>
        public RouteSetterBase RouteSetter
        {
            get;
            set;
        }

        /// <summary>
        /// 规划的航线点
        /// </summary>
        public List<RoutePlanningLib.PointLatLngEx> PointPeakList
        {
            get;
            set;
        }
    }

}
