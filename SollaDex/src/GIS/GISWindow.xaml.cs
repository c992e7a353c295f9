/*
 * Hosts a GMap.NET map in a WPF window where the user browses or draws points, lines and polygons,
 * and shows the cursor's latitude, longitude and SRTM altitude. The toolbar buttons set
 * currentButtonStaus, and the mouse handlers read it to place vertex markers, grow drawingList and
 * rebuild the route or polygon shown on the map. Each drawn shape gets a child TreeViewNode and a
 * LayerManager that records the map elements belonging to it. The state shared between handlers is
 * drawingList, isDrawing, currentLayerManager and currentTreeNode. Deleting a tree node removes it
 * and its descendants, together with the map elements their layer managers hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SollaDex.GIS.Source;
using static SollaDex.GIS.Source.EnumHelper;
using SollaDex.GIS.Utilities;
using SollaDex.GIS.Controls;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using GMapProvider = GMap.NET.MapProviders.GMapProvider;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using PointLatLng = GMap.NET.PointLatLng;
using System.Windows.Shapes;
using Path = System.IO.Path;
using SollaDex.Common;
namespace SollaDex.GIS
{
    public partial class GISWindow : Window
    {
        /// <summary>
        /// Last cursor position; SetMouseDisplay overwrites it on every mouse move, and its Alt is
        /// always the 0 that MouseMove passes.
        /// </summary>
        Utilities.PointLatLngAlt mouseposdisplay = new Utilities.PointLatLngAlt(0, 0);
        /// <summary>
        /// First vertex of the line or polygon being drawn.
        /// </summary>
        PointLatLng MouseDownStart;
        GMapMarker SelectMarker { get; set; }
        GMapMarker currentMarker { get; set; }
        /// <summary>
        /// The in-progress line; the handlers remove it and add a newly built route instead of
        /// changing it in place.
        /// </summary>
        GMapRoute currentRoute;
        /// <summary>
        /// The in-progress polygon, replaced the same way as currentRoute whenever a vertex is
        /// added.
        /// </summary>
        GMapPolygon currentPolygon;
        /// <summary>
        /// Node that new shapes are placed under; set by tree selection or by CreateLayer when a
        /// drawing tool is chosen.
        /// </summary>
        TreeViewNode currentTreeNode { get; set; }
        LayerManager currentLayerManager { get; set; }
        /// <summary>
        /// True from the first left click of a line or polygon until the right click that finishes
        /// it; MouseMove and the right-click branch check it.
        /// </summary>
        bool isDrawing = false;
        ButtonStaus currentButtonStaus;
        /// <summary>
        /// Vertices of the shape being drawn; in line mode its last entry is a moving point that
        /// follows the cursor.
        /// </summary>
        private List<GMap.NET.PointLatLng> drawingList { get; set; } = new List<GMap.NET.PointLatLng>();
        private List<GMapMarker> gMapMarkersCache = new List<GMapMarker>();
        /// <summary>
        /// Each LayerManager receives this list in its constructor; the Get*Name helpers count its
        /// entries by shape type.
        /// </summary>
        private List<LayerManager> layerManagers { get; set; } = new List<LayerManager>();
        public GISWindow()
        {            
            InitializeComponent();
            // Runs after InitializeComponent because it configures MainMap, tvDirectories and
            // cmbMap, which must already exist.
            Init();
        }
        public void Init()
        {            
            currentButtonStaus = ButtonStaus.Browse;    //默认浏览
            // Map tiles and SRTM elevation data are read from and cached to the paths supplied by
            // Settings.
            MainMap.CacheLocation = Settings.GetMapCachePath();
            srtm.datadirectory = Settings.GetSrtmCachePath();
            GMapProvider.TimeoutMs = 0;

            //允许本地缓存
            MainMap.Manager.Mode = AccessMode.ServerAndCache;
            //设置地图提供者
            MainMap.MapProvider = AMapProvider.Instance;
            GMapProvider.Language = LanguageType.ChineseSimplified;
            // Opens centred on these coordinates at zoom 3, a wide regional view; zoom is capped
            // at 18.
            MainMap.Position = new PointLatLng(22.612049, 113.844889);
            MainMap.MaxZoom = 18;
            MainMap.Zoom = 3;
            MainMap.ShowCenter = false;
            MainMap.DragButton = MouseButton.Left;
            GMapProvider.TimeoutMs = 2000;
            MainMap.MouseMove += MainMap_MouseMove;         
            MainMap.MouseDown += MainMap_MouseDown;
            MainMap.MouseUp += MainMap_MouseUp;
            tvDirectories.ItemsSource = new TreeViewNode().InitRoot(); //创建Tree节点

            //CmbMapType            
            List<GMapProvider> listProvider = new List<GMapProvider>() { AMapSateliteProvider.Instance,AMapProvider.Instance};
            listProvider.AddRange(GMapProviders.List);
            cmbMap.ItemsSource = listProvider;
            cmbMap.SelectedItem = MainMap.MapProvider;
      
        }

        #region Button Event
        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            // Rounds the zoom up and then subtracts one, so it always drops to the next lower
            // whole level: 5.3 gives (int)6.29 - 1 = 5, and 5.0 gives (int)5.99 - 1 = 4.
            MainMap.Zoom = ((int)(MainMap.Zoom + 0.99)) - 1;
        }

        private void sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
        }

        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // Truncates and adds one, so 5.3 and 5.0 both become 6.
            MainMap.Zoom = (int)(MainMap.Zoom) + 1;
        }

        #endregion
        #region  Map Event handle
        private void MainMap_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void MainMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Converts the click's pixel position, truncated to whole pixels, into map
                // coordinates.
                PointLatLng point = MainMap.FromLocalToLatLng((int)e.GetPosition(MainMap).X, (int)e.GetPosition(MainMap).Y);            
                GMapMarker marker;
                string name;
                // If the selection is a shape leaf, the new shape goes under that leaf's parent
                // layer instead; childNode stays null when nothing was selected or set.
                TreeViewNode childNode = currentTreeNode;
                if (currentTreeNode != null && currentTreeNode.Level == level.LevelChild)
                {
                    childNode = currentTreeNode.Parent;
                }
                switch (currentButtonStaus)
                {
                    case ButtonStaus.Browse:    //浏览视图
                        break;
                    case ButtonStaus.Choose:    //选择模式
                        break;
                    case ButtonStaus.Point:     //绘制点                      
                        // Each click in point mode makes a separate item; the number is the count
                        // of Point managers already in layerManagers, so with two it yields
                        // "Point_2".
                        name = GetPointName();
                        marker = CreatePoint(point, name);
                        MainMap.Markers.Add(marker); //图层中添加一个Marker标记
                        TreeViewNode node_Point = new TreeViewNode(childNode, name, level.LevelChild, true);
                        currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>() { marker }, node_Point, ShapeLayer.Point, "");
                        break;
                    case ButtonStaus.Line:      //实时绘制线                      
                        // An empty list means the click starts a new line.
                        if (drawingList.Count == 0)
                        {
                            isDrawing = true;
                            MouseDownStart = point;
                            name = GetLineName();
                            marker = CreatePoint(point, name);
                            MainMap.Markers.Add(marker);                    
                            // The start point is added twice so that MouseMove has a second entry
                            // to replace with the cursor position, which makes the segment follow
                            // the mouse.
                            drawingList = new List<PointLatLng> { MouseDownStart, MouseDownStart };                                              
                            currentRoute = new GMapRoute(drawingList);                                                                                 
                            MainMap.Markers.Add(currentRoute);   //添加一个路由标识
                            TreeViewNode node_Line = new TreeViewNode(childNode, name, level.LevelChild, true);
                            currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>() { marker }, node_Line, ShapeLayer.Line, "");
                        }
                        else
                        {
                            // Later clicks reuse the current shape's name, add a vertex marker,
                            // append the point, and rebuild the route through CreateRoute so it
                            // carries the name in Tag.
                            name = currentLayerManager.Name;
                            marker = CreatePoint(point, name);
                            MainMap.Markers.Add(marker);
                            drawingList.Add(point);
                            MainMap.Markers.Remove(currentRoute);
                            currentRoute = CreateRoute(drawingList, name);
                            MainMap.Markers.Add(currentRoute);
                            //加入图层流程管理
                            currentLayerManager.gMapMarkers.Add(marker);
                            currentLayerManager.gMapMarkers.Add(currentRoute);
                        }
                        break;
                    case ButtonStaus.Polygon:   //实时绘制面                      
                        if (drawingList.Count == 0)
                        {                       
                            isDrawing = true;
                            MouseDownStart = point;      
                            name = GetPolygonName();
                            marker = CreatePoint(point, name);
                            MainMap.Markers.Add(marker);     
                            // A polygon starts with one vertex; MouseMove does not update
                            // polygons, so the outline only changes when the user clicks.
                            drawingList = new List<PointLatLng> { MouseDownStart };                                
                            currentPolygon = new GMapPolygon(drawingList);                                    
                            MainMap.Markers.Add(currentPolygon); 
                            TreeViewNode node_Polygon = new TreeViewNode(childNode, name, level.LevelChild, true);
                            currentLayerManager = new LayerManager(layerManagers, new List<GMapMarker>() { marker }, node_Polygon, ShapeLayer.Polygon, "");
                        }
                        else
                        {
                            name = currentLayerManager.Name;
                            marker = CreatePoint(point, name);
                            MainMap.Markers.Add(marker);
                            drawingList.Add(point);
                            MainMap.Markers.Remove(currentPolygon);
                            currentPolygon = CreatePolygon(drawingList, name);
                            MainMap.Markers.Add(currentPolygon);
                            currentLayerManager.gMapMarkers.Add(marker);
                            currentLayerManager.gMapMarkers.Add(currentPolygon);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Right click finishes a line or polygon, but only while drawing is in progress.
            if (e.ChangedButton == MouseButton.Right && isDrawing)
            {
                switch (currentButtonStaus)
                {
                    case ButtonStaus.Browse:    //浏览视图
                        break;
                    case ButtonStaus.Choose:
                        break;
                    case ButtonStaus.Point:     //绘制点                      
                        break;
                    case ButtonStaus.Line:      //实时绘制线
                        if (drawingList.Count > 0)
                        {
                            // Drops the trailing cursor-following entry before the final route is
                            // built.
                            drawingList.Remove(drawingList.Last());
                            MainMap.Markers.Remove(currentRoute);
                            currentRoute = CreateRoute(drawingList, currentLayerManager.Name);
                            MainMap.Markers.Add(currentRoute);
                            currentLayerManager.gMapMarkers.Add(currentRoute);
                            isDrawing = false;
                            // Emptying the list makes the next left click start a new shape.
                            drawingList.Clear();
                        }
                        break;
                    case ButtonStaus.Polygon:   //实时绘制面    
                        if (drawingList.Count > 0)
                        {
                            MainMap.Markers.Remove(currentPolygon);
                            // The finished polygon uses every clicked vertex, with no point
                            // removed.
                            currentPolygon = CreatePolygon(drawingList, currentLayerManager.Name);
                            MainMap.Markers.Add(currentPolygon);
                            currentLayerManager.gMapMarkers.Add(currentPolygon);
                            isDrawing = false;
                            drawingList.Clear();
                        }  
                        break;
                    default:
                        break;
                }
            }
        }
        private void MainMap_MouseMove(object sender, MouseEventArgs e)
        {
            // The cursor readout updates in every mode; only line mode changes the map here.
            PointLatLng point = MainMap.FromLocalToLatLng((int)e.GetPosition(MainMap).X, (int)e.GetPosition(MainMap).Y); //通过变换得到地理坐标
            SetMouseDisplay(point.Lat, point.Lng, 0);
            switch (currentButtonStaus)
            {
                case ButtonStaus.Browse:    //浏览视图
                    break;
                case ButtonStaus.Choose:    //选择视图
                    break;
                case ButtonStaus.Point:     //添加点                    
                    break;
                case ButtonStaus.Line:      //添加路由
                    if (isDrawing && drawingList != null)
                    {                                               
                        ///删除最后那于添加的Marker
                        drawingList.Remove(drawingList.Last());
                        ///再为Marker添加现有鼠标所在位置的新地理坐标
                        drawingList.Add(point);
                        ///更新Route路由，添加每个实际位置PointLatLng
                        MainMap.Markers.Remove(currentRoute); //删除旧路由
                        // Built directly rather than through CreateRoute, so this temporary route
                        // has no Tag.
                        currentRoute = new GMapRoute(drawingList); //创建新路由
                        MainMap.Markers.Add(currentRoute); //添加新路由
                    }
                    break;
                case ButtonStaus.Polygon:   //添加Polygon区域
                    break;
                default:
                    break;
            }            
        }
        #endregion
        #region  Button Handle
        /// <summary>
        /// Wraps a position in a marker whose Tag holds the shape name; the map handlers use it for
        /// both standalone points and line or polygon vertices.
        /// </summary>
        private GMapMarker CreatePoint(PointLatLng point,string name)
        {
            GMapMarker marker = new GMapMarker(point)         
            {
                Tag = name                    
            };      
             // Looks up the SRTM altitude at the point for the current zoom.
             int alt = (int)srtm.getAltitude(point.Lat, point.Lng, MainMap.Zoom).alt; // use srtm data              
            return marker;
        }     
        private GMapRoute  CreateRoute(List<PointLatLng> points,string name)
        {
            GMapRoute map_Route  = new GMapRoute(points)
            {
                Tag = name           
            };       
            return map_Route;
        }        
        private GMapPolygon CreatePolygon(List<PointLatLng> points, string name)
        {
            GMapPolygon map_Polygon = new GMapPolygon(points)
            {
                Tag = name,       
            };          
            return map_Polygon;
        }
        /// <summary>
        /// Leaving a drawing mode resets the drawing state; markers and shapes already placed stay
        /// on the map.
        /// </summary>
        private void btnMove_Click(object sender, RoutedEventArgs e)   //浏览
        {
            CleanDeawing();
            currentButtonStaus = ButtonStaus.Browse;
        }
        private void btnPoint_Click(object sender, RoutedEventArgs e)  //点
        {            
            // CreateLayer runs first so currentTreeNode points to a layer before the first click.
            // CleanDeawing then drops any shape that was still being drawn.
            CreateLayer();
            CleanDeawing();
            currentButtonStaus = ButtonStaus.Point;      
        }
        private void btnLine_Click(object sender, RoutedEventArgs e)  //线
        {           
            CreateLayer();
            CleanDeawing();
            currentButtonStaus = ButtonStaus.Line;
        }
        private void btnPolygon_Click(object sender, RoutedEventArgs e)   //多边形
        {       
            CreateLayer();
            CleanDeawing();
            currentButtonStaus = ButtonStaus.Polygon;    
        }

        #endregion
        #region  Auxiliary functions
        /// <summary>
        /// The altitude shown comes from the SRTM lookup at the position, not from the alt
        /// argument.
        /// </summary>
        public void SetMouseDisplay(double lat, double lng, int alt)
        {
            mouseposdisplay.Lat = lat;
            mouseposdisplay.Lng = lng;
            mouseposdisplay.Alt = alt;
            LatLngPanel.Lat= mouseposdisplay.Lat;
            LatLngPanel.Lng=mouseposdisplay.Lng;
            double mapalt = srtm.getAltitude(mouseposdisplay.Lat, mouseposdisplay.Lng, MainMap.Zoom).alt;  //use srtm data
            LatLngPanel.Alt= mapalt;    
        }
        /// <summary>
        /// Sends one ICMP echo with a fixed ASCII payload and a timeout of 4444 ms. Any exception,
        /// such as an unresolvable host, is reported as false rather than thrown.
        /// </summary>
        public static bool PingNetwork(string hostNameOrAddress)
        {
            bool pingStatus = false;
            using (Ping p = new Ping())
            {
                byte[] buffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
                int timeout = 4444;
                try
                {
                    PingReply reply = p.Send(hostNameOrAddress, timeout, buffer);
                    pingStatus = (reply.Status == IPStatus.Success);
                }
                catch (Exception)
                {
                    pingStatus = false;
                }
            }
            return pingStatus;
        }
        #region  Tree Node events
        //选中节点        
        private void tvDirectories_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewNode treeViewNode = tvDirectories.SelectedItem as TreeViewNode;
            // Leaf nodes hide the "add layer" menu item, so layers can only be added under
            // layer-level nodes.
            if (treeViewNode != null && treeViewNode.Level==level.LevelChild)
            {
                MenuItem_AddNode.Visibility = Visibility.Collapsed;               
            }
            else
            {
                MenuItem_AddNode.Visibility = Visibility.Visible;
            }
            currentTreeNode = treeViewNode;
        }
        //创建节点
        private void CreateLayer()
        {
            // With no selection, new shapes go into a default layer named newLayerName under the
            // root named myLayerName; Single throws unless exactly one root has that name.
            if (tvDirectories.SelectedItem ==null)
            {
                TreeViewNode rootNode = (tvDirectories.ItemsSource as System.Collections.ObjectModel.ObservableCollection<TreeViewNode>).Single(o => o.NodeName.Equals(TreeViewNode.myLayerName));
                TreeViewNode parentNode = rootNode.ChildNode.Where(p => p.NodeName.Equals(TreeViewNode.newLayerName)).FirstOrDefault();
                if (parentNode ==null)
                {
                    // Creates the default layer when it doesn't exist, so later calls find and
                    // reuse it.
                    parentNode = new TreeViewNode(rootNode, TreeViewNode.newLayerName, level.LevelParent, -1);
                }
                currentTreeNode = parentNode;
            }
            else
            {
                currentTreeNode = tvDirectories.SelectedItem as TreeViewNode;
            }       
        }
        private void MenuItem_AddNode_Click(object sender, RoutedEventArgs e)
        {            
            TreeViewNode parentNode = tvDirectories.SelectedItem as TreeViewNode;
            if (parentNode != null)
            {
                // Names are numbered by how many children contain newLayerName: with
                // "newLayerName" and "newLayerName_1" present, count is 2 and the new layer is
                // "newLayerName_2".
                if (parentNode.ChildNode.ToList().Exists((o)=> { return  o.NodeName.Contains(TreeViewNode.newLayerName);}))
                {
                    int count = 0;
                    for (int i = 0; i < parentNode.ChildNode.Count; i++)
                    {
                        if (parentNode.ChildNode[i].NodeName.Contains(TreeViewNode.newLayerName))
                        {                            
                            count++;
                        }
                    }
                    parentNode.AddNode($"{TreeViewNode.newLayerName}_{(count)}", level.LevelParent,true);                
                }
                else
                {
                    parentNode.AddNode(TreeViewNode.newLayerName, level.LevelParent, true);
                }
            }
        }

        private void MenuItem_DeleteNode_Click(object sender, RoutedEventArgs e)
        {
            TreeViewNode currentNode = tvDirectories.SelectedItem as TreeViewNode;
            if (currentNode != null)
            {
                // Answering No cancels; anything else goes ahead with the deletion.
                if (MessageBox.Show("确定要删除该图层吗？", "Error", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }                
                CleanNode(currentNode);       
            }
        }
        /// <summary>
        /// Deletes depth-first: inner nodes empty their children through recursion before removing
        /// themselves, and leaves also clear their layer's map elements.
        /// </summary>
        private void CleanNode(TreeViewNode treeViewNode)
        {
            if (treeViewNode.ChildNode.Count > 0)
            {
                // This loop ends only if DeleteNode removes the child from its parent's ChildNode,
                // because FirstOrDefault picks the same child again otherwise.
                while (treeViewNode.ChildNode.Count != 0)
                {                    
                    CleanNode(treeViewNode.ChildNode.FirstOrDefault());
                }
                treeViewNode.DeleteNode();
            }     
            else
            {              
                // The manager is found by its tree node; a leaf without one is simply removed from
                // the tree.
                LayerManager layerManager = layerManagers.Where(o => o.TreeViewNode.Equals(treeViewNode)).FirstOrDefault();                
                if (layerManager != null)
                {
                    foreach (var item in layerManager.gMapMarkers)
                    {
                        // The Contains check skips routes and polygons that were recorded in
                        // gMapMarkers but have already been replaced on the map.
                        if (MainMap.Markers.Contains(item))
                        {
                            MainMap.Markers.Remove(item);
                        }
                    }
                    layerManager.Delete();
                }                           
                treeViewNode.DeleteNode();
            }
        }           
        #endregion
        #endregion
        private string GetPointName()
        {
            // Counts existing Point managers, e.g. with none the name is "Point_0".
            return $"{ShapeLayer.Point.ToString()}_{ layerManagers.Where(o => o.shapeLayer ==ShapeLayer.Point).Count().ToString()}";
        }
        private string GetLineName()
        {
            return $"{ShapeLayer.Line.ToString()}_{ layerManagers.Where(o => o.shapeLayer == ShapeLayer.Line).Count().ToString()}";
        }
        private string GetPolygonName()
        {
            return $"{ShapeLayer.Polygon.ToString()}_{ layerManagers.Where(o => o.shapeLayer == ShapeLayer.Polygon).Count().ToString()}";
        }

        private void CleanDeawing()
        {
            // Emptying the list makes the next left click in line or polygon mode start a new
            // shape.
            drawingList.Clear();
            isDrawing = false;
        }
    }
}
