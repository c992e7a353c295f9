/*
 * Builds JavaScript call text and runs it in one of three ChromiumWebBrowser instances held in
 * static properties. EvaluateScriptAsync targets wbrMap, SurveyAreaPlanningScriptAsync targets
 * SAPMap, and MySurveyAreaPlanningScriptAsync targets MyOwnMap. Each method formats "name(args)"
 * and hands it to the main frame without waiting. String arguments become JSON string literals
 * through JsString, and numbers are written in the invariant culture. The browser property a
 * method uses must be set before the call, or the call throws NullReferenceException.
 */
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Windows;

namespace SollaDex.Helper
{
    public class JsSend
    {
        /// <summary>
        /// Each constant names a function in the map page. Its value is placed verbatim before "("
        /// in the script, so it must match the page's spelling exactly.
        /// </summary>
        public const string calcLine = "calcLine";                //画线
        public const string HandleChangeSelect = "handleChangeSelect";                //要素切换选中
        public const string HandleDelEntitys = "handleDelEntitys";                //批量删除要素
        public const string HandleEditPolygon = "handleEditPolygon";                //编辑区域
        public const string HandleLoadKml = "handleLoadKml";                //kml文件加载
        public const string HandleExportKml = "handleExportKml";                //导出kml文件
        public const string H5FetchData = "H5FetchData";                //查询航线信息，以便查看
        public const string HandleOutwardToLac = "handleOutwardToLac";                //航线查看经纬度
        public const string HandleResetDrawLine = "handleResetDrawLine";                //恢复直线绘制
        public const string HandleToCoordinate = "handleToCoordinate";                //查看航线坐标
        public const string ExtendedDistance = "expandPolygon";                //区域外扩查询
        public const string SendPoygoneInfo = "getPoygoneInfo";                //返回区域面积
        public const string ShowEnitiy = "showEnitiy";                //要素显示隐藏，供树结构使用
        public const string DeleateEnitiy = "deleateEnitiy";                //要素删除或撤销操作
        public const string EditPolygonC = "editPolygonC";                //编辑要素
        public const string CloneEnity = "cloneEnity";                //克隆要素
        public const string GivKmlInfo = "givKmlInfo";                //传回要素
        public const string StartNewPoint = "startNewPoint";                 //开启画点 
        public const string StartNewPolygon = "startNewPolygon";                 //绘制区域 
        public const string Daoru = "daoru";                 //导入 
        public const string Division = "division";                 //区域分割 
        public const string GetErea = "getErea";                 //获取面积
        public const string ChangeStyle = "changeStyle";                 //改变要素样式
        public const string GetPointId = "getPointId";                 //获取点编号
        public const string PointStyle = "pointStyle";                 //改变点样式
        public const string FetchArea = "fetchArea";                 //查询面积
        public const string HandleActivePoint = "handleActivePoint";                 //设置红色点
        public const string HandleAllRemove = "handleAllRemove";                 //清空查询的航线
        /// <summary>
        /// These properties are static and shared across the application, so every caller drives
        /// the same browser instances.
        /// </summary>
        public static ChromiumWebBrowser wbrMap { get; set; }
        public static ChromiumWebBrowser SAPMap { get; set; }
        public static ChromiumWebBrowser MyOwnMap { get; set; }
        public static string NodeMarkString { get; set; }

        private static string JsString(string value)
        {
            // JSON encoding keeps quotes, backslashes and line breaks inside a single JS string
            // literal, e.g. a"b becomes "a\"b". null is sent as the empty literal "".
            return JsonConvert.SerializeObject(value ?? "");
        }

        public static void EvaluateScriptAsync(string fncName)
        {
            // No arguments: "handleAllRemove" gives handleAllRemove().
            string script = string.Format("{0}()", fncName);
            // The returned task is not awaited, so the method returns before the script runs and
            // any script error goes unseen here.
            wbrMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }

        public static void EvaluateScriptAsync(string fncName, string arg)
        {
            // For example, ("handleLoadKml", "x") produces handleLoadKml("x").
            string script = string.Format("{0}({1})", fncName, JsString(arg));
            wbrMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }

        /// <summary>
        /// A call with just a name and one string binds to the overload above, because C# prefers a
        /// candidate that needs no default argument. This overload is chosen only when an action is
        /// passed.
        /// </summary>
        public static void EvaluateScriptAsync(string fncName, string arg, Action<JavascriptResponse> action = null)
        {
            string script = string.Format("{0}({1})", fncName, JsString(arg));
            // The continuation is not marshalled to the UI thread, so an action that touches WPF
            // controls must dispatch itself. respA.Result rethrows if the evaluation task faulted.
            wbrMap.GetBrowser().MainFrame.EvaluateScriptAsync(script).ContinueWith(respA =>
            {
                var res = respA.Result;
                action?.Invoke(res);
            });
        }
        /// <summary>
        /// Produces the same script and target as the two-parameter overload.
        /// </summary>
        public static void EvaluateScriptAsyncP(string fncName, string arg)
        {
            string script = string.Format("{0}({1})", fncName, JsString(arg));
            wbrMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }
        public static void EvaluateScriptAsync(string fncName, string[] args, Action<JavascriptResponse> action = null)
        {
            // Arguments are joined with commas and the last comma is removed, e.g. ["a","b"] gives
            // fn("a","b"). An empty array leaves s empty, and Remove(-1, 1) throws
            // ArgumentOutOfRangeException.
            string s = "";
            foreach (var arg in args)
            {
                s += JsString(arg) + ",";
            }
            s = s.Remove(s.Length - 1, 1);
            string script = string.Format("{0}({1})", fncName, s);
            wbrMap.GetBrowser().MainFrame.EvaluateScriptAsync(script).ContinueWith(respA =>
            {
                var res = respA.Result;
                action?.Invoke(res);
            });
        }

        public static void EvaluateScriptAsync(string fncName, double[] args)
        {
            // For example, {30.5, 120} gives fn(30.5,120); an empty array throws in Remove, as
            // with the string overload.
            string s = "";
            foreach (var arg in args)
            {
                // The invariant culture keeps a decimal point, so each number stays one JS
                // argument, e.g. 1.5 and not 1,5.
                s += arg.ToString(CultureInfo.InvariantCulture) + ",";
            }
            s = s.Remove(s.Length - 1, 1);
            string script = string.Format("{0}({1})", fncName, s);
            wbrMap.GetBrowser().MainFrame.EvaluateScriptAsync(script).ContinueWith(respA =>
            {
                // The response is read but not passed on.
                var res = respA.Result;
            });
        }
        //SurveyAreaPlanning.html
        public static void SurveyAreaPlanningScriptAsync(string fncName)
        {
            // The SAPMap methods build their scripts the same way as the wbrMap ones above.
            string script = string.Format("{0}()", fncName);
            SAPMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }
        public static void SurveyAreaPlanningScriptAsync(string fncName,string arg)
        {
            string script = string.Format("{0}({1})", fncName,JsString(arg));
            SAPMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }
        /// <summary>
        /// Produces the same script and target as the two-parameter SAPMap overload.
        /// </summary>
        public static void SurveyAreaPlanningScriptAsyncP(string fncName,string arg)
        {
            string script = string.Format("{0}({1})", fncName,JsString(arg));
            SAPMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }
        public static void SurveyAreaPlanningScriptAsync(string fncName,string[] args, Action<JavascriptResponse> action = null)
        {
            string s = "";
            foreach (var arg in args)
            {
                s += JsString(arg) + ",";
            }
            // Same trailing-comma removal, so empty args throw here too.
            s = s.Remove(s.Length - 1, 1);
            string script = string.Format("{0}({1})", fncName,s);
            SAPMap.GetBrowser().MainFrame.EvaluateScriptAsync(script).ContinueWith(respA =>
            {
                var res = respA.Result;
                action?.Invoke(res);
            });
        }

        /// <summary>
        /// 适用 EditPolygonC
        /// </summary>
        /// <param name="fncName"></param>
        /// <param name="args"></param>
        public static void SurveyAreaPlanningScriptAsync(string fncName, double[] args)
        {
            string s = "";
            foreach (var arg in args)
            {
                s += arg.ToString(CultureInfo.InvariantCulture) + ",";
            }
            s = s.Remove(s.Length - 1, 1);
            string script = string.Format("{0}({1})", fncName, s);
            SAPMap.GetBrowser().MainFrame.EvaluateScriptAsync(script).ContinueWith(respA =>
            {
                var res = respA.Result;
            });
        }

        public static void MySurveyAreaPlanningScriptAsync(string fncName, string arg)
        {
            string script = string.Format("{0}({1})", fncName, JsString(arg));
            // The MyOwnMap overloads follow the same pattern; the string ones take no callback.
            MyOwnMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }

        /// <summary>
        /// 适用 EditPolygonC
        /// </summary>
        /// <param name="fncName"></param>
        /// <param name="args"></param>
        public static void MySurveyAreaPlanningScriptAsync(string fncName, string[] args)
        {
            string s = "";
            foreach (var arg in args)
            {
                s += JsString(arg) + ",";
            }
            s = s.Remove(s.Length - 1, 1);
            string script = string.Format("{0}({1})", fncName, s);
            // No continuation is attached, so the response is dropped.
            MyOwnMap.GetBrowser().MainFrame.EvaluateScriptAsync(script);
        }
        /// <summary>
        /// 适用 EditPolygonC
        /// </summary>
        /// <param name="fncName"></param>
        /// <param name="args"></param>
        public static void MySurveyAreaPlanningScriptAsync(string fncName, double[] args)
        {
            string s = "";
            foreach (var arg in args)
            {
                // Invariant formatting keeps each number a single JS argument here too.
                s += arg.ToString(CultureInfo.InvariantCulture) + ",";
            }
            s = s.Remove(s.Length - 1, 1);
            string script = string.Format("{0}({1})", fncName, s);
            MyOwnMap.GetBrowser().MainFrame.EvaluateScriptAsync(script).ContinueWith(respA =>
            {
                var res = respA.Result;
            });
        }
    }
}
