/*
 * Manages the shapes drawn on a GMap.NET map in a WPF app and keeps them in step with a TreeView
 * of layers. Interactive drawing appends each clicked vertex to drawingList, puts a small dot
 * marker on it, and redraws the whole line or polygon under one tag name. DrawOnMove redraws the
 * same shape with the cursor as an extra vertex. Each shape's markers are grouped in a
 * LayerManager whose tree node is selected on creation, and later tree selection or checkbox
 * changes find those markers again to select, show or hide them. Dots are tagged with the shape
 * name plus "-" and a number, which is how delete and show-by-name locate them. MyMap and
 * MyTreeView must be assigned before drawing, and currentLayerManager must exist before
 * AddDotPoint or a redraw is called.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SollaDex.GIS.CustomMarkers;
using SollaDex.GIS.Source;
using static SollaDex.GIS.Source.EnumHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SollaDex.GIS.Utilities
{
    public class MarkerHelper
    {
        #region 属性
        /// <summary>
        /// Read-only view of the z-index counter that GetNewZIndex advances; it starts at 10000, so
        /// the first index issued from the counter is 10001.
        /// </summary>
        public int ZCount { get { return zcount; } }
        /// <summary>
        /// 标记目录
        /// </summary>
        public TreeView MyTreeView;
        /// <summary>
        /// 图层管理
        /// </summary>
        public List<LayerManager> layerManagers = new List<LayerManager>();
        /// <summary>
        /// 多点绘制列表
        /// </summary>
        public List<PointLatLng> drawingList = new List<PointLatLng>();
        /// <summary>
        /// Target map; every add, remove and visibility change goes through its Markers collection,
        /// so it must be set before any drawing call.
        /// </summary>
        public Map MyMap;
        #endregion
        #region 绘制相关属性
        /// <summary>
        /// Most recent route built by ShowRoute or AddRouteRange; it is replaced on every redraw.
        /// </summary>
        GMapRoute currentRoute;
        GMapPolygon currentPolygon;
        /// <summary>
        /// 绘制图层，也是记录删除
        /// </summary>
        public LayerManager currentLayerManager;
        /// <summary>
        /// 是否正在绘制
        /// </summary>
        public bool isDrawing = false;
        /// <summary>
        /// 当前按钮状态
        /// </summary>
        public ButtonStaus currentButtonStaus = ButtonStaus.Browse;
        #endregion

        #region 单例GetInstence
        /// <summary>
        /// Lazily created shared instance returned by GetInstence.
        /// </summary>
        static MarkerHelper _markerHelper;
        private int zcount = 10000;

        /// <summary>
        /// 单例获取类
        /// </summary>
        /// <returns></returns>
        public static MarkerHelper GetInstence()
        {
            // The instance is built on the first call and the same object is returned afterwards;
            // constructing with new MarkerHelper() elsewhere gives a separate instance with its
            // own lists.
            if (_markerHelper == null)
            {
                _markerHelper = new MarkerHelper();
            }
            return _markerHelper;
        }
        #endregion
        /// <summary>
        /// 跟踪绘制限时30毫秒
        /// </summary>
        DateTime tempDT = DateTime.Now;
        #region 构造函数
        public MarkerHelper()
        {
        }
        #endregion
        #region 标记点
        /// <summary>
        /// 单个点
        /// </summary>
        /// <param name="point">经纬度</param>
        public void AddPoint(PointLatLng point)
        {
            // The name is picked from the Point layers that exist at this moment, before the new
            // layer manager below is created.
            string name = GetPointName();
            GMapMarker newPoint = CreatePoint(point, name);
            // Each new point gets a fresh z-index above every earlier one, so the latest point
            // draws on top.
            newPoint.ZIndex = GetNewZIndex();
            MyMap.Markers.Add(newPoint);
            // The node is attached under the group returned by GetCurrNode, which is the selected
            // group or the parent of a selected child, and -1 is passed as its index.
            TreeViewNode node = new TreeViewNode(GetCurrNode(), name, level.LevelChild, true, IconType.Point, -1);
            // Selects the new node in the tree and focuses the tree, so the user sees where the
            // point was filed.
            EachTreeNode(node);
            // Unlike lines and polygons, a point's layer holds just its one icon marker from the
            // start.
            currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>() { newPoint }, node
                , ShapeLayer.Point, "");
            currentLayerManager.Name = name;
        }
        #endregion
        #region 添加点
        /// <summary>
        /// 新增点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="name"></param>
        public void AddDotPoint(PointLatLng point, string name = "")
        {
            // Blank or whitespace names fall back to the next free point name.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = GetPointName();
            }
            GMapMarker newPoint = CreateDotPoint(point, name);
            newPoint.ZIndex = GetNewZIndex();
            MyMap.Markers.Add(newPoint);
            // Adds the dot to the current layer too, so hiding or showing that layer also covers
            // its vertices; currentLayerManager must already be set or this line throws.
            currentLayerManager.gMapMarkers.Add(newPoint);
        }
        /// <summary>
        /// 创建线段
        /// </summary>
        /// <param name="point">经纬度</param>
        public void AddRoute(PointLatLng point, int thickness = 1, string myColor = "", int solid = 0, int dash = 1)
        {
            string name;
            // An empty drawingList marks the first click of a new line: a name, tree node and
            // layer manager are created only here, and later clicks reuse them.
            if (drawingList.Count == 0)
            {
                isDrawing = true;
                name = GetLineName();
                TreeViewNode node = new TreeViewNode(GetCurrNode(), name, level.LevelChild, true, IconType.Line, -1);
                EachTreeNode(node);
                currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>(), node
                    , ShapeLayer.Line, "");

                currentLayerManager.Name = name;
            }
            else if (currentLayerManager != null && !string.IsNullOrWhiteSpace(currentLayerManager.Name))
            {
                // Later clicks reuse the layer's name, so the redraw below replaces the same route
                // and the dots share its prefix.
                name = currentLayerManager.Name;
            }
            else
            {
                name = GetLineName();
            }
            // The vertex is stored before the dot is named, so the first dot of "Line0" is tagged
            // "Line0-1" and the second "Line0-2"; DelLastPoint relies on this numbering.
            drawingList.Add(point);
            AddDotPoint(point, name + "-" + drawingList.Count);
            // Rebuilds the route from all stored vertices with no preview point.
            ShowRoute(drawingList, name, thickness, myColor, solid, dash);
        }
        /// <summary>
        /// 添加已绘制的线段，用于导入kml文件
        /// </summary>
        /// <param name="potList"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="thickness"></param>
        /// <param name="myColor"></param>
        /// <param name="solid"></param>
        /// <param name="dash"></param>
        public void AddRouteRange(List<PointLatLng> potList, string name = "", ShapeLayer type = ShapeLayer.Line, int thickness = 1, string myColor = "", int solid = 0, int dash = 1, int nodeIndex = -1)
        {
            // isDrawing is true only while this method runs; currentButtonStaus is set to the
            // shape type here and both are reset to Browse at the end.
            isDrawing = true;
            currentLayerManager = null;

            // Fetched once, so the group the new node goes under is resolved before any marker is
            // added.
            TreeViewNode curNode = GetCurrNode();
            if (type == ShapeLayer.Polygon)
            {
                // The node receives the name as passed in, so a blank name leaves the node blank
                // while the polygon below gets a generated one.
                TreeViewNode node = new TreeViewNode(curNode, name, level.LevelChild, true, IconType.Plygion, nodeIndex);
                EachTreeNode(node);
                currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>(), node
                    , type, "");
                if (string.IsNullOrWhiteSpace(name))//随机名称
                {
                    name = GetPolygonName();
                }
                currentButtonStaus = ButtonStaus.Polygon;

                // This marker is built from the given vertices before styling; ShowPolygon below
                // removes markers tagged with this name and replaces it with a styled one.
                currentPolygon = new GMapPolygon(potList);
                currentPolygon.Tag = name;
                // GetNewZIndex(0) always takes the next counter value.
                currentPolygon.ZIndex = GetNewZIndex(0);
                MyMap.Markers.Add(currentPolygon);
                currentLayerManager.gMapMarkers.Add(currentPolygon);
            }
            else
            {
                // Any type other than Polygon is treated as a line from here on.
                type = ShapeLayer.Line;
                TreeViewNode node = new TreeViewNode(curNode, name, level.LevelChild, true, IconType.Route, nodeIndex);
                EachTreeNode(node);
                currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>(), node, type, "");
                if (string.IsNullOrWhiteSpace(name))//随机名称
                {
                    name = GetLineName();
                }
                currentButtonStaus = ButtonStaus.Line;

                currentRoute = new GMapRoute(potList);
                currentRoute.Tag = name;
                currentRoute.ZIndex = GetNewZIndex(0);
                MyMap.Markers.Add(currentRoute);
                currentLayerManager.gMapMarkers.Add(currentRoute);
            }
            // Imported vertex dots are numbered from 0 ("name-0", "name-1", ...), unlike
            // interactive drawing, which starts at 1.
            int i = 0;
            string ptname = string.Empty;
            foreach (var pot in potList)
            {
                ptname = name + "-" + i;
                AddDotPoint(pot, ptname);
                i++;
            }
            if (type == ShapeLayer.Line)
            {
                // Redraws with the requested thickness, colour and dash pattern; the plain route
                // added above carries the same tag and is removed by this call.
                ShowRoute(potList, name, thickness, myColor, solid, dash);
            }
            else if (type == ShapeLayer.Polygon)
            { ShowPolygon(potList, name, thickness, myColor); }
            isDrawing = false;
            currentButtonStaus = ButtonStaus.Browse;
        }

        /// <summary>
        /// 创建多边形
        /// </summary>
        /// <param name="point">经纬度</param>
        public void AddPolygon(PointLatLng point, int thickness = 1, string myColor = "", double opacity = 0)
        {
            string name;
            // Same first-click logic as AddRoute: an empty drawingList starts a new polygon with
            // its own tree node and layer manager.
            if (drawingList.Count == 0)
            {
                isDrawing = true;
                name = GetPolygonName();
                TreeViewNode node = new TreeViewNode(GetCurrNode(), name, level.LevelChild, true, IconType.Plygion, -1);
                EachTreeNode(node);
                currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>(), node
                    , ShapeLayer.Polygon, "");

            }

            else if (currentLayerManager != null && !string.IsNullOrWhiteSpace(currentLayerManager.Name))
            {
                name = currentLayerManager.Name;
            }
            else
            {
                name = GetLineName();
            }

            // Dot numbering matches AddRoute, so the n-th vertex dot is tagged name + "-" + n.
            drawingList.Add(point);
            AddDotPoint(point, name + "-" + drawingList.Count);
            // opacity is passed through to the polygon's gray fill; at the default of 0 the fill
            // is fully transparent.
            ShowPolygon(drawingList, name, thickness, myColor, opacity);
        }

        /// <summary>
        /// 绘制跟踪式线面
        /// 比如，鼠标移动到某个位置，实时显示线段
        /// </summary>
        /// <param name="point"></param>
        public void DrawOnMove(PointLatLng point)
        {
            string name = string.Empty;
            // Only acts while an interactive line or polygon is being drawn.
            if (isDrawing)
            {
                // Throttles redraws by ignoring any move that comes less than 30 ms after the last
                // accepted one. With moves at 0, 10 and 35 ms after an accepted move, only the one
                // at 35 ms redraws.
                var ss = DateTime.Now - tempDT;
                if (ss.TotalMilliseconds < 30)
                {
                    return;
                }
                // The timestamp is reset before the remaining checks, so a move rejected because
                // nothing is drawn still restarts the 30 ms window.
                tempDT = DateTime.Now;
                if (drawingList == null || drawingList.Count == 0)
                {
                    return;
                }
                // The layer name is needed because the redraw removes and rebuilds markers by tag;
                // without a named layer nothing is drawn.
                if (currentLayerManager != null && !String.IsNullOrWhiteSpace(currentLayerManager.Name))
                {
                    name = currentLayerManager.Name;
                }
                else
                {
                    return;
                }
                switch (currentButtonStaus)
                {
                    case ButtonStaus.Browse:
                        break;
                    case ButtonStaus.Choose:
                        break;
                    case ButtonStaus.Point:
                        break;

                    case ButtonStaus.Line:
                        // The cursor position is passed as the extra point, so the preview ends at
                        // the mouse without adding it to drawingList.
                        ShowRoute(point, drawingList, name);
                        break;
                    case ButtonStaus.Polygon:
                        ShowPolygon(point, drawingList, name);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
        #region 标记线段
        #region 获取Zindex
        /// <summary>
        /// 获取层级
        /// </summary>
        /// <returns></returns>
        private int GetZIndex()
        {
            // Returns the ZIndex of the last marker in the current layer, or 0 when the manager is
            // null or its list is empty, since Last() or the null access throws and the exception
            // is swallowed.
            try
            {
                var last = currentLayerManager.gMapMarkers.Last();
                if (last != null)
                {
                    return last.ZIndex;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }
        /// <summary>
        /// 获取新的层级
        /// </summary>
        /// <param name="zindex"></param>
        /// <returns></returns>
        private int GetNewZIndex(int zindex = 0)
        {
            // A positive index is handed back unchanged, so a redrawn shape keeps its layer's
            // level; 0 or a negative value draws the next number from the shared counter, e.g.
            // 10001, then 10002.
            if (zindex > 0)
            {
                return zindex;
            }
            zcount++;
            return zcount;
        }
        #endregion

        #region 显示线段
        /// <summary>
        /// 绘制线段
        /// </summary>
        /// <param name="point">临时点坐标</param>
        /// <param name="pList">已标记的坐标</param>
        /// <param name="name">名称，唯一</param>
        public void ShowRoute(PointLatLng? point, List<PointLatLng> pList, string name, int thickness = 1, string myColor = "", int solid = 0, int dash = 1)
        {
            // Read from the current layer's list before the old markers are removed, so the new
            // route can reuse that level.
            int zIndex = GetZIndex();
            if (string.IsNullOrWhiteSpace(name))//随机名称
            {
                name = GetLineName();
            }
            // Removes every map marker whose tag equals the name, which takes out the previous
            // route but not its dots, whose tags carry a "-" suffix.
            RemoveMarkerByName(name);
            Console.WriteLine("-------------------------------------" + pList.Count);
            if (pList == null || pList.Count == 0)
            {
                return;
            }
            // Copies the stored vertices, so the preview point is never added to drawingList
            // itself.
            List<PointLatLng> _newlist = new List<PointLatLng>();
            _newlist.AddRange(pList);
            if (point.HasValue)
            {
                _newlist.Add(point.Value);
            }
            currentRoute = new GMapRoute(_newlist);
            currentRoute.Tag = name;
            currentRoute.ZIndex = GetNewZIndex(zIndex);
            // Red is the default stroke. A colour string that BrushConverter cannot parse throws
            // inside the try and leaves red in place, while "#FF00FF00" would give green.
            System.Windows.Media.Brush stroke_color = System.Windows.Media.Brushes.Red;
            if (!string.IsNullOrWhiteSpace(myColor))
            {
                try
                {
                    stroke_color = (Brush)new BrushConverter().ConvertFromString(myColor);
                }
                catch (Exception)
                {
                }
            }
            // A non-zero solid gives a dash pattern of solid units on and dash units off, which
            // WPF measures in multiples of the stroke thickness; a solid of 0 draws a continuous
            // line.
            currentRoute.Shape = new System.Windows.Shapes.Path()
            {
                StrokeThickness = thickness,
                Stroke = stroke_color,
                StrokeDashArray = solid != 0 ? new DoubleCollection() { solid, dash } : null
            };
            // The layer's first GMapRoute is dropped before the new one is added, so repeated
            // redraws swap the layer's route instead of piling up copies; with no route present,
            // Remove gets null and changes nothing.
            currentLayerManager.gMapMarkers.Remove(currentLayerManager.gMapMarkers.Where(o => o.GetType() == typeof(GMapRoute)).FirstOrDefault());
            MyMap.Markers.Add(currentRoute);
            currentLayerManager.gMapMarkers.Add(currentRoute);
        }
        /// <summary>
        /// 绘制线段
        /// </summary>
        /// <param name="pList">已标记的坐标</param>
        /// <param name="name">名称，唯一</param>
        public void ShowRoute(List<PointLatLng> pList, string name, int thickness = 1, string myColor = "", int solid = 0, int dash = 1)
        {
            // Convenience overload that redraws using only the stored vertices.
            ShowRoute(null, pList, name, thickness, myColor, solid, dash);
        }
        #endregion
        #region 显示多边形
        /// <summary>
        /// 绘制多边形
        /// </summary>
        /// <param name="point">临时点坐标</param>
        /// <param name="pList">已标记的坐标</param>
        /// <param name="name">名称，唯一</param>
        public void ShowPolygon(PointLatLng? point, List<PointLatLng> pList, string name, int thickness = 1, string myColor = "", double opacity = 0)
        {
            // Same redraw sequence as ShowRoute: keep the layer's z-level, remove markers tagged
            // with the name, then rebuild from a copy of the vertices plus the optional preview
            // point.
            int zIndex = GetZIndex();
            if (string.IsNullOrWhiteSpace(name))//随机名称
            {
                name = GetPolygonName();
            }
            RemoveMarkerByName(name);
            if (pList == null || pList.Count == 0)
            {
                return;
            }
            List<PointLatLng> _newlist = new List<PointLatLng>();
            _newlist.AddRange(pList);
            if (point.HasValue)
            {
                _newlist.Add(point.Value);
            }
            this.currentPolygon = new GMapPolygon(_newlist);
            this.currentPolygon.Tag = name;
            this.currentPolygon.ZIndex = GetNewZIndex(zIndex);

            // Dark blue is the default outline, kept if the colour string is blank or cannot be
            // parsed.
            System.Windows.Media.Brush stroke_color = System.Windows.Media.Brushes.DarkBlue;
            if (!string.IsNullOrWhiteSpace(myColor))
            {
                try
                {
                    stroke_color = (Brush)new BrushConverter().ConvertFromString(myColor);
                }
                catch (Exception)
                {
                }
            }
            // The fill colour is fixed to gray and only its opacity varies; the path's own Opacity
            // stays 1, so the outline is always fully drawn.
            this.currentPolygon.Shape = new System.Windows.Shapes.Path()
            {
                StrokeThickness = thickness,
                Stroke = stroke_color,
                Fill = new SolidColorBrush()
                {
                    Color = System.Windows.Media.Colors.Gray,
                    Opacity = opacity
                },
                Opacity = 1
            };

            // Replaces the layer's first GMapPolygon with the new one, mirroring the route
            // handling.
            currentLayerManager.gMapMarkers.Remove(currentLayerManager.gMapMarkers.Where(o => o.GetType() == typeof(GMapPolygon)).FirstOrDefault());
            MyMap.Markers.Add(currentPolygon);
            currentLayerManager.gMapMarkers.Add(currentPolygon);
        }

        /// <summary>
        /// 绘制多边形
        /// </summary>
        /// <param name="pList">已标记的坐标</param>
        /// <param name="name">名称，唯一</param>
        public void ShowPolygon(List<PointLatLng> pList, string name, int thickness = 1, string myColor = "", double opacity = 0)
        {
            ShowPolygon(null, pList, name, thickness, myColor, opacity);
        }
        #endregion

        #region 选择标记
        /// <summary>
        /// 选择标记（这个是树状节点的选择）
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool ChooseMarker(DependencyObject obj, bool IsShow = true)
        {

            // The element's DataContext is expected to be the GMapMarker that was clicked; an
            // element without a DataContext returns false.
            FrameworkElement ele = (FrameworkElement)obj;
            if (ele == null || ele.DataContext == null)
            {
                return false;
            }
            GMapMarker selectedMarker = (GMapMarker)ele.DataContext;
            var dataType = selectedMarker.GetType();
            // All vertex dots are hidden and icons deselected first, so only the chosen shape's
            // dots can reappear below.
            HideGMapPoint();
            // Selects the tree item that owns this marker before the visibility checks.
            PareItems(selectedMarker);
            if (selectedMarker == null)
            {
                return false;
            }
            string tagName = SafeStr(selectedMarker.Tag);
            var shape = selectedMarker.Shape;
            if (shape == null)
            {
                return false;
            }

            // A hidden shape is not taken any further and returns false.
            if (shape.Visibility != System.Windows.Visibility.Visible)//不显示
            {
                return false;
            }

            // A vertex dot returns true without further work, so its sibling markers are not
            // shown.
            if (shape.GetType() == typeof(MarkerDot))//已编辑的经纬度坐标小红点
            {
                return true;
            }
            // Shows the marker together with every marker whose tag contains its name plus "-",
            // which covers its vertex dots.
            return ShowMarker(tagName, true);

        }
        /// <summary>
        /// 选择父节点（控件递归）
        /// </summary>
        /// <param name="myMarker"></param>
        /// <param name="itemsControl"></param>
        private void PareItems(GMapMarker myMarker, ItemsControl itemsControl = null)
        {
            // The top-level call starts at the tree; recursive calls pass the item being descended
            // into.
            if (itemsControl == null)
            {
                itemsControl = MyTreeView;
            }
            foreach (var i in itemsControl.Items)
            {
                // ContainerFromItem gives null for items whose containers have not been generated,
                // such as children of a collapsed node, so those branches are skipped.
                var q = itemsControl.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem;
                if (q == null)
                {
                    continue;
                }
                TreeViewNode cont = q.DataContext as TreeViewNode;

                // Matches a tree node whose layer manager contains this exact marker; only a
                // checked node is selected, otherwise the search continues into that node's
                // children.
                if (layerManagers.Where(o => o.TreeViewNode == cont && o.gMapMarkers.IndexOf(myMarker) > -1).FirstOrDefault() != null)
                {
                    if (cont.IsChecked == true)
                    {
                        q.IsSelected = true;
                        MyTreeView.Focus();
                        return;
                    }
                }
                // The walk is depth-first; a return after a selection exits only the current
                // level, and outer calls continue with their remaining items.
                PareItems(myMarker, q);
            }
        }
        /// <summary>
        /// 隐藏经纬度坐标的小红点
        /// </summary>
        public void HideGMapPoint()
        {
            // Iterates over a snapshot, so the loop is not affected by changes to Markers.
            foreach (var item in MyMap.Markers.ToList())
            {
                if (item != null && item.Shape != null)
                {
                    // Hides every vertex dot on the map, not only those of one layer.
                    if (item.Shape.GetType() == typeof(MarkerDot))
                    {
                        item.Shape.Visibility = System.Windows.Visibility.Hidden;
                    }
                    // Icon markers are deselected, so the selection state is reset before another
                    // shape is shown.
                    if (item.Shape.GetType() == typeof(MarkerIcon))
                    {
                        ((MarkerIcon)(item.Shape)).IsSelected = false;
                    }
                }
            }
        }
        /// <summary>
        /// 查找节点 在控件里面
        /// </summary>
        /// <param name="node">节点名称</param>
        /// <param name="itemsControl">控件</param>
        private void EachTreeNode(TreeViewNode node, System.Windows.Controls.ItemsControl itemsControl = null)
        {
            // Any exception during the walk is caught and logged to the console, so a failed
            // lookup leaves the tree selection unchanged and does not reach the caller.
            try
            {
                if (itemsControl == null)
                {
                    itemsControl = MyTreeView;
                }
                foreach (var i in itemsControl.Items)
                {
                    var q = itemsControl.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem;
                    if (q == null)
                    {
                        continue;
                    }
                    TreeViewNode cont = q.DataContext as TreeViewNode;
                    // Matching uses TreeViewNode.Equals, and the first matching generated item is
                    // selected and focused.
                    if (cont != null && cont.Equals(node))
                    {
                        q.IsSelected = true;
                        MyTreeView.Focus();
                        return;
                    }
                    EachTreeNode(node, q);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("-----EachTreeNode出错：-------" + ex.Message);
            }

        }
        /// <summary>
        /// 复选框显示点、线、面
        /// </summary>
        /// <param name="node"></param>
        /// <param name="IsShow"></param>
        public bool ShowMarker(TreeViewNode node, bool IsShow = true)
        {
            // Returns true only if the node's layer manager had at least one marker to process.
            bool IsDone = false;
            if (node == null)
            {
                return false;
            }
            try
            {
                HideGMapPoint();
                // Looks up the layer by its tree node; a node with no manager returns false.
                var layerManager = layerManagers.Where(o => o.TreeViewNode.Equals(node)).FirstOrDefault();
                if (layerManager != null && layerManager.gMapMarkers != null)
                {
                    foreach (var gMapMarker in layerManager.gMapMarkers)
                    {
                        if (gMapMarker.Shape == null)
                        {
                            // A marker without a shape gets an empty Path, so the visibility
                            // change below has something to act on.
                            gMapMarker.Shape = new System.Windows.Shapes.Path();
                        }
                        if (gMapMarker.Shape.GetType() == typeof(MarkerIcon))
                        {
                            ((MarkerIcon)gMapMarker.Shape).IsSelected = true;
                        }
                        if (IsShow)//显示点、线、面
                        {
                            // With IsShow true, visibility follows the checkbox; a null IsChecked
                            // throws on .Value, is caught, and the method returns the IsDone value
                            // reached so far.
                            if (node.IsChecked.Value)//显示复选框
                            {
                                gMapMarker.Shape.Visibility = System.Windows.Visibility.Visible;//点
                            }
                            else
                            {
                                gMapMarker.Shape.Visibility = System.Windows.Visibility.Hidden;//点
                            }
                        }
                        else
                        {
                            // IsShow false hides every marker in the layer regardless of the
                            // checkbox.
                            gMapMarker.Shape.Visibility = System.Windows.Visibility.Hidden;//点
                        }

                        IsDone = true;
                    }
                }
                return IsDone;
            }
            catch (Exception)
            {

            }
            return IsDone;
        }
        /// <summary>
        /// 复选框显示点、线、面
        /// </summary>
        /// <param name="TagName"></param>
        /// <param name="IsShow"></param>
        public bool ShowMarker(string TagName, bool IsShow = true)
        {
            bool IsDone = false;
            if (string.IsNullOrWhiteSpace(TagName))
            {
                return false;
            }
            try
            {
                HideGMapPoint();
                // Selects markers tagged exactly TagName or whose tag contains TagName + "-", so
                // "Line0" also matches its dots "Line0-1" and "Line0-2"; the ToList snapshot
                // allows changes to Markers during the loop.
                foreach (var gMapMarker in MyMap.Markers.Where(x => (SafeStr(x.Tag) == TagName || SafeStr(x.Tag).Contains(TagName + "-"))).ToList())
                {
                    System.Windows.UIElement shape = gMapMarker.Shape;
                    if (shape == null)
                    {
                        // The fallback Path is a local variable and is not attached to the marker.
                        shape = new System.Windows.Shapes.Path();
                    }
                    if (gMapMarker.Shape.GetType() == typeof(MarkerIcon))
                    {
                        ((MarkerIcon)gMapMarker.Shape).IsSelected = true;
                    }
                    if (IsShow)
                    {
                        shape.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        shape.Visibility = System.Windows.Visibility.Hidden;
                    }
                    IsDone = true;
                }

            }
            catch (Exception)
            {
                // Any exception during the loop reports false, even if some markers were already
                // changed.
                IsDone = false;
            }
            return IsDone;
        }

        #endregion
        #region 标记点
        /// <summary>
        /// 点
        /// </summary>
        /// <param name="point">经纬度</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public GMapMarker CreatePoint(PointLatLng point, string name)
        {
            // Blank names fall back to the next free point name.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = GetPointName();
            }
            GMapMarker myMarker = new GMapMarker(point);
            myMarker.Tag = name;
            // The altitude at the map's current zoom comes from srtm.getAltitude.
            double h = srtm.getAltitude(point.Lat, point.Lng, MyMap.Zoom).alt * 1;
            // The icon label joins the latitude to five decimals, the longitude to six and the
            // altitude to two; e.g. 30.5, 120.25 and 8 become "30.50000, 120.250000, 8.00".
            myMarker.Shape = new MarkerIcon(MyMap, myMarker,
                name,
                point.Lat.ToString("0.00000") + ", " + point.Lng.ToString("0.000000") + ", " + h.ToString("0.00"));
            return myMarker;
        }
        /// <summary>
        /// 经纬度坐标小红点
        /// </summary>
        /// <param name="point">经纬度</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public GMapMarker CreateDotPoint(PointLatLng point, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                name = GetPointName();
            }
            GMapMarker myMarker = new GMapMarker(point);
            myMarker.Tag = name;
            double h = srtm.getAltitude(point.Lat, point.Lng, MyMap.Zoom).alt * 1;
            // Uses the same label format as CreatePoint but is drawn as a MarkerDot, the shape
            // type that HideGMapPoint hides and ChooseMarker treats as a vertex.
            myMarker.Shape = new MarkerDot(MyMap, myMarker,
                name,
                point.Lat.ToString("0.00000") + ", " + point.Lng.ToString("0.000000") + ", " + h.ToString("0.00"));
            return myMarker;
        }
        /// <summary>
        /// 删除之前创建的未保存的点
        /// 用于右键取消标记
        /// </summary>
        /// <param name="point"></param>
        public void DelLastPoint(PointLatLng point)
        {
            // Only has an effect during interactive drawing; otherwise it does nothing.
            if (!isDrawing)
            {
                return;
            }
            string name = string.Empty;
            if (currentLayerManager != null && !String.IsNullOrWhiteSpace(currentLayerManager.Name))
            {
                name = currentLayerManager.Name;
            }
            if (drawingList.Count > 0)
            {
                // The last dot's tag is name + "-" + Count, matching how AddRoute and AddPolygon
                // numbered it, so the dot must be removed before the list shrinks.
                RemoveMarkerByName(name + "-" + drawingList.Count);
                drawingList.Remove(drawingList.Last());
                switch (currentButtonStaus)
                {
                    case ButtonStaus.Browse:
                        break;
                    case ButtonStaus.Choose:
                        break;
                    case ButtonStaus.Point:
                        break;

                    case ButtonStaus.Line:
                        // After the vertex is dropped the shape is redrawn, with the given point
                        // as a preview vertex just as in DrawOnMove.
                        ShowRoute(point, drawingList, name);
                        break;
                    case ButtonStaus.Polygon:
                        ShowPolygon(point, drawingList, name);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
        #region 移除标记
        /// <summary>
        /// 删除Map上图形
        /// </summary>
        /// <param name="name"></param>
        public void RemoveMarkerByName(string name = "TempName")
        {
            try
            {
                // With no map or an empty marker list there is nothing to remove.
                if (MyMap == null || MyMap.Markers == null || MyMap.Markers.Count == 0)
                {
                    return;
                }
                // Tags are compared exactly, so removing "Line0" leaves "Line0-1" and the other
                // dots in place; the ToList snapshot lets items be removed from Markers during the
                // loop.
                foreach (var item in MyMap.Markers.Where(x => SafeStr(x.Tag) == name).ToList())
                {
                    // The default "TempName" is removed silently; any other name is logged.
                    if (name != "TempName")
                    {
                        Console.WriteLine("-----" + name);
                    }
                    MyMap.Markers.Remove(item);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ExportKml
        public void ExportKml()
        {
        }
        #endregion

        #region 获取名称
        /// <summary>
        /// 获取名称
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="pre">前缀</param>
        /// <returns></returns>
        public string GetMarkerName(ShapeLayer type, string pre = "")
        {
            // max is the number of existing layers of this type, so the loop checks pre0 through
            // pre+max, which is max+1 candidates. With layers "Line0" and "Line1" present, max is
            // 2, both names are taken, and "Line2" is returned.
            int max = layerManagers.Where(o => o.shapeLayer == type).Count();
            if (string.IsNullOrWhiteSpace(pre))
            {
                // Without a prefix the enum name is used, giving names such as "Point0" or
                // "Polygon3".
                pre = type.ToString();
            }
            string name = string.Empty;
            for (int i = 0; i <= max; i++)
            {
                name = pre + i;
                // Candidates are checked against each manager's Id, not its Name.
                if (layerManagers.Where(o => o.Id == name).Count() < 1)//名称未被占用
                {
                    return name;
                }
            }
            // Reached only if every candidate was taken; the result is pre followed by max.
            return pre + max;
        }
        /// <summary>
        /// 获取点名称
        /// </summary>
        /// <param name="pre"></param>
        /// <returns></returns>
        public string GetPointName(string pre = "")
        {
            return GetMarkerName(ShapeLayer.Point, pre);
        }
        /// <summary>
        /// 获取线条名称
        /// </summary>
        /// <returns></returns>
        public string GetLineName()
        {
            return GetMarkerName(ShapeLayer.Line);
        }
        /// <summary>
        /// 获取飞行线路名称
        /// </summary>
        /// <returns></returns>
        public string GetFlyRouteName()
        {
            // Flight routes are counted together with line layers but are named with the "Route"
            // prefix.
            return GetMarkerName(ShapeLayer.Line, "Route");
        }
        /// <summary>
        /// 获取多边形名称
        /// </summary>
        /// <returns></returns>
        public string GetPolygonName()
        {
            return GetMarkerName(ShapeLayer.Polygon);
        }

        #endregion
        #endregion
        #region private
        /// <summary>
        /// 获取当前树状节点的选中节点（一个）
        /// </summary>
        /// <returns></returns>
        private TreeViewNode GetCurrNode()
        {
            // Without a tree there is no group to attach a new node to, so null is returned.
            if (MyTreeView == null)
            {
                return null;
            }

            TreeViewNode nowSelect = MyTreeView.SelectedItem as TreeViewNode;
            if (nowSelect == null)
            {
                // With nothing selected, the first top-level item is selected and used as the
                // group, provided its container has been generated.
                System.Collections.ObjectModel.ObservableCollection<TreeViewNode> items = MyTreeView.ItemsSource as System.Collections.ObjectModel.ObservableCollection<TreeViewNode>;
                if (items.Count > 0)
                {
                    TreeViewItem tempParent = MyTreeView.ItemContainerGenerator.ContainerFromItem(items[0]) as TreeViewItem;
                    if (tempParent != null)
                    {
                        tempParent.IsSelected = true;
                        nowSelect = MyTreeView.SelectedItem as TreeViewNode;
                    }
                }
            }
            // New shapes go under a group, so a selected child node is replaced by its parent.
            if (nowSelect != null && nowSelect.Level == level.LevelChild)
            {
                nowSelect = nowSelect.Parent;
            }
            return nowSelect;
        }

        private string SafeStr(object obj)
        {
            try
            {
                // Null and DBNull become an empty string, so tag comparisons never fail on a
                // missing tag.
                if (obj != null && obj.GetType() != typeof(System.DBNull))
                {
                    return obj.ToString();
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
        #endregion
    }
}
