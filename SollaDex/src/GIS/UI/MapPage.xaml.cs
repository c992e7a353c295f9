#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using SollaDex.GIS.Source;

namespace SollaDex.GIS.UI {
    
    
    /// <summary>
    /// MapPage
    /// </summary>
    public partial class MapPage : System.Windows.Controls.Page {
        
        /// <summary>
        /// Set by a right press just before hit testing. HitTestCallback consumes it on its first
        /// call.
        /// </summary>
        private bool ShowContextMenuSign;
        /// <summary>
        /// Raised by point placement and double-clicks, consumed on the next mouse up to open the
        /// property window after the click completes, and cleared when the hit lands on a visual
        /// that is not a marker.
        /// </summary>
        private bool ShowPropWinSign;
        private GMapMarker _currentElement;
        /// <summary>
        /// The Calc fields hold values converted to metres and fractions after Calc runs, not the
        /// units shown in the text boxes.
        /// </summary>
        private double focalLength;
        private double unitSize;
        private double resolution;
        private double unitWidth;
        private double unitHeight;
        private double area;
        private double pixelHeight;
        private double pixelWidth;
        private double headOverlap;
        private double sideOverlap;
        private double avgAlt;
        private double highAlt;
        private double lowAlt;
        private double relativeHeight;
        private double absoluteHeight;
        private double highResolution;
        private double lowResolution;
        private double singleImageWidth;
        private double singleImageHeight;
        private double singleImageArea;
        private double scale;
        private double baseLine;
        private double lineInterval;
        private double interval;
        private double highHeadOverlap;
        private double highSideOverlap;
        private double lowHeadOverlap;
        private double lowSideOverlap;
        private double flightSpeed;
        private double photoGap;
        /// <summary>
        /// True when speed is entered in m/s. Otherwise Calc converts it from km/h.
        /// </summary>
        private bool isSecond;
        
        private SollaDex.GIS.Utilities.MarkerHelper MH = SollaDex.GIS.Utilities.MarkerHelper.GetInstence();
        private SollaDex.GIS.Utilities.RoutePlanning Plan = new SollaDex.GIS.Utilities.RoutePlanning();
        private SollaDex.GIS.Utilities.PointLatLngAlt mouseposdisplay = new SollaDex.GIS.Utilities.PointLatLngAlt(0d, 0d);
        
        /// <summary>
        /// Init must run before loadCboModel, whose first selection fills text boxes and triggers
        /// Calc.
        /// </summary>
        public MapPage() {
            InitializeComponent();
            Init();
            loadCboModel();
        }
        
        public void Init() {
            MH.currentButtonStaus = EnumHelper.ButtonStaus.Browse;
            MainMap.CacheLocation = SollaDex.GIS.Utilities.Settings.GetMapCachePath();
            SollaDex.GIS.Utilities.srtm.datadirectory = SollaDex.GIS.Utilities.Settings.GetSrtmCachePath();
            GMapProvider.TimeoutMs = 0;
            MainMap.Manager.Mode = AccessMode.ServerAndCache;
            MainMap.MapProvider = AMapProvider.Instance;
            GMapProvider.Language = LanguageType.ChineseSimplified;
            MainMap.Position = new PointLatLng(22.612049, 113.844889);
            MainMap.MaxZoom = 18;
            MainMap.Zoom = 8d;
            MainMap.ShowCenter = false;
            MainMap.DragButton = MouseButton.Left;
            GMapProvider.TimeoutMs = 2000;
            MainMap.MouseMove += MainMap_MouseMove;
            MainMap.MouseDown += MainMap_MouseDown;
            MainMap.MouseUp += MainMap_MouseUp;
            MainMap.MouseDoubleClick += MainMap_MouseDoubleClick;
            tvMenu.ItemsSource = new TreeViewNode().InitRoot();
            // The two tile providers come first, followed by every built-in provider. SelectedItem
            // must be an entry of this list.
            List<GMapProvider> providers = new List<GMapProvider> { AMapSateliteProvider.Instance, AMapProvider.Instance };
            providers.AddRange(GMapProviders.List);
            cmbMap.ItemsSource = providers;
            cmbMap.SelectedItem = MainMap.MapProvider;
            // The shared MarkerHelper draws into this tree and map, so both must be set before any
            // marker is added.
            MH.MyTreeView = tvMenu;
            MH.MyMap = MainMap;
            Plan.map = MainMap;
        }
        
        private void czuZoomDown_Click(object sender, RoutedEventArgs e) {
            // Fractional zoom is rounded up before stepping down. 8.3 goes to 8 and 8.0 goes to 7.
            MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
        }
        
        private void sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
        }
        
        private void czuZoomUp_Click(object sender, RoutedEventArgs e) {
            // Truncates before stepping up. 8.3 goes to 9 and 8.0 goes to 9.
            MainMap.Zoom = (int)MainMap.Zoom + 1;
        }
        
        /// <summary>
        /// The property window opens only here, after the button is released, when an earlier press
        /// or double-click requested it.
        /// </summary>
        private void MainMap_MouseUp(object sender, MouseButtonEventArgs e) {
            Console.WriteLine("=============================MainMap_MouseUp ##############");
            _currentElement = null;
            if (ShowPropWinSign) {
                ShowPropWinSign = false;
                ShowPropWin();
            }
        }
        
        private void MainMap_MouseDown(object sender, MouseButtonEventArgs e) {
            Console.WriteLine("=============================MainMap_MouseDown ******************");
            // Later presses of a multi-click are left to MainMap_MouseDoubleClick.
            if (e.ClickCount > 1) {
                e.Handled = true;
                return;
            }
            PointLatLng latLng = MainMap.FromLocalToLatLng((int)e.GetPosition(MainMap).X, (int)e.GetPosition(MainMap).Y);
            if (e.ChangedButton == MouseButton.Left) {
                switch (MH.currentButtonStaus) {
                    case EnumHelper.ButtonStaus.Browse:
                        ShowContextMenuSign = false;
                        HitMark(e);
                        break;
                    case EnumHelper.ButtonStaus.Choose:
                        ShowContextMenuSign = false;
                        HitMark(e);
                        break;
                    // One click places one point and returns to Browse. The property window
                    // follows on release.
                    case EnumHelper.ButtonStaus.Point:
                        MH.AddPoint(latLng);
                        CleanDeawing();
                        MH.currentButtonStaus = EnumHelper.ButtonStaus.Browse;
                        ImgBtnDrag.IsChecked = true;
                        ShowPropWinSign = true;
                        break;
                    // Each left click adds a vertex and each right click removes the last one. A
                    // double-click finishes the shape.
                    case EnumHelper.ButtonStaus.Line:
                        MH.AddRoute(latLng, 1, "", 0, 1);
                        break;
                    case EnumHelper.ButtonStaus.Polygon:
                        MH.AddPolygon(latLng, 1, "", 0d);
                        break;
                }
            }
            if (e.ChangedButton == MouseButton.Right) {
                switch (MH.currentButtonStaus) {
                    case EnumHelper.ButtonStaus.Browse:
                        ShowContextMenuSign = true;
                        HitMark(e);
                        break;
                    case EnumHelper.ButtonStaus.Choose:
                        ShowContextMenuSign = true;
                        HitMark(e);
                        break;
                    case EnumHelper.ButtonStaus.Line:
                        MH.DelLastPoint(latLng);
                        break;
                    case EnumHelper.ButtonStaus.Polygon:
                        MH.DelLastPoint(latLng);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Called for each visual under the cursor, topmost first, and stops at the first marker
        /// MarkerHelper accepts. The menu flag is cleared on the first call, so the context menu
        /// opens only when the first visual tested is a marker.
        /// </summary>
        private HitTestResultBehavior HitTestCallback(HitTestResult result) {
            try {
                bool showMenu = false;
                if (ShowContextMenuSign) {
                    showMenu = true;
                    ShowContextMenuSign = false;
                }
                // Hit testing selects markers only in Browse and Choose modes.
                if (MH.currentButtonStaus != EnumHelper.ButtonStaus.Choose && MH.currentButtonStaus != EnumHelper.ButtonStaus.Browse) {
                    return HitTestResultBehavior.Stop;
                }
                DependencyObject visualHit = result.VisualHit;
                if (visualHit != null) {
                    if (MH.ChooseMarker(visualHit, true)) {
                        if (showMenu) {
                            TvRightMenu.IsOpen = true;
                        }
                        return HitTestResultBehavior.Stop;
                    }
                    // A hit on anything that is not a marker cancels a pending property window.
                    ShowPropWinSign = false;
                }
            } catch (Exception) {
            }
            return HitTestResultBehavior.Continue;
        }
        
        /// <summary>
        /// Runs a WPF hit test at the click point through HitTestCallback.
        /// </summary>
        private void HitMark(MouseButtonEventArgs e) {
            _currentElement = null;
            if (_currentElement == null) {
                PointHitTestParameters hitParams = new PointHitTestParameters(e.GetPosition(MainMap));
                VisualTreeHelper.HitTest(MainMap, null, new HitTestResultCallback(HitTestCallback), hitParams);
            }
        }
        
        private void MainMap_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            Console.WriteLine("=============================MainMap_MouseDoubleClick============================");
            if (e.ChangedButton == MouseButton.Left) {
                // In drawing modes a double-click ends the shape, returns to Browse and opens the
                // property window on release.
                if (MH.currentButtonStaus == EnumHelper.ButtonStaus.Polygon || MH.currentButtonStaus == EnumHelper.ButtonStaus.Line) {
                    CleanDeawing();
                    MH.currentButtonStaus = EnumHelper.ButtonStaus.Browse;
                    ImgBtnDrag.IsChecked = true;
                    ShowPropWinSign = true;
                    return;
                }
                ShowPropWinSign = true;
                HitMark(e);
            }
        }
        
        /// <summary>
        /// Runs on every move, including an SRTM altitude lookup for the readout. In drawing modes
        /// it also extends the shape being drawn.
        /// </summary>
        private void MainMap_MouseMove(object sender, MouseEventArgs e) {
            PointLatLng latLng = MainMap.FromLocalToLatLng((int)e.GetPosition(MainMap).X, (int)e.GetPosition(MainMap).Y);
            SetMouseDisplay(latLng.Lat, latLng.Lng, 0);
            switch (MH.currentButtonStaus) {
                case EnumHelper.ButtonStaus.Line:
                    MH.DrawOnMove(latLng);
                    break;
                case EnumHelper.ButtonStaus.Polygon:
                    MH.DrawOnMove(latLng);
                    break;
            }
            // A marker follows the cursor only in Browse mode with the left button held.
            if (MH.currentButtonStaus == EnumHelper.ButtonStaus.Browse && e.LeftButton == MouseButtonState.Pressed && _currentElement != null) {
                _currentElement.Position = latLng;
            }
        }
        
        private void btnDist_Click(object sender, RoutedEventArgs e) {
            List<PointLatLng> points = new List<PointLatLng> {
                new PointLatLng { Lat = 22.53626935918037, Lng = 113.98756675124068 },
                new PointLatLng { Lat = 22.53403196562179, Lng = 113.98356431679454 },
                new PointLatLng { Lat = 22.530710224888097, Lng = 113.98754570320376 },
                new PointLatLng { Lat = 22.534030958999363, Lng = 113.99047779010287 }
            };
            // Adds a fixed four-vertex polygon layer and zooms the map to fit it.
            MH.AddRouteRange(points, MH.GetPolygonName(), EnumHelper.ShapeLayer.Polygon, 1, "", 0, 1, -1);
            MainMap.SetZoomToFitRect(Plan.GetPolygonBounds(points).RectLatLng);
        }
        
        private void btnExport_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "KML文件(*.kml)|*.kml|所有文件(*.*)|*.*";
            dialog.FileName = "Share" + DateTime.Now.ToString("-yyyyMMdd-hhmmss");
            dialog.AddExtension = true;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string fileName = dialog.FileName;
                SollaDex.GIS.Utilities.KmlHelper kmlHelper = new SollaDex.GIS.Utilities.KmlHelper();
                if (kmlHelper.ExportKMLFile(MH.MyTreeView, MH.layerManagers, fileName)) {
                    MessageBox.Show("文件已导出", "ExportKML", MessageBoxButton.OK);
                    return;
                }
                MessageBox.Show("文件导出现问题", "Error", MessageBoxButton.OK);
            }
        }
        
        private void btnClear_Click(object sender, RoutedEventArgs e) {
            // Iterates over a copy because removing items from the collection being enumerated
            // would throw.
            foreach (GMapMarker marker in MainMap.Markers.ToList()) {
                MainMap.Markers.Remove(marker);
            }
        }
        
        private void btnMove_Click(object sender, RoutedEventArgs e) {
            MainMap.CanDragMap = true;
            CleanDeawing();
            MH.currentButtonStaus = EnumHelper.ButtonStaus.Browse;
        }
        
        private void btnSelect_Click(object sender, RoutedEventArgs e) {
            // Map dragging is off in Choose mode so a left drag does not pan.
            MainMap.CanDragMap = false;
            CleanDeawing();
            MH.currentButtonStaus = EnumHelper.ButtonStaus.Choose;
        }
        
        private void btnPoint_Click(object sender, RoutedEventArgs e) {
            MainMap.CanDragMap = true;
            // Ensures a tree node is selected to receive the new shape before drawing starts.
            CreateLayer();
            CleanDeawing();
            MH.currentButtonStaus = EnumHelper.ButtonStaus.Point;
        }
        
        private void btnLine_Click(object sender, RoutedEventArgs e) {
            MainMap.CanDragMap = true;
            CreateLayer();
            CleanDeawing();
            MH.currentButtonStaus = EnumHelper.ButtonStaus.Line;
        }
        
        private void btnPolygon_Click(object sender, RoutedEventArgs e) {
            MainMap.CanDragMap = true;
            CreateLayer();
            CleanDeawing();
            MH.currentButtonStaus = EnumHelper.ButtonStaus.Polygon;
        }
        
        /// <summary>
        /// The alt argument is stored, but the panel shows the SRTM altitude looked up at the
        /// current zoom.
        /// </summary>
        public void SetMouseDisplay(double lat, double lng, int alt) {
            mouseposdisplay.Lat = lat;
            mouseposdisplay.Lng = lng;
            mouseposdisplay.Alt = alt;
            LatLngPanel.Lat = mouseposdisplay.Lat;
            LatLngPanel.Lng = mouseposdisplay.Lng;
            SollaDex.GIS.Utilities.srtm.altresponce altitude = SollaDex.GIS.Utilities.srtm.getAltitude(mouseposdisplay.Lat, mouseposdisplay.Lng, MainMap.Zoom);
            LatLngPanel.Alt = altitude.alt * 1d;
        }
        
        /// <summary>
        /// Returns true only on a successful reply within 4444 ms. Any exception counts as
        /// unreachable.
        /// </summary>
        public static bool PingNetwork() {
            string host = "pingtest.com";
            bool reachable = false;
            using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping()) {
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
                int timeout = 4444;
                try {
                    reachable = ping.Send(host, timeout, buffer).Status == System.Net.NetworkInformation.IPStatus.Success;
                } catch (Exception) {
                    reachable = false;
                }
            }
            return reachable;
        }
        
        private void tvMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            SetContextMenu();
        }
        
        /// <summary>
        /// Shape nodes get Property, and layer nodes get Add and Delete layer. Create line is shown
        /// only for polygon layers.
        /// </summary>
        private void SetContextMenu() {
            TreeViewNode node = tvMenu.SelectedItem as TreeViewNode;
            if (node == null) {
                return;
            }
            if (node.Level == level.LevelChild) {
                MenuItem_AddLayer.IsEnabled = false;
                MenuItem_DeleteLayer.IsEnabled = false;
                MenuItem_Property.IsEnabled = true;
            } else {
                MenuItem_AddLayer.IsEnabled = true;
                MenuItem_DeleteLayer.IsEnabled = true;
                MenuItem_Property.IsEnabled = false;
            }
            MH.ShowMarker(node, true);
            LayerManager layer = MH.layerManagers.Where(o => o.TreeViewNode.Equals(node)).FirstOrDefault();
            if (layer != null && layer.shapeLayer == EnumHelper.ShapeLayer.Polygon) {
                MenuItem_CreateLine.Visibility = Visibility.Visible;
                return;
            }
            MenuItem_CreateLine.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Layer nodes are ignored. A shape node is made visible, then a polygon or route is zoomed
        /// to its bounds and a point is centred.
        /// </summary>
        private void tvMenu_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            TreeViewNode node = tvMenu.SelectedItem as TreeViewNode;
            if (node == null) {
                return;
            }
            if (node.Level == level.LevelParent) {
                return;
            }
            if (node.IsChecked == false) {
                node.IsChecked = true;
            }
            LayerManager layer = MH.layerManagers.Where(o => o.TreeViewNode.Equals(node)).FirstOrDefault();
            if (layer != null) {
                List<PointLatLng> points = null;
                GMapMarker marker = layer.gMapMarkers.LastOrDefault();
                if (marker.GetType() == typeof(GMapPolygon)) {
                    GMapPolygon polygon = marker as GMapPolygon;
                    if (polygon != null) {
                        points = polygon.Points;
                    }
                } else if (marker.GetType() == typeof(GMapRoute)) {
                    GMapRoute route = marker as GMapRoute;
                    if (route != null) {
                        points = route.Points;
                    }
                } else {
                    MainMap.Position = marker.Position;
                }
                if (points != null) {
                    MainMap.SetZoomToFitRect(Plan.GetPolygonBounds(points).RectLatLng);
                }
            }
        }
        
        private void myCheckBox_Checked(object sender, RoutedEventArgs e) {
            CheckBox_Change((CheckBox)sender, true);
        }
        
        private void myCheckBox_Unchecked(object sender, RoutedEventArgs e) {
            CheckBox_Change((CheckBox)sender, false);
        }
        
        private void CheckBox_Change(CheckBox cbox, bool isShow = true) {
            try {
                TreeViewNode node = cbox.DataContext as TreeViewNode;
                MH.ShowMarker(node, isShow);
            } catch (Exception) {
            }
        }
        
        /// <summary>
        /// When nothing is selected, ensures a root layer exists and selects the first root so new
        /// shapes have a parent.
        /// </summary>
        private void CreateLayer() {
            try {
                if (tvMenu.SelectedItem == null) {
                    ObservableCollection<TreeViewNode> nodes = tvMenu.ItemsSource as ObservableCollection<TreeViewNode>;
                    if (nodes == null || nodes.Count == 0) {
                        TreeViewNode root = new TreeViewNode(null, TreeViewNode.myLayerName, level.LevelParent, -1);
                        nodes.Add(root);
                    }
                    if (nodes.Count > 0) {
                        // ContainerFromItem returns null until WPF has generated the item's
                        // container. In that case nothing is selected.
                        TreeViewItem item = tvMenu.ItemContainerGenerator.ContainerFromItem(nodes[0]) as TreeViewItem;
                        if (item != null) {
                            item.IsSelected = true;
                        }
                    }
                }
            } catch (Exception) {
            }
        }
        
        private void MenuItem_AddLayer_Click(object sender, RoutedEventArgs e) {
            ObservableCollection<TreeViewNode> nodes = tvMenu.ItemsSource as ObservableCollection<TreeViewNode>;
            TreeViewNode layerNode = new TreeViewNode(null, TreeViewNode.newLayerName, level.LevelParent, -1);
            nodes.Add(layerNode);
            TreeViewItem item = tvMenu.ItemContainerGenerator.ContainerFromItem(nodes[nodes.Count - 1]) as TreeViewItem;
            if (item != null) {
                item.IsSelected = true;
            }
        }
        
        private void MenuItem_DeleteMarker_Click(object sender, RoutedEventArgs e) {
            TreeViewNode node = tvMenu.SelectedItem as TreeViewNode;
            if (node != null) {
                if (MessageBox.Show("确定要删除该图层下的所有图形吗？", "DELETE", MessageBoxButton.YesNo) == MessageBoxResult.No) {
                    return;
                }
                DelNode(node);
            }
        }
        
        private void MenuItem_CreateLine_Click(object sender, RoutedEventArgs e) {
            RightSlide.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Needs a selected polygon layer and uses its first polygon. The angle is truncated to
        /// whole degrees, and spacing is read from txtLineInterval in metres as filled by Calc.
        /// </summary>
        private void CreateLine() {
            TreeViewNode treeViewNode = tvMenu.SelectedItem as TreeViewNode;
            if (treeViewNode != null) {
                LayerManager layer = MH.layerManagers.Where(o => o.TreeViewNode.Equals(treeViewNode)).FirstOrDefault();
                if (layer != null && layer.shapeLayer == EnumHelper.ShapeLayer.Polygon) {
                    GMapMarker polygonMarker = layer.gMapMarkers.Where(x => x.GetType() == typeof(GMapPolygon)).FirstOrDefault();
                    if (polygonMarker == null) {
                        return;
                    }
                    List<PointLatLng> points = ((GMapPolygon)polygonMarker).Points;
                    int angle = (int)sliRoNum.Value;
                    float spacing;
                    // Unparsable spacing returns silently, without the error message.
                    if (!float.TryParse(txtLineInterval.Text, out spacing)) {
                        return;
                    }
                    int index = GetNodeIndex(treeViewNode);
                    Plan.CreateFlightLine(points, angle, spacing, "", 0, index);
                    return;
                }
            }
            MessageBox.Show("请先选中多边形区域，再操作！", "Error", MessageBoxButton.OK);
        }
        
        /// <summary>
        /// Gives the 1-based position among siblings, so the third child is 3. Returns -1 for a
        /// root or a node not found.
        /// </summary>
        private int GetNodeIndex(TreeViewNode node) {
            if (node.Parent != null) {
                for (int i = 0; i < node.Parent.ChildNode.Count; i++) {
                    if (node.Parent.ChildNode[i].Equals(node)) {
                        return i + 1;
                    }
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Only root layers with no child shapes can be deleted.
        /// </summary>
        private void MenuItem_DeleteLayer_Click(object sender, RoutedEventArgs e) {
            TreeViewNode node = tvMenu.SelectedItem as TreeViewNode;
            if (node != null) {
                if (node.Parent != null) {
                    return;
                }
                if (node.ChildNode.Count > 0) {
                    MessageBox.Show("图层下有标注图形的，不能删除", "Error", MessageBoxButton.OK);
                    return;
                }
                if (MessageBox.Show("确定要删除该图层[" + node.NodeName + "]吗？", "DELETE", MessageBoxButton.YesNo) == MessageBoxResult.No) {
                    return;
                }
                (tvMenu.ItemsSource as ObservableCollection<TreeViewNode>).Remove(node);
            }
        }
        
        private void MenuItem_Property_Click(object sender, RoutedEventArgs e) {
            ShowPropWin();
        }
        
        /// <summary>
        /// Fills the dialog from the last marker of the selected node's layer. Changes are applied
        /// back only when the dialog returns true.
        /// </summary>
        private void ShowPropWin() {
            try {
                TreeViewNode node = tvMenu.SelectedItem as TreeViewNode;
                if (node != null) {
                    PropertyWindow window = new PropertyWindow { TreeNode = node };
                    LayerManager layer = MH.layerManagers.Where(o => o.TreeViewNode.Equals(node)).FirstOrDefault();
                    EnumHelper.ShapeLayer shapeType = layer.shapeLayer;
                    window.ShapeType = shapeType;
                    window.sharpName.Text = layer.Name;
                    GMapMarker marker = layer.gMapMarkers.LastOrDefault();
                    string info = string.Empty;
                    window.isShow.IsChecked = node.IsChecked != false;
                    System.Windows.Shapes.Path path = marker.Shape as System.Windows.Shapes.Path;
                    if (path != null) {
                        SolidColorBrush strokeBrush = path.Stroke as SolidColorBrush;
                        if (strokeBrush != null) {
                            int thickness = (int)path.StrokeThickness;
                            DoubleCollection dashArray = path.StrokeDashArray;
                            if (thickness <= 0) {
                                thickness = 1;
                            }
                            window.lineColor.Fill = strokeBrush;
                            // Maps thickness to a list index: 1–6 give 0–5, 7 and 8 give 7, and 9
                            // or more give 9. Thickness is clamped to at least 1 first.
                            window.lineThickness.SelectedIndex = thickness < 7 ? thickness - 1 : thickness > 8 ? 9 : 7;
                            // Dash patterns are matched by their text form. Anything unrecognized
                            // shows as solid, index 0.
                            if (dashArray == null) {
                                window.lineDash.SelectedIndex = 0;
                            } else if (dashArray.ToString() == "1 1") {
                                window.lineDash.SelectedIndex = 1;
                            } else if (dashArray.ToString() == "3 1") {
                                window.lineDash.SelectedIndex = 2;
                            } else if (dashArray.ToString() == "3 1 1 1") {
                                window.lineDash.SelectedIndex = 3;
                            } else if (dashArray.ToString() == "5 1 1 1") {
                                window.lineDash.SelectedIndex = 4;
                            } else {
                                window.lineDash.SelectedIndex = 0;
                            }
                        }
                        SolidColorBrush fillBrush = path.Fill as SolidColorBrush;
                        if (fillBrush != null) {
                            double opacity = fillBrush.Opacity;
                            if (opacity == 0d) {
                                window.cbShowFillColor.IsChecked = false;
                            }
                            // Opacity 0.5 gives index 4 and 1.0 gives 9. Anything below 0.1,
                            // including an opacity of 0, gives -1 and is shown as index 2.
                            int transparencyIndex = (int)(opacity * 10d) - 1;
                            if (transparencyIndex < 0) {
                                transparencyIndex = 2;
                            }
                            if (transparencyIndex > 9) {
                                transparencyIndex = 9;
                            }
                            window.fillColor.Fill = new SolidColorBrush(fillBrush.Color);
                            window.fillTran.SelectedIndex = transparencyIndex;
                        } else {
                            window.cbShowFillColor.IsChecked = false;
                        }
                    }
                    if (shapeType == EnumHelper.ShapeLayer.Point) {
                        info = "位置：" + marker.Position.Lng.ToString() + "," + marker.Position.Lat.ToString();
                        window.dgPosList.ItemsSource = new List<PointLatLng> { marker.Position };
                    } else if (shapeType == EnumHelper.ShapeLayer.Line) {
                        GMapRoute route = (GMapRoute)marker;
                        info = "位置：" + marker.Position.Lng.ToString() + "," + marker.Position.Lat.ToString();
                        info = info + "\r\n长度：" + SollaDex.GIS.Utilities.RoutePlanning.GetDistance(route.Points, false, EnumHelper.UnitType.Auto);
                        window.dgPosList.ItemsSource = route.Points;
                    } else if (shapeType == EnumHelper.ShapeLayer.Polygon || shapeType == EnumHelper.ShapeLayer.Rectangle) {
                        GMapPolygon polygon = (GMapPolygon)marker;
                        info = "位置：" + marker.Position.Lng.ToString() + "," + marker.Position.Lat.ToString();
                        info = info + "\r\n周长：" + SollaDex.GIS.Utilities.RoutePlanning.GetDistance(polygon.Points, false, EnumHelper.UnitType.Auto);
                        window.dgPosList.ItemsSource = polygon.Points;
                    }
                    window.txtProp.Text = info;
                    if (window.ShowDialog() != true) {
                        window.Close();
                        return;
                    }
                    string newName = window.sharpName.Text;
                    layer.Name = newName;
                    // Point markers display the name inside their icon, so the icon text is
                    // renamed too.
                    if (node.Rename(newName) && layer.shapeLayer == EnumHelper.ShapeLayer.Point) {
                        try {
                            if (layer.gMapMarkers != null && layer.gMapMarkers.Count > 0) {
                                ((SollaDex.GIS.CustomMarkers.MarkerIcon)layer.gMapMarkers[0].Shape).txtName.Text = newName;
                            }
                        } catch (Exception) {
                        }
                    }
                    // An indeterminate checkbox leaves the node's visibility unchanged.
                    if (window.isShow.IsChecked == true) {
                        node.IsChecked = true;
                    } else if (window.isShow.IsChecked == false) {
                        node.IsChecked = false;
                    }
                    object transparencyValue = window.GetComboxValue(window.fillTran.SelectedValue);
                    double fillOpacity = SafeDouble(transparencyValue);
                    DoubleCollection newDashArray = (window.GetComboxValue(window.lineDash.SelectedValue) as System.Windows.Shapes.Line).StrokeDashArray;
                    TextBlock thicknessBlock = window.GetComboxValue(window.lineThickness.SelectedValue) as TextBlock;
                    double newThickness = SafeDouble(thicknessBlock.Text);
                    SolidColorBrush lineBrush = window.lineColor.Fill as SolidColorBrush;
                    if (marker.Shape != null) {
                        System.Windows.Shapes.Path shape = marker.Shape as System.Windows.Shapes.Path;
                        shape.StrokeThickness = newThickness;
                        shape.Stroke = lineBrush;
                        shape.StrokeDashArray = newDashArray;
                        SolidColorBrush newFill = new SolidColorBrush { Color = ((SolidColorBrush)window.fillColor.Fill).Color };
                        // An unchecked fill keeps the colour but sets opacity to 0.
                        newFill.Opacity = window.cbShowFillColor.IsChecked == true ? fillOpacity : 0d;
                        shape.Fill = newFill;
                        marker.Shape = shape;
                    }
                }
            } catch (Exception) {
            }
        }
        
        private void MenuItem_ReName_Click(object sender, RoutedEventArgs e) {
            TreeViewNode treeViewNode = tvMenu.SelectedItem as TreeViewNode;
            if (treeViewNode != null) {
                ReNameWindow window = new ReNameWindow();
                window.txtName.Focus();
                if (window.ShowDialog() != true) {
                    window.Close();
                    return;
                }
                string newName = window.Name;
                if (treeViewNode.Rename(newName)) {
                    LayerManager layer = MH.layerManagers.Where(o => o.TreeViewNode.Equals(treeViewNode)).FirstOrDefault();
                    if (layer != null) {
                        layer.Name = newName;
                        if (layer.shapeLayer == EnumHelper.ShapeLayer.Point) {
                            try {
                                if (layer.gMapMarkers != null && layer.gMapMarkers.Count > 0) {
                                    ((SollaDex.GIS.CustomMarkers.MarkerIcon)layer.gMapMarkers[0].Shape).txtName.Text = newName;
                                }
                            } catch (Exception) {
                            }
                        }
                    }
                } else {
                    SollaDex.UI.Control.MyMessageBox.Show("修改名称失败", "提示");
                }
            }
        }
        
        /// <summary>
        /// Deletes depth-first. The loop relies on DeleteNode removing each child from its parent's
        /// ChildNode; otherwise it never ends.
        /// </summary>
        private void DelNode(TreeViewNode treeViewNode) {
            try {
                if (treeViewNode.ChildNode.Count > 0) {
                    while (treeViewNode.ChildNode.Count != 0) {
                        DelNode(treeViewNode.ChildNode.FirstOrDefault());
                    }
                } else {
                    LayerManager layer = MH.layerManagers.Where(o => o.TreeViewNode.Equals(treeViewNode)).FirstOrDefault();
                    if (layer != null && layer.gMapMarkers != null) {
                        // Markers are removed through MarkerHelper and also straight from the map,
                        // and the layer record is then dropped.
                        MH.RemoveMarkerByName(layer.Id);
                        foreach (GMapMarker marker in layer.gMapMarkers) {
                            if (MainMap.Markers.Contains(marker)) {
                                MainMap.Markers.Remove(marker);
                            }
                        }
                    }
                    MH.layerManagers.RemoveAll(o => o.TreeViewNode.Equals(treeViewNode));
                }
                treeViewNode.DeleteNode();
            } catch (Exception ex) {
                Console.WriteLine("-----删除菜单节点出错：-------" + ex.Message);
            }
        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            RightSlide.Visibility = Visibility.Collapsed;
        }
        
        private void btnCreateFlight_Click(object sender, RoutedEventArgs e) {
            CreateLine();
        }
        
        /// <summary>
        /// Reads other\tools\cameras.xml relative to the working directory. A missing element or a
        /// number that does not parse under the current culture throws.
        /// </summary>
        private void loadCboModel() {
            RightSlide.Visibility = Visibility.Collapsed;
            List<CameraModel> cameras = new List<CameraModel>();
            foreach (XElement element in XDocument.Load("other\\tools\\cameras.xml").Root.Elements("Camera")) {
                CameraModel camera = new CameraModel();
                camera.Name = element.Attribute("name").Value;
                camera.Width = int.Parse(element.Element("width").Value);
                camera.Height = int.Parse(element.Element("height").Value);
                camera.UnitSize = double.Parse(element.Element("unitsize").Value);
                camera.FocusLength = double.Parse(element.Element("focuslength").Value);
                cameras.Add(camera);
            }
            // Several series share one camera entry. A name absent from the file yields null, and
            // selecting that series leaves the fields unchanged.
            Func<string, CameraModel> findCamera = name => cameras.Where(o => o.Name == name).FirstOrDefault();
            List<CameraSeries> series = new List<CameraSeries>();
            series.Add(new CameraSeries { Name = (string)FindResource("share101S"), cameraModel = findCamera("Share100S") });
            series.Add(new CameraSeries { Name = (string)FindResource("share102S"), cameraModel = findCamera("Share100S") });
            series.Add(new CameraSeries { Name = (string)FindResource("share202S"), cameraModel = findCamera("Share202S") });
            series.Add(new CameraSeries { Name = (string)FindResource("share303S"), cameraModel = findCamera("SONY A7R4") });
            series.Add(new CameraSeries { Name = (string)FindResource("share4200"), cameraModel = findCamera("Share202S") });
            series.Add(new CameraSeries { Name = (string)FindResource("share6100"), cameraModel = findCamera("SONY A7R4") });
            series.Add(new CameraSeries { Name = (string)FindResource("DJIP1"), cameraModel = findCamera("BRIREREL P1") });
            series.Add(new CameraSeries { Name = (string)FindResource("shareQX1"), cameraModel = findCamera("Share100S") });
            series.Add(new CameraSeries { Name = "PSDK 102S V3", cameraModel = findCamera("S2600") });
            series.Add(new CameraSeries { Name = "SHARE 102S SDK", cameraModel = findCamera("S2600") });
            series.Add(new CameraSeries { Name = "SHARE 100M PRO", cameraModel = findCamera("Share100M") });
            cboModel.ItemsSource = series;
            txtPixelWidth.TextChanged += TextChanged;
            txtPixelHeight.TextChanged += TextChanged;
            txtHeadOverlap.TextChanged += TextChanged;
            txtSideOverlap.TextChanged += TextChanged;
            txtAvgAlt.TextChanged += TextChanged;
            txtHighAlt.TextChanged += TextChanged;
            txtLowAlt.TextChanged += TextChanged;
            txtSpeed.TextChanged += TextChanged;
            // A sensor change keeps the resolution fixed and recomputes the flight height from it
            // before Calc.
            txtUnitSize.TextChanged += TextBox_Changed;
            txtFocalLength.TextChanged += TextBox_Changed;
            // Resolution and height are two views of one value. Each handler detaches the other
            // while writing to avoid endless mutual updates.
            txtResolution.TextChanged += TxtResolution_Changed;
            txtFlightHight.TextChanged += TxtFlightHight_Changed;
            if (cboModel.Items.Count > 0) {
                cboModel.SelectedIndex = 0;
            }
        }
        
        private void TextChanged(object sender, TextChangedEventArgs e) {
            Calc();
        }
        
        private void TextBox_Changed(object sender, TextChangedEventArgs e) {
            TxtResolution_Changed(null, null);
            Calc();
        }
        
        /// <summary>
        /// Sensor size in mm is pixels times pixel size in µm divided by 1000, so 6000 × 3.76 gives
        /// 22.56. The "#.00" format drops the leading zero, so 0.5 shows as ".50".
        /// </summary>
        private void txtPixel_TextChanged(object sender, TextChangedEventArgs e) {
            int width, height;
            double size;
            if (int.TryParse(txtPixelWidth.Text, out width) && int.TryParse(txtPixelHeight.Text, out height) && double.TryParse(txtUnitSize.Text, out size)) {
                txtUnitWidth.Text = (width * size / 1000d).ToString("#.00");
                txtUnitHeight.Text = (height * size / 1000d).ToString("#.00");
            }
        }
        
        /// <summary>
        /// Height = GSD × f / pixel size, with mm, µm and cm converted to metres. With f 35 mm,
        /// pixel 3.76 µm and GSD 2 cm, the result is 186.2 m.
        /// </summary>
        private void TxtResolution_Changed(object sender, TextChangedEventArgs e) {
            double focal, pixelSize, gsd;
            if (!double.TryParse(txtFocalLength.Text, out focal) || !double.TryParse(txtUnitSize.Text, out pixelSize) || !double.TryParse(txtResolution.Text, out gsd)) {
                return;
            }
            if (focal <= 0d || pixelSize <= 0d || gsd <= 0d) {
                return;
            }
            focal /= 1000d;
            pixelSize /= 1e+06;
            gsd /= 100d;
            double height = gsd * focal / pixelSize;
            txtFlightHight.TextChanged -= TxtFlightHight_Changed;
            txtFlightHight.Text = height.ToString("0.0");
            txtFlightHight.TextChanged += TxtFlightHight_Changed;
            Calc();
        }
        
        /// <summary>
        /// The inverse of the above: 100 m with the same camera gives 1.07 cm.
        /// </summary>
        private void TxtFlightHight_Changed(object sender, TextChangedEventArgs e) {
            double focal, pixelSize, height;
            if (!double.TryParse(txtFocalLength.Text, out focal) || !double.TryParse(txtUnitSize.Text, out pixelSize) || !double.TryParse(txtFlightHight.Text, out height)) {
                return;
            }
            if (focal <= 0d || pixelSize <= 0d || height <= 0d) {
                return;
            }
            focal /= 1000d;
            pixelSize /= 1e+06;
            double gsd = height * pixelSize / focal;
            gsd *= 100d;
            txtResolution.TextChanged -= TxtResolution_Changed;
            txtResolution.Text = gsd.ToString("0.00");
            txtResolution.TextChanged += TxtResolution_Changed;
            Calc();
        }
        
        private void cboModel_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            CameraSeries selected = cboModel.SelectedItem as CameraSeries;
            if (selected == null) {
                return;
            }
            CameraModel camera = selected.cameraModel;
            if (camera == null) {
                return;
            }
            txtPixelWidth.Text = camera.Width.ToString();
            txtPixelHeight.Text = camera.Height.ToString();
            txtUnitSize.Text = camera.UnitSize.ToString();
            txtFocalLength.Text = camera.FocusLength.ToString();
        }
        
        /// <summary>
        /// Index 0 means m/s and index 1 means km/h.
        /// </summary>
        private void cmbSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cmbSpeed.SelectedIndex == 0) {
                isSecond = true;
            } else if (cmbSpeed.SelectedIndex == 1) {
                isSecond = false;
            }
            Calc();
        }
        
        /// <summary>
        /// Blocks typed characters other than digits, dot and minus. Pasted text and repeated dots
        /// still get through, and TryParse rejects them later.
        /// </summary>
        private void TextBlock_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        
        /// <summary>
        /// Any unparsable or non-positive core input aborts the calculation and leaves the previous
        /// outputs on screen. Inputs are in mm, µm, cm, %, m and either km/h or m/s.
        /// </summary>
        private void Calc() {
            if (!double.TryParse(txtFocalLength.Text, out focalLength)
                || !double.TryParse(txtUnitSize.Text, out unitSize)
                || !double.TryParse(txtResolution.Text, out resolution)
                || !double.TryParse(txtAvgAlt.Text, out avgAlt)
                || !double.TryParse(txtHighAlt.Text, out highAlt)
                || !double.TryParse(txtLowAlt.Text, out lowAlt)
                || !double.TryParse(txtSpeed.Text, out flightSpeed)
                || !double.TryParse(txtHeadOverlap.Text, out headOverlap)
                || !double.TryParse(txtSideOverlap.Text, out sideOverlap)
                || !double.TryParse(txtUnitWidth.Text, out unitWidth)
                || !double.TryParse(txtUnitHeight.Text, out unitHeight)
                || !double.TryParse(txtPixelWidth.Text, out pixelWidth)
                || !double.TryParse(txtPixelHeight.Text, out pixelHeight)) {
                return;
            }
            if (focalLength <= 0d || unitSize <= 0d || resolution <= 0d || unitWidth <= 0d || unitHeight <= 0d || pixelHeight <= 0d || pixelWidth <= 0d) {
                return;
            }
            focalLength /= 1000d;
            resolution /= 100d;
            headOverlap /= 100d;
            sideOverlap /= 100d;
            unitWidth /= 1000d;
            unitHeight /= 1000d;
            unitSize /= 1e+06;
            area *= 1e+06;
            relativeHeight = resolution * focalLength / unitSize;
            // The absolute height is the relative height above the average ground elevation.
            absoluteHeight = relativeHeight + avgAlt;
            txtRltAlt.Text = relativeHeight.ToString("0.0");
            txtAbsAlt.Text = absoluteHeight.ToString("0.0");
            // GSD over high ground uses the distance shortened by (highAlt − avgAlt). With H
            // 186.2, avg 50 and high 100, it gives 1.5 cm.
            highResolution = unitSize * (relativeHeight - highAlt + avgAlt) / focalLength * 100d;
            txtHighResolution.Text = highResolution.ToString("0.0");
            lowResolution = unitSize * (relativeHeight - lowAlt + avgAlt) / focalLength * 100d;
            txtLowResolution.Text = lowResolution.ToString("0.0");
            singleImageWidth = pixelWidth * resolution;
            txtSingleImageWidth.Text = singleImageWidth.ToString("0.0");
            singleImageHeight = pixelHeight * resolution;
            txtSingleImageHeight.Text = singleImageHeight.ToString("0.0");
            singleImageArea = singleImageWidth * singleImageHeight;
            txtSingleImageArea.Text = singleImageArea.ToString("0.0");
            // Scale denominator H / f. For example, 186.2 / 0.035 gives 5319.
            scale = relativeHeight / focalLength;
            txtScale.Text = scale.ToString("0");
            // Along-track footprint times (1 − overlap). A 15 mm sensor at 186.2 m with 80%
            // overlap gives 16.0 m.
            baseLine = unitHeight * relativeHeight / focalLength * (1d - headOverlap);
            txtBaseLine.Text = baseLine.ToString("0.0");
            if (!isSecond) {
                // Converts km/h to m/s, so 36 becomes 10.
                flightSpeed = flightSpeed * 1000d / 3600d;
            }
            // Seconds between shots. A speed of 0 yields infinity rather than an exception.
            photoGap = baseLine / flightSpeed;
            txtPhotoGap.Text = photoGap.ToString("0.0");
            // The same as the base line, but across track with sensor width and side overlap.
            lineInterval = unitWidth * relativeHeight / focalLength * (1d - sideOverlap);
            txtLineInterval.Text = lineInterval.ToString("0.0");
            // An overlap of 80% gives 60.0.
            interval = (2d * headOverlap - 1d) * 100d;
            txtIntervalHeadOverlap.Text = interval.ToString("0.0");
            // The guard keeps the denominator positive, and displayed overlaps are clamped at 0.
            // With H 186.2, 80%, avg 50 and high 100, the result is 72.7%.
            if (absoluteHeight - highAlt > 0d) {
                highHeadOverlap = (relativeHeight * headOverlap - highAlt + avgAlt) / (absoluteHeight - highAlt) * 100d;
                txtHighHeadOverlap.Text = (highHeadOverlap > 0d ? highHeadOverlap : 0d).ToString("0.0");
                highSideOverlap = (relativeHeight * sideOverlap - highAlt + avgAlt) / (absoluteHeight - highAlt) * 100d;
                txtHighSideOverlap.Text = (highSideOverlap > 0d ? highSideOverlap : 0d).ToString("0.0");
            } else {
                txtHighHeadOverlap.Text = "0.0";
                txtHighSideOverlap.Text = "0.0";
            }
            if (absoluteHeight - lowAlt > 0d) {
                lowHeadOverlap = (relativeHeight * headOverlap - lowAlt + avgAlt) / (absoluteHeight - lowAlt) * 100d;
                txtLowHeadOverlap.Text = (lowHeadOverlap > 0d ? lowHeadOverlap : 0d).ToString("0.0");
                lowSideOverlap = (relativeHeight * sideOverlap - lowAlt + avgAlt) / (absoluteHeight - lowAlt) * 100d;
                txtLowSideOverlap.Text = (lowSideOverlap > 0d ? lowSideOverlap : 0d).ToString("0.0");
            } else {
                txtLowHeadOverlap.Text = "0.0";
                txtLowSideOverlap.Text = "0.0";
            }
        }
        
        /// <summary>
        /// Discards the vertices of the shape in progress.
        /// </summary>
        private void CleanDeawing() {
            MH.isDrawing = false;
            MH.drawingList.Clear();
        }
        
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (item != null) {
                // Focusing the item selects it before the menu opens, so SetContextMenu sees the
                // clicked node.
                item.Focus();
                e.Handled = true;
            }
        }
        
        private void TvMenu_PrevMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            SetContextMenu();
        }
        
        /// <summary>
        /// Matches the exact type only, not subclasses. Returns null when no ancestor matches.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source) {
            while (source != null && source.GetType() != typeof(T)) {
                source = VisualTreeHelper.GetParent(source);
            }
            return source;
        }
        
        private void sliRoNum_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            txtRoNum.Text = e.NewValue.ToString();
        }
        
        private void sliSpaceNum_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
        }
        
        private void txtSpaceNum_TextChanged(object sender, TextChangedEventArgs e) {
            if (txtLineInterval != null && !string.IsNullOrWhiteSpace(txtLineInterval.Text)) {
                int spacing;
                int.TryParse(txtLineInterval.Text.Trim(), out spacing);
            }
        }
        
        /// <summary>
        /// Pushes a typed angle to the slider, and the slider writes the text back. The loop stops
        /// because setting an unchanged value raises no further change.
        /// </summary>
        private void txtRoNum_TextChanged(object sender, TextChangedEventArgs e) {
            int angle;
            if (txtRoNum != null && !string.IsNullOrWhiteSpace(txtRoNum.Text) && int.TryParse(txtRoNum.Text.Trim(), out angle) && sliRoNum != null) {
                sliRoNum.Value = angle;
            }
        }
        
        /// <summary>
        /// Returns 0 for null, blank or non-integer input.
        /// </summary>
        private int ToInt(object obj) {
            try {
                int value;
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()) && int.TryParse(obj.ToString(), out value)) {
                    return value;
                }
            } catch (Exception) {
            }
            return 0;
        }
        
        /// <summary>
        /// Returns 0 for null or unparsable input. Parsing uses the current culture.
        /// </summary>
        private double SafeDouble(object obj) {
            if (obj == null) {
                return 0d;
            }
            double value;
            if (double.TryParse(obj.ToString(), out value)) {
                return value;
            }
            return 0d;
        }
        
        /// <summary>
        /// Menu state is refreshed each time the menu becomes visible.
        /// </summary>
        private void TvRightMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((sender as ContextMenu).IsOpen) {
                SetContextMenu();
            }
        }
        
    }
}

#pragma warning restore 1591
