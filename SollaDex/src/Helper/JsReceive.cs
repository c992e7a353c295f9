/*
 * Receives calls from the map page's JavaScript and turns them into desktop actions. sendMessage
 * switches on a message name. Route messages go to a RouteHelper, and area-planning feature
 * messages update SurveyAreaPlanHelper's tree on that tree's dispatcher thread. Some messages are
 * rebroadcast through MVVM Light's Messenger under MessengerToken tokens, and "daochu" calls back
 * into the page through JsSend. SaveOther writes page text into a .kml file the user picks.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using RoutePlanningLib;
using SollaDex.GIS.Source;
using SollaDex.GIS.UI;
using SollaDex.GIS.Utilities;
using SollaDex.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace SollaDex.Helper
{
    public class JsReceive
    {
        /// <summary>
        /// One RouteHelper per JsReceive instance, shared by the routeLatLng, fetchOutward and
        /// outputKml cases.
        /// </summary>
        RouteHelper routeHelper = new RouteHelper();
        public void showTest()
        {
            MessageBox.Show("this in C#.\n\r");
        }
        public void SaveOther(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            // The first and last characters are dropped, then every backslash is removed. For
            // example, "<kml x=\"1\"/>" wrapped in quotes becomes <kml x="1"/>. A one-character
            // text leaves Json1 empty, and the next Substring then gets length -1 and throws.
            string Json1 = text.Substring(1);
            string Json = Json1.Substring(0, Json1.Length - 1).Replace("\\", "");
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();  //定义保存文件对话框
            saveFileDialog.Filter = "kml文件(*.kml)|*.kml";                                        //定义保存文件类型
            saveFileDialog.RestoreDirectory = true;                                 //表示对话框会还原到进程开始时的目录
            // ShowDialog returns bool?, so only a confirmed dialog writes; cancelling or closing
            // it saves nothing.
            if (saveFileDialog.ShowDialog() == true)                                //按无类型保存文件
            {
                // Opened in overwrite mode, so saving over an existing file replaces its content.
                StreamWriter sw = new StreamWriter(saveFileDialog.FileName.ToString(), false);
                sw.WriteLine(Json);
                sw.Close();
            }
        }
        /// <summary>
        /// kml解析及实体增删改相关方法
        /// </summary>
        /// <param name="name"></param>
        /// <param name="msg"></param>
        public void sendMessage(string name, object msg)
        {
            // The null-conditional protects only this log line. Most cases below call
            // msg.ToString() or cast msg directly, so a null msg throws there.
            Console.WriteLine(name + ": " + msg?.ToString());

            switch (name)
            {
                case "routeLatLng":
                    string[] points = msg.ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (points.Length > 1)
                    {
                        List<PointLatLngEx> p = new List<PointLatLngEx>();
                        foreach (var item in points)
                        {
                            string[] s = item.Split(',');
                            if (s.Length > 1)
                            {
                                p.Add(new PointLatLngEx(Convert.ToDouble(s[0]), Convert.ToDouble(s[1]), 0));
                            }
                        }
                        routeHelper.DrawRouteToH5(p);
                    }
                    break;
                case "fetchOutward":
                    routeHelper.SendExpansionToH5(msg.ToString());
                    break;
                case "coordinate":
                    ViewModelLocator obj = ViewModelLocator.LocatorInstance();
                    // Replaces the current task's whole point list with the JSON array in msg.
                    obj.RoutePlanning.GetCurrentTask.RouteSetter.points = JsonConvert.DeserializeObject<List<PointLatLngEx>>(msg.ToString());
                    break;
                case "outputKml":
                    routeHelper.OutputKml(msg);
                    break;
                case "setEditStatus":
                    // (int)msg is an unboxing cast, so msg must be a boxed int; a boxed long or
                    // double throws InvalidCastException. 1 gives true, and any other int gives
                    // false.
                    RouteSetterViewModel.editStatus = (int)msg==1? true : false;
                    break;
                case "givePolygon":
                    SurveyAreaReturnMsg givePolygon = JsonConvert.DeserializeObject<SurveyAreaReturnMsg>(msg.ToString());
                    string nodename = givePolygon.name;
                    // An empty or missing name from the page falls back to a fixed default label.
                    if (string.IsNullOrEmpty(nodename)) nodename = "Polygon";
                    
                    // Invoke runs the tree change on the thread that owns the tree view and blocks
                    // until it finishes.
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        SurveyAreaPlanHelper.AddPolygon(nodename, IconType.Plygion, givePolygon.id);
                    }));
                    break;
                case "givePoint":
                    SurveyAreaReturnMsg givePoint = JsonConvert.DeserializeObject<SurveyAreaReturnMsg>(msg.ToString());
                    string pointname = givePoint.name;
                    if (string.IsNullOrEmpty(pointname)) pointname = "Point";
                    
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        // Points, lines and circles all go through the same AddPolygon call and
                        // differ only by IconType.
                        SurveyAreaPlanHelper.AddPolygon(pointname, IconType.Point, givePoint.id);
                    }));
                    break;
                case "giveLine":
                    SurveyAreaReturnMsg giveLine = JsonConvert.DeserializeObject<SurveyAreaReturnMsg>(msg.ToString());
                    string Linename = giveLine.name;
                    if (string.IsNullOrEmpty(Linename)) Linename = "Line";
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        SurveyAreaPlanHelper.AddPolygon(Linename, IconType.Line, giveLine.id);
                    }));
                    break;
                case "giveNewMarkerID":
                    List<string> ids = JsonConvert.DeserializeObject<List<string>>(msg.ToString());
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        SurveyAreaPlanHelper.ChangeCopyNodeMarkString(ids);
                    }));
                    break;
                case "changePolygonId":
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        SurveyAreaPlanHelper.EditReSetNodeMarkString(msg.ToString());
                    }));
                    break;
                case "exportKmls":
                    var SelV = JsonConvert.DeserializeObject(msg.ToString());
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        // The raw msg is passed unchanged, so SaveOther's trimming removes its
                        // outer characters. Running inside Invoke opens the save dialog on the UI
                        // thread.
                        var KMLinfo = msg.ToString();
                        SaveOther(KMLinfo);
                    }));
                    break;
                case "giveclLine":
                    SurveyAreaReturnMsg giveclLine = JsonConvert.DeserializeObject<SurveyAreaReturnMsg>(msg.ToString());
                    string eclLinename = giveclLine.name;
                    if (string.IsNullOrEmpty(eclLinename)) eclLinename = "clLine";

                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        SurveyAreaPlanHelper.AddPolygon(eclLinename, IconType.Circular, giveclLine.id);
                    }));
                    break;
                case "openChangeRadius":
                    // This is a direct string cast, unlike the ToString calls elsewhere, so msg
                    // must already be a string or the cast throws.
                    ShowSubWinHelper.showSubWin(name, (string)msg);
                    break;
                case "showStyleBox":
                    ShowSubWinHelper.showSubWin(name, (string)msg);
                    break;
                case "newPolygonID":
                    Messenger.Default.Send((string)msg, MessengerToken.NewPolygonID);
                    break;
                case "getarea":
                    Messenger.Default.Send(msg.ToString(), MessengerToken.Getarea);
                    break;
                case "givePointInfo":
                    Messenger.Default.Send(msg.ToString(), MessengerToken.ShowPointWindow);
                    break;
                case "daochu":
                    var NodeMarkStrings = new List<string>();
                    // Sends the current JsSend.NodeMarkString back as a one-item JSON array, e.g.
                    // ["abc"], to the page's givKmlInfo function in the SAPMap browser.
                    NodeMarkStrings.Add(JsSend.NodeMarkString);
                    JsSend.SurveyAreaPlanningScriptAsync(JsSend.GivKmlInfo, JsonConvert.SerializeObject(NodeMarkStrings));
                    break;
                case "DelPolygon":
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        SurveyAreaPlanHelper.DelNodeByMarkString(msg.ToString());
                    }));
                    break;
                case "mapChooseId":
                    SurveyAreaPlanHelper.MyTreeView.Dispatcher.Invoke(new Action(() =>
                    {
                        SurveyAreaPlanHelper.ChangeSelectedNode(msg.ToString());
                    }));
                    break;
                case "giveEditStatus":
                    // Same unboxing rule as setEditStatus: only a boxed int 1 sets true.
                    SurveyAreaPlanning.IsEditStatus = (int)msg == 1 ? true : false;
                    break;
                default:
                    break;
            }
            // Reached only if the case above did not throw.
            Console.WriteLine("Js is " + name);
        }
    }
    /// <summary>
    /// Filled by JsonConvert from the page's JSON in the give* cases; sendMessage reads only name
    /// and id.
    /// </summary>
    public class SurveyAreaReturnMsg
    {
        public string name { get; set; }
        public string id { get; set; }
        public bool show { get; set; }
        public string KMLFile { get; set; }
    }
}
