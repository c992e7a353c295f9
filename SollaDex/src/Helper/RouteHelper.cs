/*
 * Turns the boundary points a user drew into a flight route for an embedded HTML page and forwards
 * page requests both ways. DrawRouteToH5 reads settings from the route setter view models, builds
 * a ground, around or facade route with RouteUtil, stores the points on the current task, sends
 * the route JSON to page functions through JsSend and updates the route length text. The other
 * static methods forward task ids to named page functions, load KML text into the page, run an
 * export on the UI thread and turn an area from the page into a messenger message. coordinates
 * keeps the last boundary list drawn.
 */
using CefSharp;
using GMap.NET;
using Newtonsoft.Json;
using RoutePlanningLib;
using SollaDex.GIS.UI;
using SollaDex.GIS.UI.CommonWindows;
using SollaDex.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace SollaDex.Helper
{
    public class RouteHelper
    {
        /// <summary>
        /// Set by DrawRouteToH5 before any check, so it holds the latest input even when no route
        /// is drawn.
        /// </summary>
        public static List<PointLatLngEx> coordinates = null;
        /// <summary>
        /// 发送外扩输入框数据到h5
        /// </summary>
        /// <param name="parameter"></param>
        public void SendExpansionToH5(string parameter)
        {
            // The page function gets the route setter's expansion text first and the caller's
            // parameter second.
            var param = ViewModelLocator.LocatorInstance().RouteSetter.ExpansionText;
            JsSend.EvaluateScriptAsync("handleOutwardToLac", new[] { param, parameter }, null);
        }

        public void DrawRouteToH5(List<RoutePlanningLib.PointLatLngEx> glist)
        {
            coordinates = glist;
            // A zero interval or height stops here, after coordinates is updated but before
            // anything reaches the page.
            if (RouteSetterViewModel.IntervalDistance == 0 || RouteSetterViewModel.FlightHeight == 0)
            {
                return;
            }
            var routeType = ViewModelLocator.LocatorInstance().RoutePlanning.GetCurrentType;
            var task = ViewModelLocator.LocatorInstance().RoutePlanning.GetCurrentTask;
            if (routeType == null)
            {
                return;
            }

            // If the route type matches none of the branches below, this empty string and a zero
            // distance are still sent to the page.
            string coordinate = "";
            double distance = 0;

            if (routeType == RouteType.GroundRoute)
            {
                List<RoutePlanningLib.PointLatLngEx> tempGList = RouteUtil.CreateRoute(glist,
                            (float)ViewModelLocator.LocatorInstance().RouteSetter.GroundAngle,
                            (float)RouteSetterViewModel.IntervalDistance, 0, 3);
                coordinate = JsonConvert.SerializeObject(tempGList);
                task.RouteSetter.points = tempGList;
                // Json.NET writes the zero heights as 0.0, and only the JSON text is rewritten
                // with the flight height; the list stored on the task is left unchanged.
                coordinate = coordinate.Replace("\"Height\":0.0", "\"Height\":" + RouteSetterViewModel.FlightHeight);
                // Route length is the sum of consecutive legs; points A, B, C give d(A,B) +
                // d(B,C), and fewer than two points leave it at 0.
                for (int i = 1; i < tempGList.Count; i++)
                {
                    distance += GetDistance(tempGList[i - 1], tempGList[i]);
                }
            }
            else if (routeType == RouteType.AroundRoute)
            {
                if (RouteSetterViewModel.PointCount == 0 ||
                    RouteSetterViewModel.CenterDistance == 0)
                {
                    return;
                }
                List<PointLatLngEx> tempGList = RouteUtil.CreateRoute(glist,
                            0, (float)RouteSetterViewModel.IntervalDistance, 0, 3);
                List<double[][]> tempList = new List<double[][]>();
                // Points are read in pairs (0 and 1, 2 and 3, ...), and each pair becomes one
                // segment of two [lat, lng] arrays.
                for (int i = 0; i < tempGList.Count; i = i + 2)
                {
                    tempList.Add(new[] { new[] { tempGList[i].Lat, tempGList[i].Lng }, new[] { tempGList[i + 1].Lat, tempGList[i + 1].Lng } });
                }

                double fh = (double)RouteSetterViewModel.FlightHeight;//飞行高度
                double pointCount = (double)RouteSetterViewModel.PointCount;//圆周点数
                double radius = (double)RouteSetterViewModel.CenterDistance;//半径
                // The angle comes from the point count and is passed with the segments, height and
                // radius to place the circle waypoints.
                double angle = RouteUtil.getAngle(pointCount);
                var wpList = RouteUtil.getCircleIntersectionCoordinate(tempList, fh, angle, pointCount, radius);
                task.RouteSetter.points = wpList;
                coordinate = JsonConvert.SerializeObject(wpList);
                coordinate = coordinate.Replace("\"Height\":0.0", "\"Height\":" + RouteSetterViewModel.FlightHeight);
                for (int i = 1; i < wpList.Count; i++)
                {
                    distance += GetDistance(wpList[i - 1], wpList[i]);
                }
            }
            else if (routeType == RouteType.FacadeRoute)
            {

                var routSetter = ViewModelLocator.LocatorInstance().RouteSetter;
                double flightHigh, flightLow, distanceFromObject, sideOverlap;
                // If any of the four text fields fails to parse, drawing stops without sending
                // anything.
                if (!double.TryParse(routSetter.FlightHighText, out flightHigh) ||
                    !double.TryParse(routSetter.FlightLowText, out flightLow) ||
                    !double.TryParse(routSetter.DistanceFromObjectText, out distanceFromObject) ||
                    !double.TryParse(routSetter.SideOverlapText, out sideOverlap))
                {
                    return;
                }
                var routes = RouteUtil.CaculFacadeRoute(glist, flightHigh, flightLow,
                    distanceFromObject, sideOverlap);
                // Stored before the null check, so a null result leaves the task with null points
                // and nothing is sent.
                task.RouteSetter.points = routes;
                if (routes == null)
                {
                    return;
                }
                // Unlike the other two route types, this JSON is sent without the height
                // replacement.
                coordinate = JsonConvert.SerializeObject(routes);
                for (int i = 1; i < routes.Count; i++)
                {
                    distance += GetDistance(routes[i - 1], routes[i]);
                }
            }
            // The same JSON goes to two page functions, and the task's PointPeakList gets the
            // drawn boundary rather than the generated route.
            JsSend.EvaluateScriptAsync("handleToCoordinate", coordinate);
            ViewModelLocator.LocatorInstance().RoutePlanning.currentItem.routeTask.PointPeakList = glist;

            JsSend.EvaluateScriptAsync("H5FetchData", new[] { "routeLatLng", coordinate }, null);
            ViewModelLocator.LocatorInstance().RouteSetter.GetRouteArea();
            // The summed distance is divided by 1000 and shown to two decimals; 12345.6 becomes
            // "12.35" followed by the kilometre unit.
            distance = distance / 1000;
            ViewModelLocator.LocatorInstance().RouteSetter.RouteDistanceText = distance.ToString("f2") + "千米";
        }

        /// <summary>
        /// Both overloads pass latitude and longitude to RouteUtil.GetDistance, one for GMap points
        /// and one for PointLatLngEx.
        /// </summary>
        public static double GetDistance(PointLatLng P1, PointLatLng P2)
        {
            return RouteUtil.GetDistance(P1.Lat, P1.Lng, P2.Lat, P2.Lng);
        }

        public static double GetDistance(PointLatLngEx P1, PointLatLngEx P2)
        {
            return RouteUtil.GetDistance(P1.Lat, P1.Lng, P2.Lat, P2.Lng);
        }
        /// <summary>
        /// This and the next two methods only pass the task id to the page function of the same
        /// name.
        /// </summary>
        public static void HandleChangeSelect(string taskId)
        {
            JsSend.EvaluateScriptAsync("handleChangeSelect", taskId);
        }


        public static void HandleDelEntitys(string taskId)
        {
            JsSend.EvaluateScriptAsync("handleDelEntitys", taskId);
        }
        public static void HandleExportKml(string taskId)
        {
            JsSend.EvaluateScriptAsync("handleExportKml", taskId);
        }
        /// <summary>
        /// Reads the whole file and decodes it as UTF-8, without a byte order mark, before sending the
        /// text to the page; any read error is swallowed and nothing is sent.
        /// </summary>
        public static void HandleLoadKml(string path)
        {
            try
            {
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Flush();
                fs.Close();
                string decodeStr = System.Text.Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
                JsSend.EvaluateScriptAsyncP("handleLoadKml", decodeStr);
            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Only a string task id is acted on. If no item matches, a null task is still passed to
        /// OutputTask, which runs on the WPF dispatcher thread; Invoke waits for it, and any
        /// exception is ignored.
        /// </summary>
        public void OutputKml(object data)
        {
            try
            {
                string taskId = data as string;
                if (taskId != null)
                {
                    var task =
                    ViewModelLocator.LocatorInstance()
                        .RoutePlanning.RouteItems.Find(r => r.routeTask.TaskId.Equals(taskId))
                        ?.routeTask;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewModelLocator.LocatorInstance().RoutePlanning.OutputTask(task);
                    });
                }
            }
            catch (System.Exception e)
            {
            }

        }

        /// <summary>
        /// Only a double result is used. It is divided by 1,000,000 (2500000 becomes "2.50") and
        /// sent under FetchTestArea for type "c" or FetchRouteArea for type "h"; any other type
        /// sends nothing.
        /// </summary>
        public static void GetArea(string taskId, string type)
        {
            JsSend.EvaluateScriptAsync("fetchArea", new[] { taskId, type }, task =>
            {

                var area = task.Result;
                if (area is double)
                {
                    var tempArea = (double)area;
                    tempArea /= 1000 * 1000;
                    if (type == "c")
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(tempArea.ToString("f2"),
                            MessengerToken.FetchTestArea);
                    }
                    else if (type == "h")
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(tempArea.ToString("f2"),
                            MessengerToken.FetchRouteArea);
                    }
                }
            });
        }
    }
}
