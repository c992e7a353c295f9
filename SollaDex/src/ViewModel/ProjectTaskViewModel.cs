/*
 * Keeps the state behind the project panel's two trees and three statistics tables, and turns tree
 * commands into map operations. The constructor adds fixed root nodes to SurveyAreaData and
 * ControlPointData. FindNodeById finds an id by searching two levels below one of those roots, so
 * nearly every command starts with it. Drawing commands hide both side panels and give the shared
 * map control a "Kind_id" tag; ApplyPoints splits a tag of that form, stores the points on the
 * node and, for a positive area, has LoadStatisticData rebuild the tables. Import commands parse a
 * POS text file into downward camera positions and build a polygon or route from them, while
 * remove commands detach nodes and erase the map shapes tagged with their ids.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SollaDex.KML;
using SollaDex.Model;
using SollaDex.Model.Mvvm;
using SollaDex.POS;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.ProjectManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.GIS.Source;
using GMap.NET;
using SollaDex.Device;

namespace SollaDex.ViewModel
{
    /// <summary>
    /// View model for project management. Collections are created with the instance. Each command
    /// is created lazily on the first read of its property, and every later read returns that same
    /// cached command object.
    /// </summary>
    public class ProjectTaskViewModel : ViewModelBase
    {
        // 统计数据
        public ObservableCollection<DateStatisticsModel> DateStatisticsData { get; set; } = new ObservableCollection<DateStatisticsModel>();
        /// <summary>
        /// The three statistics tables get one row per planned polygon, keyed by RegionId.
        /// LoadStatisticData fills all three, and RemoveStatisticData drops matching rows from
        /// each.
        /// </summary>
        public ObservableCollection<PeopleStatisticsModel> PeopleStatisticsData { get; set; } = new ObservableCollection<PeopleStatisticsModel>();
        public ObservableCollection<DeviceStatisticsModel> DeviceStatisticsData { get; set; } = new ObservableCollection<DeviceStatisticsModel>();

        // 测区、像控点数据
        public ObservableCollection<SurveyAreaTreeNodeModel> SurveyAreaData { get; set; } = new ObservableCollection<SurveyAreaTreeNodeModel>();
        /// <summary>
        /// Tree for control points. Like SurveyAreaData, it holds two fixed roots, and only their
        /// children and grandchildren are searched.
        /// </summary>
        public ObservableCollection<SurveyAreaTreeNodeModel> ControlPointData { get; set; } = new ObservableCollection<SurveyAreaTreeNodeModel>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public ProjectTaskViewModel()
        {
            // Order matters: FindNodeById and LoadStatisticData address these roots by index, 0
            // for the planned survey areas and 1 for the flown areas.
            SurveyAreaData.Add(new SurveyAreaTreeNodeModel()
            {
                DisplayName = "测区",
                NodeType = NodeTypeEnum.Root1,
                ParentId = "-1",
                Id = NodeId.FlightArea
            });
            // The roots themselves are never returned by FindNodeById, which looks only at their
            // children and grandchildren, so the "-1" parent and the root ids are never matched by
            // a lookup.
            SurveyAreaData.Add(new SurveyAreaTreeNodeModel()
            {
                DisplayName = "已飞测区域",
                NodeType = NodeTypeEnum.Root2,
                ParentId = "-1",
                Id = NodeId.FlightAreaFinished
            });

            // Index 0 is the preset control point root and index 1 the placed one; FindNodeById
            // types 1 and 3 depend on this order.
            ControlPointData.Add(new SurveyAreaTreeNodeModel()
            {
                DisplayName = "预设像控点",
                NodeType = NodeTypeEnum.Root1,
                Id = NodeId.ControlPointPreSet,
                ParentId = "-1",
            });
            // Same layout as the survey roots, with the Root1 and Root2 node types matching the
            // index each root takes in its collection.
            ControlPointData.Add(new SurveyAreaTreeNodeModel()
            {
                DisplayName = "已布置像控点",
                Id = NodeId.ControlPointHasSet,
                ParentId = "-1",
                NodeType = NodeTypeEnum.Root2
            });
        }

        /// <summary>
        /// Backing field for the right panel. default(Visibility) is Visible, so both panels start
        /// shown until a draw command collapses them.
        /// </summary>
        private Visibility rightVisibility;
        public Visibility RightVisibility
        {
            get
            {
                return rightVisibility;
            }
            set
            {
                rightVisibility = value;
                // Raised on every assignment, including when the value does not change, so each
                // draw command and FinishDrawShape always notify the binding.
                RaisePropertyChanged("RightVisibility");
            }
        }

        /// <summary>
        /// Backing field named as it stands; its setter raises the notification under the property
        /// name LeftVisibility, which is the name bindings see.
        /// </summary>
        private Visibility leftVisibilty;
        public Visibility LeftVisibility
        {
            get
            {
                return leftVisibilty;
            }
            set
            {
                leftVisibilty = value;
                RaisePropertyChanged("LeftVisibility");
            }
        }

        /// <summary>
        /// 完成绘制形状，以及关闭遮罩
        /// </summary>
        public void FinishDrawShape()
        {
            // Restores both panels after the Collapsed state set by DrawPolygonCommand,
            // DrawControlPointCommand and DrawPolylineCommand. It changes no tree node, statistics
            // row or map shape.
            LeftVisibility = Visibility.Visible;
            RightVisibility = Visibility.Visible;
        }

        /// <summary>
        /// 移除统计数据，在删除区域、测区的时候调用
        /// </summary>
        /// <param name="regionId"></param>
        public void RemoveStatisticData(string regionId)
        {
            // Each table loses at most its first row whose RegionId matches. When a table has no
            // such row, it is left as it is.
            var date = this.DateStatisticsData.Where(s => s.RegionId == regionId).FirstOrDefault();
            var people = this.PeopleStatisticsData.Where(s => s.RegionId == regionId).FirstOrDefault();
            var device = this.DeviceStatisticsData.Where(s => s.RegionId == regionId).FirstOrDefault();
            // All three lookups run before any removal, and the tables are handled independently,
            // so a row missing from one table does not stop removal from the others.
            if(date != null)
            {
                this.DateStatisticsData.Remove(date);
            }
            if(people != null)
            {
                this.PeopleStatisticsData.Remove(people);
            }
            if(device != null)
            {
                this.DeviceStatisticsData.Remove(device);
            }
        }

        /// <summary>
        /// 加载统计数据
        /// </summary>
        public void LoadStatisticData()
        {
            // Rebuilds all three tables from the tree each time, so rows never accumulate or
            // duplicate across calls.
            DateStatisticsData.Clear();
            PeopleStatisticsData.Clear();
            DeviceStatisticsData.Clear();
            // One planned polygon yields one row in each list, and all three rows share RegionId,
            // RegionName, Area, Date, EffectiveArea and RegionFinishedId. For example, two
            // polygons under one survey area give two rows per table.
            List<DateStatisticsModel> listDate = new List<DateStatisticsModel>();
            List<PeopleStatisticsModel> listPeople = new List<PeopleStatisticsModel>();
            List<DeviceStatisticsModel> listDevice = new List<DeviceStatisticsModel>();
            // Walks survey areas under root 0 and their direct children; only FlightAreaPolygon
            // children produce rows, so polylines never appear in the statistics.
            foreach (var item in this.SurveyAreaData[0].Children)
            {
                // Only the direct children of each survey area are visited; nodes nested deeper
                // under a polygon are not read.
                foreach (var child in item.Children)
                {
                    // The matching flown area is looked up under root 1 by the polygon's
                    // RelatedSurveyAreaId. If none is found the result is null and reading its
                    // RawArea throws, so every polygon is expected to have a flown counterpart.
                    var regionFinished = FindNodeById(child.RelatedSurveyAreaId, 2);
                    // The flown lookup above runs for every child before this type check,
                    // polylines included.
                    if(child.NodeType == NodeTypeEnum.FlightAreaPolygon)
                    {
                        // Area is the planned polygon's RawArea, and EffectiveArea is the RawArea
                        // of the flown node whose Id equals the polygon's RelatedSurveyAreaId. For
                        // example, a planned RawArea of 120 and a flown RawArea of 100 give a row
                        // with Area 120 and EffectiveArea 100.
                        listDate.Add(new DateStatisticsModel()
                        {
                            Area = child.RawArea,
                            Date = child.OperateTime,
                            EffectiveArea = regionFinished.RawArea,
                            RegionFinishedId = regionFinished.Id,
                            RegionName = child.DisplayName,
                            RegionId = child.Id
                        });
                        // Same values as the date row, plus the polygon's OperateWorker as Name.
                        listPeople.Add(new PeopleStatisticsModel()
                        {
                            Area = child.RawArea,
                            Date = child.OperateTime,
                            Name = child.OperateWorker,
                            EffectiveArea = regionFinished.RawArea,
                            RegionFinishedId = regionFinished.Id,
                            RegionName = child.DisplayName,
                            RegionId = child.Id
                        });
                        // Same values again, plus DeviceSn, which is taken from the planned
                        // polygon node, not from the flown area.
                        listDevice.Add(new DeviceStatisticsModel()
                        {
                            Area = child.RawArea,
                            Date = child.OperateTime,
                            DeviceSn = child.DeviceSn,
                            EffectiveArea = regionFinished.RawArea,
                            RegionFinishedId = regionFinished.Id,
                            RegionName = child.DisplayName,
                            RegionId = child.Id
                        });
                    }
                }
            }
            // Items are gathered in lists first and added only after the whole tree is walked, so
            // a failure during the walk leaves the tables empty rather than partly filled.
            listDate.ForEach(x => DateStatisticsData.Add(x));
            // ObservableCollection raises CollectionChanged for each Add, so bound views receive
            // the rows one at a time.
            listPeople.ForEach(x => PeopleStatisticsData.Add(x));
            listDevice.ForEach(x => DeviceStatisticsData.Add(x));
       
        }

        /// <summary>
        /// 应用坐标点
        /// </summary>
        /// <param name="tag">地图框选区标识：Type_id</param>
        /// <param name="points"></param>
        public void ApplyPoints(string tag, List<PointLatLng> points, double area = 0)
        {
            // The tag is expected in the "Kind_id" form that the draw commands build with
            // String.Format. A tag with no underscore, or with more than one, splits into a length
            // other than 2, and the call then does nothing. For example, "Polygon_a1" gives kind
            // Polygon and id a1, while "Polygon_a_1" is ignored.
            var arr = tag.Split('_');
            if (arr.Length == 2)
            {
                string id = arr[1];
                // Enum.Parse throws ArgumentException when the first part is not a ShapeEnum
                // member name, so an unknown kind stops the call before any node is changed.
                var makerType = Enum.Parse(typeof(ShapeEnum), arr[0]);
                // The id is looked up under survey areas, then control points, then flown areas,
                // because the same callback serves every kind of drawn shape. If none matches,
                // node is null and the next line throws.
                SurveyAreaTreeNodeModel node = FindNodeById(id);
                if (node == null)
                {
                    node = FindNodeById(id, 1);
                }
                if (node == null)
                {
                    node = FindNodeById(id, 2);
                }
                // Existing points are kept; only an empty or missing PositionData is replaced by
                // the drawn points.
                if (node.PositionData == null || node.PositionData.Count == 0)
                {
                    node.PositionData = points;
                }
                // HasDrawShape is set even when existing points were kept, so after this
                // DrawPolygonCommand shows its message instead of drawing the node again.
                node.HasDrawShape = true;

                // 统计数据
                node.RawArea = area;
                // Statistics are rebuilt only for a positive area. A zero area still resets
                // RawArea but leaves the tables unchanged until the next rebuild.
                if (area > 0)
                {
                    LoadStatisticData();
                }
            }

        }

        /// <summary>
        /// Cached command for importing a polygon from a POS file.
        /// </summary>
        private ICommand drawPolygonFromPosCommand;
        public ICommand DrawPolygonFromPosCommand
        {
            get
            {
                // The command parameter becomes the id through ToString, so any object whose text
                // is the node id will work; a null parameter does nothing.
                return drawPolygonFromPosCommand ?? (drawPolygonFromPosCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // The node is looked up among flown areas; the duplicate check is skipped
                        // when it is not found.
                        var node = FindNodeById(id, 2);
                        if (node != null && node.HasDrawShape == true)
                        {
                            MyMessageBox.Show("已经导入数据", "提示");
                            return;
                        }
                        // This is the WinForms dialog, so ShowDialog returns a DialogResult, and
                        // both OK and Yes count as acceptance.
                        System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                        fileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                        var res = fileDialog.ShowDialog();
                        if (res == System.Windows.Forms.DialogResult.OK || res == System.Windows.Forms.DialogResult.Yes)
                        {
                            string fileName = fileDialog.FileName;
                            // Any file not ending in .txt is silently ignored, even though the
                            // dialog allows all files.
                            if (Path.GetExtension(fileName).Equals(".txt", StringComparison.OrdinalIgnoreCase))
                            {
                                POSFileParser fileParser = new POSFileParser();
                                // ParseFile must run before GetAllPOS, which reads the positions
                                // the parser has just loaded; parsing runs synchronously on the
                                // calling thread.
                                fileParser.ParseFile(fileName);
                                // Only downward-facing camera positions are used to build the
                                // outline.
                                var allList = fileParser.GetAllPOS().Where(x => x.Direction == CameraDirection.Down).ToList();
                                KMLRegion kmlRegion = new KMLRegion();
                                string polygonName;
                                // When CreateByPOS returns false, nothing is drawn and the node is
                                // not changed.
                                if (kmlRegion.CreateByPOS(allList, out polygonName))
                                {
                                    // Only the first polygon produced from the positions is drawn;
                                    // any further polygons are ignored.
                                    var first = kmlRegion.Polygons[0];
                                    List<PointLatLng> points = new List<PointLatLng>();
                                    foreach (var temp in first)
                                    {
                                        // PointLatLng takes latitude first. Latitude and Longitude
                                        // are nullable, and reading .Value throws
                                        // InvalidOperationException for a vertex that lacks either
                                        // one.
                                        points.Add(new PointLatLng(temp.Latitude.Value, temp.Longitude.Value));
                                    }
                                    // node is null here when the id was not a flown area, and this
                                    // line then throws.
                                    node.HasDrawShape = true;
                                    // The map tag uses the same "Polygon_id" form that ApplyPoints
                                    // later splits, so the format must match on both sides.
                                    ShareMapHelper.Instance.MapControl.AddPolygonFromPos(String.Format("{0}_{1}", ShapeEnum.Polygon, id), points);
                                }

                            }

                        }
                    }
                }));
            }
        }

        // 绘制面状区
        private ICommand drawPolygonCommand;
        /// <summary>
        /// Starts interactive polygon drawing for a planned node. The tag set below carries the
        /// node id in the "Kind_id" form that ApplyPoints splits.
        /// </summary>
        public ICommand DrawPolygonCommand
        {
            get
            {
                return drawPolygonCommand ?? (drawPolygonCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Searches planned survey areas only; an id not found there gives null and
                        // the next line throws.
                        var node = FindNodeById(id);
                        // HasDrawShape becomes true once ApplyPoints has stored a shape for the
                        // node, so a node that already has a shape only gets the message box.
                        if (node.HasDrawShape)
                        {
                            MyMessageBox.Show("已经绘制形状", "提示");
                            return;
                        }
                        // Both side panels are hidden while drawing; FinishDrawShape makes them
                        // visible again.
                        LeftVisibility = Visibility.Collapsed;
                        RightVisibility = Visibility.Collapsed;
                        ShareMapHelper.Instance.MapControl.SetCurrentTag(String.Format("{0}_{1}", ShapeEnum.Polygon, id));
                        // 3 selects polygon drawing in the map control, 4 marker placement and 2
                        // route drawing, as used by the commands in this class.
                        ShareMapHelper.Instance.MapControl.StartOperation(3);
                    }
                }));
            }
        }

        private ICommand drawPolylineFromPosFile;

        /// <summary>
        /// Imports a route for a flown-area node from a POS file. Unlike the polygon import, it
        /// also stores the kept points in PositionData.
        /// </summary>
        public ICommand DrawPolylineFromPosFile
        {
            get
            {
                return drawPolylineFromPosFile ?? (drawPolylineFromPosFile = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        var node = FindNodeById(id, 2);
                        if (node != null && node.HasDrawShape == true)
                        {
                            MyMessageBox.Show("已经导入数据", "提示");
                            return;
                        }
                        System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                        fileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                        var res = fileDialog.ShowDialog();
                        if (res == System.Windows.Forms.DialogResult.OK || res == System.Windows.Forms.DialogResult.Yes)
                        {
                            string fileName = fileDialog.FileName;
                            if (Path.GetExtension(fileName).Equals(".txt", StringComparison.OrdinalIgnoreCase))
                            {
                                POSFileParser fileParser = new POSFileParser();
                                fileParser.ParseFile(fileName);
                                // Same downward-facing filter as the polygon import, so both
                                // imports read the same subset of positions.
                                var allList = fileParser.GetAllPOS().Where(x => x.Direction == CameraDirection.Down).ToList();
                                List<PointLatLng> dirPointList = new List<PointLatLng>();
                                // dirPointLat starts at 0,0. Because only positive coordinates are
                                // kept, the first kept point can never be equal to it.
                                PointLatLng dirPointLat = new PointLatLng();
                                // Builds the route from positive coordinates only. A point equal
                                // to the previous record is skipped, so consecutive duplicates
                                // collapse to one vertex; for example positions A, A, B give the
                                // route A, B.
                                foreach (var temp in allList)
                                {
                                    // Records with a zero, negative or missing coordinate are
                                    // dropped. A null Latitude or Longitude makes the lifted
                                    // comparison false.
                                    if (temp.Latitude > 0 && temp.Longitude > 0)
                                    {
                                        // 与前一个点暂不添加
                                        if (dirPointLat.Lng == temp.Longitude && dirPointLat.Lat == temp.Latitude)
                                        {
                                            continue;
                                        }

                                        dirPointList.Add(new PointLatLng(temp.Latitude.Value, temp.Longitude.Value));
                                    }
                                    // The previous point is updated even for rejected records, so
                                    // a duplicate that follows a rejected point with the same
                                    // coordinates is skipped as well.
                                    dirPointLat.Lat = temp.Latitude.GetValueOrDefault();
                                    dirPointLat.Lng = temp.Longitude.GetValueOrDefault();
                                }

                                // PositionData is replaced even with an empty list, but the shape
                                // is marked as drawn only when at least one point was kept. node
                                // is null here when the id was not a flown area.
                                node.PositionData = dirPointList;
                                if(dirPointList.Count > 0){
                                    node.HasDrawShape = true;
                                }
                                // The route is added to the map even when no point was kept, under
                                // the "Route_id" tag that RemovePolylineFinishedCommand also
                                // builds.
                                ShareMapHelper.Instance.MapControl.AddRouteFromPos(String.Format("{0}_{1}", ShapeEnum.Route, id), dirPointList);
                            }

                        }
                    }
                }));
        }
        }

        /// <summary>
        /// Same route import as DrawPolylineFromPosFile but without a dialog and for a node among
        /// the planned survey areas; a missing node makes the assignment throw.
        /// </summary>
        private void ImportPolylineFromPos(string id, string fileName)
        {
            // fileName1 holds the same value as fileName. A file whose extension is not .txt,
            // compared without regard to case, makes the method do nothing.
            string fileName1 = fileName;
            if (Path.GetExtension(fileName1).Equals(".txt", StringComparison.OrdinalIgnoreCase))
            {
                POSFileParser fileParser = new POSFileParser();
                fileParser.ParseFile(fileName1);
                // The file is parsed before the node lookup, so it is read even when the id names
                // no planned node.
                var allList = fileParser.GetAllPOS().Where(x => x.Direction == CameraDirection.Down).ToList();


                // There is no HasDrawShape check here, so a second import replaces the earlier
                // PositionData and adds the route to the map again.
                SurveyAreaTreeNodeModel node = FindNodeById(id);



                List<PointLatLng> dirPointList = new List<PointLatLng>();
                PointLatLng dirPointLat = new PointLatLng();
                // Same point filter as the dialog-based import. For example, positions (1,2),
                // (0,0), (1,2) keep (1,2) twice: the middle record is rejected but resets the
                // previous point to 0,0, so the third is not treated as a repeat.
                foreach (var temp in allList)
                {
                    if (temp.Latitude > 0 && temp.Longitude > 0)
                    {
                        // 与前一个点暂不添加
                        if (dirPointLat.Lng == temp.Longitude && dirPointLat.Lat == temp.Latitude)
                        {
                            continue;
                        }

                        dirPointList.Add(new PointLatLng(temp.Latitude.Value, temp.Longitude.Value));
                    }
                    dirPointLat.Lat = temp.Latitude.GetValueOrDefault();
                    dirPointLat.Lng = temp.Longitude.GetValueOrDefault();
                }

                node.PositionData = dirPointList;
                // As in the dialog-based import, an empty result still replaces PositionData but
                // leaves HasDrawShape as it was.
                if (dirPointList.Count > 0)
                {
                    node.HasDrawShape = true;
                }
                ShareMapHelper.Instance.MapControl.AddRouteFromPos(String.Format("{0}_{1}", ShapeEnum.Route, id), dirPointList);
            }
        }

        private ICommand drawControlPointCommand;
        /// <summary>
        /// Starts marker placement with no node lookup and no HasDrawShape check, so any non-null
        /// id gets a "Marker_id" tag.
        /// </summary>
        public ICommand DrawControlPointCommand
        {
            get
            {
                return drawControlPointCommand ?? (drawControlPointCommand = new RelayCommand<object>((s) =>
                {
                    // The null-conditional call yields null for a null parameter, and the check
                    // below then ends the command.
                    string id = s?.ToString();
                    if (id != null)
                    {
                        LeftVisibility = Visibility.Collapsed;
                        RightVisibility = Visibility.Collapsed;
                        ShareMapHelper.Instance.MapControl.SetCurrentTag(String.Format("{0}_{1}", ShapeEnum.Marker, id));
                        ShareMapHelper.Instance.MapControl.StartOperation(4);
                    }
                }));
            }
        }

        private ICommand drawPolylineCommand;
        /// <summary>
        /// Same steps as the marker command, but with a "Route_id" tag and operation 2. No
        /// existing-shape check is made, so drawing can start again for a node that already has a
        /// route.
        /// </summary>
        public ICommand DrawPolylineCommand
        {
            get
            {
                return drawPolylineCommand ?? (drawPolylineCommand = new RelayCommand<object>((s) =>
                {
                    string id = s?.ToString();
                    if (id != null)
                    {
                        LeftVisibility = Visibility.Collapsed;
                        RightVisibility = Visibility.Collapsed;
                        ShareMapHelper.Instance.MapControl.SetCurrentTag(String.Format("{0}_{1}", ShapeEnum.Route, id));
                        ShareMapHelper.Instance.MapControl.StartOperation(2);

                    }
                }));
            }
        }

        /// <summary>
        /// 测区中选中的多边形区域，删除方法
        /// </summary>
        private ICommand removeSelectedPolygonCommand;
        /// <summary>
        /// Removes a planned polygon from the tree and the map, and also removes its linked flown
        /// area and its statistics rows.
        /// </summary>
        public ICommand RemoveSelectedPolygonCommand
        {
            get
            {
                return removeSelectedPolygonCommand ?? (removeSelectedPolygonCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Deletes a planned polygon and also its flown counterpart and statistics
                        // row. If the id is not found, model is null and reading
                        // RelatedSurveyAreaId throws.
                        var model = FindNodeById(id);
                        if (model != null)
                        {
                            // The parent is looked up in the same tree, so it must be a survey
                            // area directly under root 0.
                            var parent = FindNodeById(model.ParentId);
                            // ObservableCollection.Remove updates the bound tree. Both the Polygon
                            // and the Marker tag for this id are passed to RemoveShape.
                            parent.Children.Remove(model);
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Polygon, id));
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, id));
                        }

                        // The flown area is removed together with the polygon, so deleting the
                        // polygon always discards its flown data as well.
                        var modelFinished = FindNodeById(model.RelatedSurveyAreaId, 2);
                        if (modelFinished != null)
                        {
                            // The flown area's parent is also searched for in the flown tree, so
                            // it has to be a node found under root 1.
                            var parentFinished = FindNodeById(modelFinished.ParentId, 2);
                            parentFinished.Children.Remove(modelFinished);
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Polygon, modelFinished.Id));
                        }

                        // 统计数据
                        this.RemoveStatisticData(id);
                    }
                }));
            }
        }

        /// <summary>
        /// 预设像控点中选中的多边形区域，删除方法
        /// </summary>
        private ICommand removeSelectedControlPointCommand;
        /// <summary>
        /// Removes a preset control point and its marker.
        /// </summary>
        public ICommand RemoveSelectedControlPointCommand
        {
            get
            {
                return removeSelectedControlPointCommand ?? (removeSelectedControlPointCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Only preset control points are searched, so an id under the placed root,
                        // which FindNodeById reaches with type 3, is not found here and nothing
                        // happens.
                        var model = FindNodeById(id, 1);
                        if (model != null)
                        {
                            var parent = FindNodeById(model.ParentId, 1);
                            parent.Children.Remove(model);
                            // Only the Marker tag is removed, which is the kind
                            // DrawControlPointCommand uses for this id.
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, id));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 已飞测区中选中的航线或者多边形，删除方法
        /// </summary>
        private ICommand removePolylineFinishedCommand;
        /// <summary>
        /// Removes a node from the flown tree, whether it is a polygon or a route.
        /// </summary>
        public ICommand RemovePolylineFinishedCommand
        {
            get
            {
                return removePolylineFinishedCommand ?? (removePolylineFinishedCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // The flown tree is searched with type 2, so ids from the planned tree are
                        // not found here.
                        var model = FindNodeById(id, 2);
                        if (model != null)
                        {
                            // The cast has no effect, because FindNodeById already returns
                            // SurveyAreaTreeNodeModel.
                            var parent = FindNodeById((model as SurveyAreaTreeNodeModel).ParentId, 2);
                            parent.Children.Remove(model);
                            // All three tag forms for the id are passed to RemoveShape, since a
                            // flown node may have been drawn as a polygon, a route or a marker.
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Polygon, id));
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Route, id));
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, id));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 测区中选中的航线，删除方法
        /// </summary>
        private ICommand removeSelectedPolylineCommand;
        /// <summary>
        /// Removes a planned route from the tree and the map.
        /// </summary>
        public ICommand RemoveSelectedPolylineCommand
        {
            get
            {
                return removeSelectedPolylineCommand ?? (removeSelectedPolylineCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Only the planned tree is searched. Unlike the polygon removal, this
                        // command does not touch the flown tree or the statistics tables.
                        var model = FindNodeById(id);
                        if (model != null)
                        {
                            var parent = FindNodeById((model as SurveyAreaTreeNodeModel).ParentId);
                            parent.Children.Remove(model);
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Route, id));
                            ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, id));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 重命名测区名称
        /// </summary>
        private ICommand renameSurveyAreaCommand;
        /// <summary>
        /// Opens the rename dialog for a planned survey area.
        /// </summary>
        public ICommand RenameSurveyAreaCommand
        {
            get
            {
                return renameSurveyAreaCommand ?? (renameSurveyAreaCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        var model = FindNodeById(id);
                        if (model != null)
                        {
                            // This command only opens the modal dialog, passing it the id and the
                            // current name; it changes nothing in this class itself.
                            var window = new ModifySurveyAreaWindow()
                            {
                                WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.RenameRegion,
                                OldName = model.DisplayName,
                                CurrentObjectId = id
                            };
                            window.ShowDialog();
                        }

                    }
                }));
            }
        }

        /// <summary>
        /// 新增已飞测区中的矢量范围 图标语句
        /// </summary>
        private ICommand addPolylineFinishedCommand;
        /// <summary>
        /// Opens the dialog for adding a route under a flown-area node.
        /// </summary>
        public ICommand AddPolylineFinishedCommand
        {
            get
            {
                return addPolylineFinishedCommand ?? (addPolylineFinishedCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // No lookup is made, so the id is passed to the window whether or not a
                        // matching node exists.
                        var window = new ModifySurveyAreaWindow()
                        {
                            WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.AddRegionRoute2,
                            CurrentObjectId = id,
                        };
                        window.ShowDialog();
                    }
                }));
            }
        }

        /// <summary>
        /// 新增测区的矢量范围 图标语句
        /// </summary>
        private ICommand addPolyline;
        /// <summary>
        /// Opens the dialog for adding a route under a planned node.
        /// </summary>
        public ICommand AddPolyline
        {
            get
            {
                return addPolyline ?? (addPolyline = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Same as AddPolylineFinishedCommand except for the window type,
                        // AddRegionRoute1 instead of AddRegionRoute2.
                        var window = new ModifySurveyAreaWindow()
                        {
                            WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.AddRegionRoute1,
                            CurrentObjectId = id
                        };
                        window.ShowDialog();
                    }
                }));
            }
        }

        /// <summary>
        /// 重命名已飞测区中的矢量范围
        /// </summary>
        private ICommand renamePolylineFinishedCommand;
        /// <summary>
        /// Opens the rename dialog for a node in the flown tree.
        /// </summary>
        public ICommand RenamePolylineFinishedCommand
        {
            get
            {
                return renamePolylineFinishedCommand ?? (renamePolylineFinishedCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // The node must be found in the flown tree before the dialog opens;
                        // otherwise the command does nothing.
                        var model = FindNodeById(id, 2);
                        if (model != null)
                        {
                            var window = new ModifySurveyAreaWindow()
                            {
                                WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.RenameRegionRoute2,
                                CurrentObjectId = id,
                                OldName = model.DisplayName
                            };
                            window.ShowDialog();
                        }

                    }
                }));
            }
        }

        /// <summary>
        /// 重命名测区中的矢量范围
        /// </summary>
        private ICommand renamePolyline;
        /// <summary>
        /// Opens the rename dialog for a route in the planned tree.
        /// </summary>
        public ICommand RenamePolyline
        {
            get
            {
                return renamePolyline ?? (renamePolyline = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Only planned nodes are found here, which is what separates this command
                        // from RenamePolylineFinishedCommand.
                        var model = FindNodeById(id);
                        if (model != null)
                        {
                            var window = new ModifySurveyAreaWindow()
                            {
                                WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.RenameRegionRoute1,
                                CurrentObjectId = id,
                                OldName = model.DisplayName
                            };
                            window.ShowDialog();
                        }

                    }
                }));
            }
        }

        /// <summary>
        /// 重命名测区中的多边形区域
        /// </summary>
        private ICommand renamePolygonArea;

        /// <summary>
        /// Opens the edit dialog for a planned polygon.
        /// </summary>
        public ICommand RenamePolygonArea
        {
            get
            {
                return renamePolygonArea ?? (renamePolygonArea = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        var model = FindNodeById(id);
                        if (model != null)
                        {
                            // Besides the name, the dialog receives the polygon's DeviceSn,
                            // OperateWorker and OperateTime, the same three values
                            // LoadStatisticData copies into the statistics rows.
                            var window = new ModifySurveyAreaWindow()
                            {
                                WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.RenameRegionFlightArea,
                                CurrentObjectId = id,
                                OldName = model.DisplayName,
                                OldDeviceSn = model.DeviceSn,
                                OldOperateWorker = model.OperateWorker,
                                OldOperateTime = model.OperateTime
                            };
                            window.ShowDialog();
                        }

                    }
                }));
            }
        }

        /// <summary>
        /// 新增测区中的多边形
        /// </summary>
        private ICommand addPolygonArea;
        /// <summary>
        /// Opens the dialog for adding a polygon under a planned survey area.
        /// </summary>
        public ICommand AddPolygonArea
        {
            get
            {
                return addPolygonArea ?? (addPolygonArea = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // As with the other add commands, the id goes to the window without any
                        // lookup.
                        var window = new ModifySurveyAreaWindow()
                        {
                            WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.AddRegionFlightArea,
                            CurrentObjectId = id
                        };
                        window.ShowDialog();
                    }
                }));
            }
        }

        /// <summary>
        /// 删除测区
        /// </summary>
        private ICommand deleteSurveyAreaCommand;
        /// <summary>
        /// Deletes a planned survey area together with its map shapes, statistics rows, linked
        /// preset control point group and linked flown area.
        /// </summary>
        public ICommand DeleteSurveyAreaCommand
        {
            get
            {
                return deleteSurveyAreaCommand ?? (deleteSurveyAreaCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // This lookup also matches level-two ids such as polygons, but removing
                        // from SurveyAreaData[0].Children succeeds only for a direct child of that
                        // root; otherwise ObservableCollection.Remove returns false and the tree
                        // is left as it was.
                        var node = FindNodeById(id);
                        if (node != null)
                        {
                            // 计划飞行区相关的图层清除
                            foreach (var child in node.Children)
                            {
                                // Only polygons have statistics rows, so only polygon children
                                // call RemoveStatisticData.
                                if (child.NodeType == NodeTypeEnum.FlightAreaPolygon)
                                {
                                    ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Polygon, child.Id));
                                    ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, child.Id));

                                    // 删除统计面板中的数据
                                    RemoveStatisticData(child.Id);
                                }
                                else if (child.NodeType == NodeTypeEnum.FlightAreaPolyline)
                                {
                                    ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Route, child.Id));
                                    ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, child.Id));
                                }
                            }
                            // The area is detached only after its children's shapes have been
                            // erased. Its children leave the tree with it, so no per-child removal
                            // is needed.
                            SurveyAreaData[0].Children.Remove(node);

                            // 像控点相关的图层清除
                            var controlPointRoot = FindNodeById(node.RelatedControlPointAreaId, 1);
                            // The linked control point group is found by RelatedControlPointAreaId
                            // in the preset tree. If there is no match, control points are left
                            // alone.
                            if (controlPointRoot != null)
                            {
                                foreach (var child in controlPointRoot.Children)
                                {
                                    // Only children of type ControlPoint have a marker removed;
                                    // children of other types keep their shapes on the map.
                                    if (child.NodeType == NodeTypeEnum.ControlPoint)
                                    {
                                        ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, child.Id));
                                    }
                                }
                                // Only the preset control point root is searched and cleared;
                                // placed control points are not touched.
                                ControlPointData[0].Children.Remove(controlPointRoot);
                            }

                            // 已飞测区相关的图层清除
                            var finished = FindNodeById(node.RelatedSurveyAreaId, 2);
                            // The flown area is found through the survey area's own
                            // RelatedSurveyAreaId, whereas LoadStatisticData follows the same kind
                            // of link from each polygon.
                            if (finished != null)
                            {
                                foreach (var child in finished.Children)
                                {
                                    // Flown polygons lose only their Polygon tag, while flown
                                    // routes lose both their Route and Marker tags.
                                    if (child.NodeType == NodeTypeEnum.FlightAreaPolygonFinished)
                                    {
                                        ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Polygon, child.Id));
                                    }
                                    else if (child.NodeType == NodeTypeEnum.FlightAreaPolylineFinish)
                                    {
                                        ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Route, child.Id));
                                        ShareMapHelper.Instance.MapControl.RemoveShape(String.Format("{0}_{1}", ShapeEnum.Marker, child.Id));
                                    }
                                }
                                // Removal from root 1's children succeeds only when the flown area
                                // is a direct child of that root.
                                SurveyAreaData[1].Children.Remove(finished);
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 新建测区
        /// </summary>
        private ICommand newSurveyAreaCommand;

        /// <summary>
        /// The property name is spelled as it stands, and bindings must use NewSurvetAreaCommand;
        /// its backing field is newSurveyAreaCommand.
        /// </summary>
        public ICommand NewSurvetAreaCommand
        {
            get
            {
                return newSurveyAreaCommand ?? (newSurveyAreaCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // The id goes to the NewRegion dialog without any lookup.
                        var window = new ModifySurveyAreaWindow()
                        {
                            WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.NewRegion,
                            CurrentObjectId = id
                        };
                        window.ShowDialog();
                    }

                }));

            }
        }

        /// <summary>
        /// 重命名像控点名称
        /// </summary>
        private ICommand renameControlPointCommand;
        /// <summary>
        /// Opens the rename dialog for a preset control point.
        /// </summary>
        public ICommand RenameControlPointCommand
        {
            get
            {
                return renameControlPointCommand ?? (renameControlPointCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Only preset control points are searched; placed ones are not found by
                        // type 1.
                        var model = FindNodeById(id, 1);
                        if (model != null)
                        {
                            var window = new ModifySurveyAreaWindow()
                            {
                                WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.RenameControlPoint,
                                CurrentObjectId = id,
                                OldName = model.DisplayName
                            };
                            window.ShowDialog();
                        }

                    }
                }));
            }
        }

        /// <summary>
        /// 新建预设像控点
        /// </summary>
        private ICommand newControlPointCommand;

        /// <summary>
        /// Opens the dialog for creating a preset control point.
        /// </summary>
        public ICommand NewControlPointCommand
        {
            get
            {
                return newControlPointCommand ?? (newControlPointCommand = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // The id goes to the window without any lookup, as in the other add
                        // commands.
                        var window = new ModifySurveyAreaWindow()
                        {
                            WindowType = (int)ModifySurveyAreaWindow.WindowTypeEnum.NewControlPoint,
                            CurrentObjectId = id
                        };
                        window.ShowDialog();
                    }
                }));
            }
        }

        /// <summary>
        /// 查找节点对象
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="type">0:mainTool_SurveyArea 1:mainTool_ControlPoint 2:mainTool_FlightAreaFinished</param>
        /// <returns></returns>
        public SurveyAreaTreeNodeModel FindNodeById(string nodeId, int type = 0)
        {
            // Index 0 and 1 of both root collections are the two roots added in the constructor,
            // so the constructor must run first and their order must not change.
            var searchList = SurveyAreaData[0];
            // Type 0 is the default, and any value other than 1, 2 or 3 also searches the planned
            // survey areas. Types 1 and 3 choose the preset and the placed control point roots.
            if (type == 1)
            {
                searchList = ControlPointData[0];
            }
            else if (type == 2)
            {
                searchList = SurveyAreaData[1];
            }
            else if (type == 3)
            {
                searchList = ControlPointData[1];
            }
            // The search goes only two levels deep, over a root's children and their children. For
            // root, area A, polygon P, both A and P are found, but a node under P is not. When ids
            // repeat, the first match in tree order is returned.
            foreach (var p in searchList.Children)
            {
                if (p.Id == nodeId)
                {
                    return p;
                }
                foreach (var child in p.Children)
                {
                    if (child.Id == nodeId)
                    {
                        return child;
                    }
                }
            }
            // Null means the id was found at neither level; callers differ in whether they check
            // for it.
            return null;
        }

        private ICommand surveyAreaMouseDown;
        /// <summary>
        /// Toggles the map highlight of a planned polygon or route when its tree item is clicked.
        /// </summary>
        public ICommand SurveyAreaMouseDown
        {
            get
            {
                return surveyAreaMouseDown ?? (surveyAreaMouseDown = new RelayCommand<object>((s) =>
                {
                    if (s != null)
                    {
                        string id = s.ToString();
                        // Only the planned tree is searched, so clicks on flown or control point
                        // ids return at once.
                        var model = FindNodeById(id);
                        if (model == null)
                        {
                            return;
                        }
                        // Only planned polygons and routes with points toggle map selection; the
                        // tree's IsSelected and the map highlight are switched together so they
                        // stay in step.
                        if (model.NodeType == NodeTypeEnum.FlightAreaPolygon ||
                        model.NodeType == NodeTypeEnum.FlightAreaPolyline)
                        {

                            // A node with no stored points is ignored, so its selection flag does
                            // not change until a shape has been stored for it.
                            if (model.PositionData != null && model.PositionData.Count > 0)
                            {
                                model.IsSelected = !model.IsSelected;
                                // The tag kind follows the node type, Route for polylines and
                                // Polygon otherwise, matching the forms the draw and remove
                                // commands build.
                                var type = ShapeEnum.Polygon;
                                if (model.NodeType == NodeTypeEnum.FlightAreaPolyline)
                                {
                                    type = ShapeEnum.Route;
                                }
                                if (model.IsSelected)
                                {
                                    ShareMapHelper.Instance.MapControl.SelectedShape(String.Format("{0}_{1}", type, model.Id));
                                }
                                else
                                {
                                    ShareMapHelper.Instance.MapControl.UnselectedShape(String.Format("{0}_{1}", type, model.Id));
                                }
                            }



                        }
                    }
                }));
            }
        }

        private ICommand surveyAreaSelectedItemChanged;
        /// <summary>
        /// Centres the map on a planned polygon or route when the tree selection changes.
        /// </summary>
        public ICommand SurveyAreaSelectedItemChanged
        {
            get
            {
                return surveyAreaSelectedItemChanged ?? (surveyAreaSelectedItemChanged = new RelayCommand<object>((s) =>
                {
                    // The parameter is the node itself rather than an id, so no lookup is made;
                    // anything that is not a SurveyAreaTreeNodeModel is ignored.
                    SurveyAreaTreeNodeModel node = s as SurveyAreaTreeNodeModel;
                    if (node != null)
                    {
                        if (node.NodeType == NodeTypeEnum.FlightAreaPolygon ||
                            node.NodeType == NodeTypeEnum.FlightAreaPolyline)
                        {
                            // A node without points takes them from the map shape with the same
                            // tag, so nodes drawn before their data was stored can still be
                            // centred on.
                            if (node.PositionData == null || (node.PositionData != null && node.PositionData.Count == 0))
                            {
                                ShapeEnum type = ShapeEnum.Polygon;
                                if (node.NodeType == NodeTypeEnum.FlightAreaPolyline)
                                {
                                    type = ShapeEnum.Route;
                                }
                                // Whatever FetchPointsByTag returns is stored on the node. If it
                                // holds no points, the check below skips the move.
                                var list = ShareMapHelper.Instance.MapControl.FetchPointsByTag(String.Format("{0}_{1}", type, node.Id));
                                node.PositionData = list;
                            }
                            if (node.PositionData != null && node.PositionData.Count > 0)
                            {
                                // The map is moved to the shape's first vertex, not its centre.
                                var point = node.PositionData[0];
                                // The move goes through ShareMapHelper.GotoPosition rather than
                                // directly through the map control.
                                ShareMapHelper.Instance.GotoPosition(point);
                            }

                        }
                    }
                }));
            }
        }
    }
}
