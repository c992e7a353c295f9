/*
 * Code-behind for the project task tree. It binds to the ProjectTask view model and keeps the
 * map's selection in step with the tree's. When the selected node changes, the old node's shape is
 * unselected. The new node's shape is then found by a "{shape}_{Id}" tag, the map moves to its
 * first point and the shape is selected, all through ShareMapHelper.Instance.MapControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using SollaDex.ViewModel;
using SollaDex.Model.Mvvm;
using SollaDex.GIS.Source;
using GMap.NET;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// ProjectTask.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectTask : UserControl
    {
        public ProjectTask()
        {
            this.InitializeComponent();
            this.DataContext = ViewModelLocator.LocatorInstance().ProjectTask;
        }

        /// <summary>
        /// 右边树节点单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The old node is handled before the new one, so its shape is unselected first.
            if (e.OldValue != null)
            {
                SurveyAreaTreeNodeModel node = e.OldValue as SurveyAreaTreeNodeModel;
                if (node != null)
                {
                    HandleNode(node, false);
                    e.Handled = true;
                }
            }

            if (e.NewValue != null)
            {
                SurveyAreaTreeNodeModel node = e.NewValue as SurveyAreaTreeNodeModel;
                if (node != null)
                {
                    HandleNode(node, true);
                    e.Handled = true;
                }
            }
          
        }

        /// <summary>
        /// Only flight-area polygon and polyline nodes (finished or not) and control points touch
        /// the map; all other node types are ignored. The tag is the shape name plus the node id;
        /// e.g. ShapeEnum.Route with Id 7 gives "Route_7". It must match the Tag the map shape was
        /// given.
        /// </summary>
        private void HandleNode(SurveyAreaTreeNodeModel node,bool isSelected)
        {
            //这个是绘画过程中才有的东西，因为绘画完成后都清空了坐标信息，同样查询肯定查询不到标记的坐标
            //作业区任务-点击之前在地图上个选中的对象置空,节点上的坐标信息全部置空
            //先根据显示对象然后在动态解析TAG
            if (node.NodeType == NodeTypeEnum.FlightAreaPolygon
                || node.NodeType == NodeTypeEnum.FlightAreaPolyline
                || node.NodeType == NodeTypeEnum.FlightAreaPolygonFinished
                || node.NodeType == NodeTypeEnum.FlightAreaPolylineFinish
                || node.NodeType == NodeTypeEnum.ControlPoint)//用于在地图上显示信息
            {
                //无人机飞行区域，上面采集的内容
                ShapeEnum shape = ShapeEnum.Polygon;
                if (node.NodeType == NodeTypeEnum.FlightAreaPolyline || node.NodeType == NodeTypeEnum.FlightAreaPolylineFinish)
                {
                    shape = ShapeEnum.Route;
                }
                else if (node.NodeType == NodeTypeEnum.ControlPoint)
                {
                    shape = ShapeEnum.Marker;
                }

                if (isSelected)
                {
                    //如果没有坐标信息，向其中的面重新尝试查询坐标信息
                    if (node.PositionData == null || node.PositionData.Count == 0)
                    {
                        // Points are cached on the node. When the map has no match,
                        // FetchPointsByTag returns an empty list, so the node keeps it and is
                        // looked up again on the next selection.
                        var posData = ShareMapHelper.Instance.MapControl.FetchPointsByTag(String.Format("{0}_{1}", shape, node.Id));
                        node.PositionData = posData;
                    }

                    if (node.PositionData != null && node.PositionData.Count > 0)
                    {
                        //取出第一个点,定位到选中位置
                        PointLatLng point = node.PositionData[0];
                        ShareMapHelper.Instance.GotoPosition(point);

                        //同步地图选中,注意当绘画期间是查询不到相应结果的
                        ShareMapHelper.Instance.MapControl.SelectedShape(String.Format("{0}_{1}", shape, node.Id));
                    }
                }
                else
                {
                    // Deselecting needs no points, so it runs even when the node has none.
                    ShareMapHelper.Instance.MapControl.UnselectedShape(String.Format("{0}_{1}", shape, node.Id));
                }
            }
        }
    }
}
