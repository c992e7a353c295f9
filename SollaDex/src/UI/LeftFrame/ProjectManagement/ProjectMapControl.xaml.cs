/*
 * Hosts the project map: a GMap.NET control that draws routes, polygons and control-point markers
 * from mouse input, and that other views drive by tag. StartOperation picks a mode. Left clicks
 * then grow a temporary mask shape, and mouse moves drag its last point. A double click swaps the
 * mask for a finished shape carrying currentTag; for markers a single click does this. The
 * finished shape hides the prompt popup, resets the mode to DragMap and reports its points through
 * Callback to the ProjectTask view model. The constructor publishes the map and this control
 * through ShareMapHelper.Instance, which is how other views reach FetchPointsByTag, SelectedShape
 * and the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaDex.ViewModel;
using GMap.NET;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GMap.NET.MapProviders;
using System.Windows.Shapes;
using GMap.NET.WindowsPresentation;
using SollaDex.UI.Control;
using SollaDex.Model.Mvvm;
using SollaDex.GIS.CustomMarkers;
using SollaDex.GIS.Source;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// ProjectMapControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectMapControl : UserControl
    {
        /// <summary>
        /// Current mouse mode. Each finished line, polygon or marker calls EndOperation, which puts
        /// the mode back to DragMap, so one StartOperation covers one shape.
        /// </summary>
        ShareMapOperationMode operationMode = ShareMapOperationMode.DragMap;
        ShareMapRoute currentRoute;
        ShareMapPolygon currentPolygon;
        /// <summary>
        /// Position the prompt popup is created at; InitPopup moves it before it is shown.
        /// </summary>
        PointLatLng hidePosition = new PointLatLng(-58.170000, 132.590000);
        /// <summary>
        /// Line under construction in DrawLine mode, or null when no line is started. Its last
        /// point is a trailing point that follows the mouse until the next click fixes it.
        /// </summary>
        GMapRoute maskRoute;
        /// <summary>
        /// Polygon under construction in DrawPolygon mode, or null when none is started.
        /// </summary>
        GMapPolygon maskPolygon;
        /// <summary>
        /// Index of maskRoute's trailing point. After each click it equals Points.Count - 1; e.g.
        /// after the first click the list is [p0, p0] and the index is 1.
        /// </summary>
        int linePosIndex;
        /// <summary>
        /// Number of clicks made on maskPolygon so far. From the second click on it also equals
        /// Points.Count - 1, the index of the trailing point.
        /// </summary>
        int polygonPosIndex;
        /// <summary>
        /// Single prompt marker. InitPopup and ClosePopup cast its Shape back to TextMarker, so the
        /// shape set in the constructor must stay a TextMarker.
        /// </summary>
        GMapMarker popup;

        /// <summary>
        /// Tag given to the next shape finished with the mouse; it is read when a line, polygon or
        /// marker is completed.
        /// </summary>
        String currentTag = string.Empty;

        public ProjectMapControl()
        {
            this.InitializeComponent();

            // Map tiles are cached in a MapCache folder beside the executable.
            string dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapCache");
            myMap.CacheLocation = dir;
            myMap.ShowCenter = false;
            myMap.MapProvider = SollaDex.GIS.Source.AMapHybridProvider.Instance;
            // Initial map centre.
            myMap.Position = new PointLatLng(22.54, 114.06);

            myMap.MouseLeftButtonDown += MyMap_MouseLeftButtonDown;
            myMap.MouseRightButtonDown += MyMap_MouseRightButtonDown;
            //添加坐标选点功能
            myMap.MouseMove += MyMap_MouseMove;
            myMap.MouseDoubleClick += MyMap_MouseDoubleClick;

            //初始化GMapPopupTip对象
            popup = new GMapMarker(hidePosition);
            // The prompt is drawn 20 pixels right of and below its position.
            popup.Offset = new Point(20,20);

            //初始化为空提示对象
            popup.Tag = "Popup";

            TextMarker msgShape = new TextMarker();
            // Stays hidden until InitPopup shows it.
            msgShape.Visibility = Visibility.Hidden;
            popup.Shape = msgShape;

            //初始化地图
            myMap.Markers.Add(popup);

            // Registering here lets other views, such as ProjectTask's HandleNode, call this
            // control through ShareMapHelper.Instance.MapControl.
            ShareMapHelper.Instance.ShareMap = myMap;
            ShareMapHelper.Instance.MapControl = this;
        }

        /// <summary>
        /// 右键获取当前点经纬度信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyMap_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Fills the coordinate boxes without changing the mode, rounded to 7 decimals; e.g. a
            // longitude of 114.0612345678 shows as 114.0612346. Button_Click can then jump back to
            // that point.
            Point p = e.GetPosition(myMap);
            PointLatLng point = myMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            this.txtLng.Text = string.Format("{0}", Math.Round(point.Lng,7));
            this.txtLat.Text = string.Format("{0}", Math.Round(point.Lat,7));
        }

        /// <summary>
        /// 画面添加功能 - 通过双击结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyMap_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(myMap);
            if (this.operationMode == ShareMapOperationMode.DrawLine)
            {
                // Only acts once a line has been started; a double click before any left click
                // does nothing.
                if (this.maskRoute != null)
                {
                    int idx = this.maskRoute.Points.Count;
                    // The trailing point is pinned to the double-click position, so the line ends
                    // there.
                    this.maskRoute.Points[idx-1] = myMap.FromLocalToLatLng((int)p.X, (int)p.Y);

                    // The finished route is built from the mask's points before the mask is
                    // cleared and removed. It carries currentTag, so FetchPointsByTag,
                    // SelectedShape and RemoveShape can find it later.
                    ShareMapRoute route = new ShareMapRoute(this.maskRoute.Points);
                    route.Tag = this.currentTag;

                    this.maskRoute.Clear();
                    myMap.Markers.Remove(this.maskRoute);
                    myMap.Markers.Add(route);
                    this.maskRoute = null;
                    // Resets the index so the next line starts from an empty mask.
                    this.linePosIndex = 0;

                    ClosePopup();
                    EndOperation();

                    Callback(route);
                }
            }
            else if (this.operationMode == ShareMapOperationMode.DrawPolygon)
            {
                if (this.maskPolygon!= null)
                {
                    //过滤掉至少三条线([0] [1] [a] [] 此时已为空) 小于三个点的情况

                    int idx = this.maskPolygon.Points.Count;
                    // Fewer than three points can only mean the polygon has had just its first
                    // click, because the second click already yields three. The mode stays
                    // DrawPolygon, so drawing can go on.
                    if(idx<3)
                    {
                        MyMessageBox.Show("当前操作无法组成一个多边形", "提示");
                        return;
                    }

                    // As with the line, the trailing point is pinned to the double-click position.
                    this.maskPolygon.Points[idx - 1] = myMap.FromLocalToLatLng((int)p.X, (int)p.Y);

                    ShareMapPolygon polygon = new ShareMapPolygon(this.maskPolygon.Points);
                    polygon.Tag = this.currentTag;

                    this.maskPolygon.Clear();
                    myMap.Markers.Remove(this.maskPolygon);
                    myMap.Markers.Add(polygon);
                    polygon.ShowTip();

                    // Here Callback runs before the mask is reset and the mode ends, the reverse
                    // of the order in the line branch.
                    Callback(polygon);

                    this.maskPolygon = null;
                    this.polygonPosIndex = 0;

                    ClosePopup();
                    EndOperation();
                }
            }
        }

        /// <summary>
        /// 根据TAG获取相应的经纬度坐标
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public List<PointLatLng> FetchPointsByTag(String tag)
        {
            // Returns the points of the first polygon, route or marker whose Tag text equals tag.
            // A match of any other type is skipped and the search goes on. A marker yields a
            // one-element list, and no match yields an empty list rather than null; HandleNode
            // checks Count on the result.
            foreach (GMapMarker path in myMap.Markers)
            {
                //过滤不含Tag或者Tag不包含结果
                if (path.Tag == null || path.Tag.ToString() != tag)
                {
                    continue;
                }

                //先检查面
                ShareMapPolygon polygon = path as ShareMapPolygon;
                if (polygon != null)
                {
                    return polygon.Points;
                }

                //再检查线
                ShareMapRoute route = path as ShareMapRoute;
                if (route != null)
                {
                    return route.Points;
                }

                ShareMapMarker marker = path as ShareMapMarker;
                if(marker!=null)
                {
                    return new List<PointLatLng>() { marker.Position};
                }
            }

            return new List<PointLatLng>();
        }

        /// <summary>
        /// 设置当前操作的标识，当双击结束绘图后会自动携带Tag属性
        /// </summary>
        /// <param name="tag"></param>
        public void SetCurrentTag(String tag)
        {
            // Affects only shapes finished after this call; shapes already on the map keep their
            // tag.
            currentTag = tag;
        }

        /// <summary>
        /// 在地图上添加面
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="points"></param>
        public void AddPolygonFromPos(String tag,List<PointLatLng> points)
        {
            // Draws a stored polygon without going through the mouse modes. points needs at least
            // one entry, because points[0] moves the map. tag must be non-null, because Callback
            // calls ToString on it.
            ShareMapPolygon polygon = new ShareMapPolygon(points);
            polygon.Tag = tag;
            myMap.Markers.Add(polygon);

            ShareMapHelper.Instance.GotoPosition(points[0]);
            Callback(polygon);
        }

        /// <summary>
        /// 在地图上增加线
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="points"></param>
        public void AddRouteFromPos(String tag,List<PointLatLng> points)
        {
            // Same flow as AddPolygonFromPos, plus SetStartMarker on the route; the same rules on
            // points and tag apply.
            ShareMapRoute route = new ShareMapRoute(points);
            route.Tag = tag;
            myMap.Markers.Add(route);

            route.SetStartMarker();
            ShareMapHelper.Instance.GotoPosition(points[0]);
            Callback(route);
        }

        /// <summary>
        /// 地图上开启操作，根据当前选中项目执行操作
        /// </summary>
        /// <param name="optMode"></param>
        public void StartOperation(int optMode)
        {
            // The int is cast straight to ShareMapOperationMode. A value with no branch below
            // still becomes the current mode but changes nothing else.
            operationMode = (ShareMapOperationMode)optMode;
            if (operationMode == ShareMapOperationMode.AddMarker)
            {
                myMap.CanDragMap = true;
                myMap.Cursor = Cursors.Arrow;
                // The prompt starts at the map centre and then follows the mouse in
                // MyMap_MouseMove.
                InitPopup("单击鼠标左键添加像控点", myMap.Position);
            }
            else if(operationMode == ShareMapOperationMode.DragMap)
            {
                myMap.CanDragMap = true;
                myMap.Cursor = Cursors.Arrow;
            }
            else if(operationMode == ShareMapOperationMode.DrawLine)
            {
                myMap.CanDragMap = true;
                myMap.Cursor = Cursors.Arrow;
                InitPopup("单击鼠标左键添加端点；双击鼠标左键在当前位置结束", myMap.Position);
            }
            else if(operationMode == ShareMapOperationMode.DrawPolygon)
            {
                myMap.CanDragMap = true;
                myMap.Cursor = Cursors.Arrow;
                InitPopup("单击鼠标左键添加端点；双击鼠标左键在当前位置结束", myMap.Position);
            }
            else if(operationMode== ShareMapOperationMode.Select)
            {
                // Select mode leaves CanDragMap as it was.
                myMap.Cursor = Cursors.Arrow;
            }
        }

        public void EndOperation()
        {
            // Called after each finished shape or marker, so the map falls back to plain dragging.
            myMap.CanDragMap = true;
            myMap.Cursor = Cursors.Arrow;
            operationMode = ShareMapOperationMode.DragMap;
        }

        /// <summary>
        /// 通过TAG移除地图对象
        /// </summary>
        /// <param name="tag"></param>
        public void RemoveShape(String tag)
        {
            // Removes only the first marker whose tag matches. The loop must stop right after
            // Remove, because the Markers collection is being enumerated.
            foreach (GMapMarker path in myMap.Markers)
            {
                //过滤不含Tag或者Tag不包含结果
                if (path.Tag == null || path.Tag.ToString() != tag)
                {
                    continue;
                }

                myMap.Markers.Remove(path);
                break;
            }
        }

        /// <summary>
        /// 通过TAG选中相对应的地图对象
        /// </summary>
        /// <param name="tag"></param>
        public void SelectedShape(String tag)
        {
            // Marks the first polygon, route or marker with this tag as selected;
            // btnRemoveSelected_Click later reads IsSelected. Tag matches of other types are
            // skipped.
            foreach (GMapMarker path in myMap.Markers)
            {
                //过滤不含Tag或者Tag不包含结果
                if (path.Tag == null || path.Tag.ToString() != tag)
                {
                    continue;
                }

                ShareMapPolygon polygon = path as ShareMapPolygon;
                if (polygon != null)
                {
                    polygon.SelectedShape();
                    break;
                }

                ShareMapRoute route = path as ShareMapRoute;
                if (route != null)
                {
                    route.SelectedShape();
                    break;
                }

                ShareMapMarker marker = path as ShareMapMarker;
                if(marker!=null)
                {
                    marker.SelectedShape();
                    break;
                }
            }
        }

        /// <summary>
        /// 通过TAG解除选中效果
        /// </summary>
        /// <param name="tag"></param>
        public void UnselectedShape(String tag)
        {
            // Mirror of SelectedShape: clears the selection on the first polygon, route or marker
            // with this tag.
            foreach (GMapMarker path in myMap.Markers)
            {
                //过滤不含Tag或者Tag不包含结果
                if (path.Tag == null || path.Tag.ToString() != tag)
                {
                    continue;
                }

                ShareMapPolygon polygon = path as ShareMapPolygon;
                if (polygon != null)
                {
                    polygon.UnselectedShape();
                    break;
                }

                ShareMapRoute route = path as ShareMapRoute;
                if (route != null)
                {
                    route.UnselectedShape();
                    break;
                }

                ShareMapMarker marker = path as ShareMapMarker;
                if (marker != null)
                {
                    marker.UnselectedShape();
                    break;
                }
            }
        }

        /// <summary>
        /// 画图回调通知前端信息变动
        /// </summary>
        /// <param name="mapMarker"></param>
        public void Callback(GMapMarker mapMarker)
        {
            // FinishDrawShape runs for every marker passed in. ApplyPoints then gets the tag, the
            // points and an area: routes and markers send 0, polygons send their Area. The shape's
            // Tag must be non-null, since ToString is called on it. A marker of any other type
            // gets only the FinishDrawShape call.
            ViewModelLocator.LocatorInstance().ProjectTask.FinishDrawShape();

            //通知前端数据变动
            ShareMapRoute route = mapMarker as ShareMapRoute;
            if(route!=null)
            {
                ViewModelLocator.LocatorInstance().ProjectTask.ApplyPoints((route.Tag).ToString(), route.Points, 0);

            }
            else
            {
                ShareMapPolygon polygon = mapMarker as ShareMapPolygon;
                if(polygon!=null)
                {
                    ViewModelLocator.LocatorInstance().ProjectTask.ApplyPoints((polygon.Tag).ToString(), polygon.Points,polygon.Area);
                }
                else
                {
                    ShareMapMarker marker = mapMarker as ShareMapMarker;
                    if(marker!=null)
                    {
                        ViewModelLocator.LocatorInstance().ProjectTask.ApplyPoints((marker.Tag).ToString(),new List<PointLatLng>() { marker.Position }, 0);
                    }           
                }
            }
        }

        private void ChangePopupText(String msg)
        {
        }

        private void RefreshPopup(PointLatLng location)
        {
            // Moves the prompt without touching its text or visibility, so it is only seen after
            // InitPopup.
            popup.Position = location;
        }

        private void InitPopup(string info, PointLatLng location)
        {
            // Sets the prompt text, shows it and places it; MyMap_MouseMove then keeps moving it.
            TextMarker msgTag = popup.Shape as TextMarker;
            msgTag.SetText(info);
            msgTag.Visibility = Visibility.Visible;
            popup.Position = location;
        }

        private void ClosePopup()
        {
            // Blanks and hides the prompt but leaves its position, which the next InitPopup sets
            // again.
            TextMarker msgTag = popup.Shape as TextMarker;
            msgTag.SetText("");
            msgTag.Visibility = Visibility.Hidden;
        }

        private void MyMap_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(myMap);
            PointLatLng point = myMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            if (this.operationMode == ShareMapOperationMode.DrawLine)
            {
                if (this.maskRoute != null)
                {
                    int idx = this.maskRoute.Points.Count;
                    // The line's trailing point follows the cursor, drawing a rubber-band segment
                    // from the last fixed point.
                    this.maskRoute.Points[idx - 1] = point;

                    //持续刷新
                    myMap.RegenerateShape(this.maskRoute);
                }

                //更新Tips
                RefreshPopup(point);
            }
            else if (this.operationMode == ShareMapOperationMode.DrawPolygon)
            {
                if (this.maskPolygon != null)
                {
                    int idx = this.maskPolygon.Points.Count;
                    // With a single point the polygon has no trailing point yet, so nothing
                    // follows the cursor until the second click creates one.
                    if(idx>=3)
                    {
                        this.maskPolygon.Points[idx - 1] = point;

                        //持续刷新
                        myMap.RegenerateShape(this.maskPolygon);
                    }  
                }
                //更新Tips
                RefreshPopup(point);
            }
            else if(this.operationMode == ShareMapOperationMode.AddMarker)
            {
                //更新Tips
                RefreshPopup(point);
            }
        }

        /// <summary>
        /// The clicked coordinates are written to the boxes in every mode, before any drawing step.
        /// </summary>
        private void MyMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(myMap);
            PointLatLng point = myMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            this.txtLng.Text = string.Format("{0}", Math.Round(point.Lng,7));
            this.txtLat.Text = string.Format("{0}", Math.Round(point.Lat,7));

            if (this.operationMode == ShareMapOperationMode.DrawLine)
            {
                // The first click seeds two copies of the point: a fixed start and a trailing
                // point for MyMap_MouseMove to drag.
                if (this.maskRoute == null)
                {
                    List<PointLatLng> points = new List<PointLatLng>();
                    points.Add(point);
                    points.Add(point);
                    this.maskRoute = new GMapRoute(points);
                    myMap.Markers.Add(this.maskRoute);
                }
                else
                {
                    //修正当前最后一个坐标;
                    //设置新的最后端点;
                    this.maskRoute.Points[this.linePosIndex] = point;
                    // The old trailing point at linePosIndex is fixed at this click and a new
                    // trailing point is appended; e.g. [p0, p0] becomes [p0, p1, p1].
                    this.maskRoute.Points.Add(point);

                    //持续刷新
                    myMap.RegenerateShape(this.maskRoute);
                }

                this.linePosIndex++;
            }
            else if (this.operationMode == ShareMapOperationMode.DrawPolygon)
            {
                if (this.maskPolygon == null)
                {
                    // The first polygon click stores one point only, so MyMap_MouseMove has
                    // nothing to drag yet.
                    List<PointLatLng> points = new List<PointLatLng>();
                    points.Add(point);
                    this.maskPolygon = new GMapPolygon(points);
                    myMap.Markers.Add(this.maskPolygon);
                }
                else
                {
                    //修正倒数第二个坐标，新生成最后面的坐标
                    if(this.polygonPosIndex == 1)
                    {
                        // The second click appends two copies, giving [p0, p1, p1]. Later clicks
                        // fix the trailing point and append a new one; e.g. [p0, p1, p1] becomes
                        // [p0, p1, p2, p2].
                        this.maskPolygon.Points.Add(point);
                        this.maskPolygon.Points.Add(point);
                    }
                    else
                    {
                        this.maskPolygon.Points[this.polygonPosIndex] = point;
                        this.maskPolygon.Points.Add(point);
                    }

                    //持续刷新
                    myMap.RegenerateShape(this.maskPolygon);
                }
                this.polygonPosIndex++;
            }
            else if(this.operationMode == ShareMapOperationMode.AddMarker)
            {
                // One click places the marker with currentTag and ends the mode, so each AddMarker
                // operation adds one marker.
                ShareMapMarker marker = new ShareMapMarker(point, "");
                marker.Tag = this.currentTag;
                myMap.Markers.Add(marker);

                ClosePopup();
                EndOperation();

                //通知前端数据变动
                Callback(marker);
            }
        }

        /// <summary>
        /// 移除选中状态的地图元素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemoveSelected_Click(object sender, RoutedEventArgs e)
        {
            // Only acts in Select mode; in other modes the button does nothing.
            if(this.operationMode == ShareMapOperationMode.Select)
            {
                // Selected shapes are collected first and removed after the loop, because Markers
                // cannot change while it is being enumerated.
                List<GMapMarker> willRemoveObjs = new List<GMapMarker>();
                foreach (GMapMarker path in myMap.Markers)
                {
                    //先检查线
                    ShareMapRoute route = path as ShareMapRoute;
                    if (route != null && route.IsSelected)
                    {
                        willRemoveObjs.Add(route);
                        continue;
                    }

                    //再检查面
                    ShareMapPolygon polygon = path as ShareMapPolygon;
                    if (polygon != null && polygon.IsSelected)
                    {
                        willRemoveObjs.Add(polygon);
                        continue;
                    }

                    ShareMapMarker marker = path as ShareMapMarker;
                    if(marker!=null && marker.IsSelected)
                    {
                        willRemoveObjs.Add(marker);
                        continue;
                    }
                }

                if (willRemoveObjs.Count == 0)
                {
                    MyMessageBox.Show("没有选中元素", "提示");
                    return;
                }

                willRemoveObjs.ForEach(x => { myMap.Markers.Remove(x); });
            }
        }

        /// <summary>
        /// 根据输入的经纬度跳转到相对应的坐标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            double tmpLng, tmpLat;
            // Both boxes must parse as numbers; double.TryParse here uses the current culture's
            // number format.
            if (double.TryParse(this.txtLng.Text, out tmpLng)
                && double.TryParse(this.txtLat.Text, out tmpLat))
            {
                // Zooms to level 15, then centres the map on the typed point.
                myMap.Zoom = 15;
                //重定位坐标点
                myMap.Position = new PointLatLng(tmpLat, tmpLng);
            }
            else
            {
                MyMessageBox.Show("请输入合法的经纬度", "提示");
            }
        }
    }
}
