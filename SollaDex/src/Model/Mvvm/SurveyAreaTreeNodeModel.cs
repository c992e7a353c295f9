/*
 * Node of a bindable tree of survey areas and control points. NodeId supplies string ids for the
 * four top-level groups. Each SurveyAreaTreeNodeModel carries its own id, a ParentId, display and
 * device data, polygon vertices in PositionData, and its child nodes in an ObservableCollection,
 * so a tree view sees nodes as they are added or removed. Most display properties raise
 * PropertyChanged on every set. Id, ParentId, NodeType, PositionData and Children do not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SollaDex.Model.Mvvm
{
    // 节点Id
    public static class NodeId
    {
        /// <summary>
        /// The four group ids are the strings "-1" to "-4". They are static fields rather than
        /// constants, so any comparison against them reads whatever value they hold at run time.
        /// </summary>
        public static string FlightArea = "-1";//待作业区域
        public static string FlightAreaFinished = "-2";//已完成作业范围
        public static string ControlPointPreSet = "-3";//预置控制点
        public static string ControlPointHasSet = "-4";//已测控制点
    }

    public class SurveyAreaTreeNodeModel : NotifyPropertyBase
    {
        public string Id { get; set; }
        /// <summary>
        /// The three Related ids link a node to a polyline, a survey area or a control-point area
        /// by string id; each change is announced.
        /// </summary>
        public string RelatedPolylineId
        {
            get
            {
                return relatedPolylineId;
            }
            set
            {
                relatedPolylineId = value;
                RaisedPropertyChanged("RelatedPolylineId");
            }
        }
        public string RelatedSurveyAreaId
        {
            get
            {
                return relatedSurveyAreaId;
            }
            set
            {
                relatedSurveyAreaId = value;
                RaisedPropertyChanged("RelatedSurveyAreaId");
            }
        }
        public string RelatedControlPointAreaId
        {
            get
            {
                return relatedControlPointAreaId;
            }
            set
            {
                relatedControlPointAreaId = value;
                RaisedPropertyChanged("RelatedControlPointAreaId");
            }
        }
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                RaisedPropertyChanged("IsSelected");
            }
        }
        public string DeviceSn
        {
            get
            {
                return deviceSn;
            }
            set
            {
                deviceSn = value;
                RaisedPropertyChanged("DeviceSn");
            }
        }

        /// <summary>
        /// RawArea is stored exactly as assigned; this class does no unit conversion or rounding.
        /// </summary>
        public double RawArea
        {
            get
            {
                return rawArea;
            }
            set
            {
                rawArea = value;
                RaisedPropertyChanged("RawArea");
            }
        }
     
        public bool HasDrawShape
        {
            get
            {
                return hasDrawShape;
            }
            set
            {
                hasDrawShape = value;
                RaisedPropertyChanged("HasDrawShape");
            }
        }
        public string OperateWorker
        {
            get
            {
                return operateWorker;
            }
            set
            {
                operateWorker = value;
                RaisedPropertyChanged("OperateWorker");
            }
        }
        public DateTime OperateTime
        {
            get
            {
                return operateTime;
            }
            set
            {
                operateTime = value;
                RaisedPropertyChanged("OperateTime");
            }
        }

        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
                RaisedPropertyChanged("DeviceName");
            }
        }
        public NodeTypeEnum NodeType
        {
            get;
            set;
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
                RaisedPropertyChanged("DisplayName");
            }
        }
        /// <summary>
        /// ParentId defaults to "-1", the same string as NodeId.FlightArea, so a node whose parent
        /// is never assigned matches the to-be-surveyed area group.
        /// </summary>
        public string ParentId { get; set; } = "-1";
        /// <summary>
        /// PositionData starts as an empty list, never null. It is a plain List and its setter
        /// raises nothing, so vertex edits are not announced to bindings.
        /// </summary>
        public List<GMap.NET.PointLatLng> PositionData { get; set; } = new List<GMap.NET.PointLatLng>();
        private string displayName;
        private bool hasDrawShape;
        private bool isSelected;
        private string deviceName;
        private string deviceSn;
        private string operateWorker;
        private DateTime operateTime;
        private double rawArea;
        private double displayArea;
        private string relatedSurveyAreaId;
        private string relatedControlPointAreaId;
        private string relatedPolylineId;

        /// <summary>
        /// Children starts as an empty ObservableCollection, so adding or removing a child raises
        /// CollectionChanged, while replacing the collection through its setter raises no
        /// PropertyChanged.
        /// </summary>
        public ObservableCollection<SurveyAreaTreeNodeModel> Children { get; set; } = new ObservableCollection<SurveyAreaTreeNodeModel>();
    }
}
