using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace SollaDex.GIS.Source
{
    /// <summary>
    /// A layer or shape in the map pages' trees. A node built with a parent joins the parent's ChildNode (at nodeIndex
    /// when that is within it); without one the caller places it.
    /// </summary>
    public class TreeViewNode : INotifyPropertyChanged
    {
        public static string myLayerName = "我的图层";
        /// <summary>A new layer's name; the survey-area page numbers it (新建图层1).</summary>
        public static string newLayerName = "新建图层";
        public static int SurveyAreaIndex;

        string nodeName;
        bool? isChecked = true;
        string totalArea;
        object color;

        public event PropertyChangedEventHandler PropertyChanged;

        public TreeViewNode()
        {
        }

        public TreeViewNode(TreeViewNode parent, string name, level level, bool isChecked) : this(parent, name, level, isChecked, IconType.Point, -1)
        {
        }

        public TreeViewNode(TreeViewNode parent, string name, level level, int nodeIndex) : this(parent, name, level, true, IconType.Point, nodeIndex)
        {
        }

        public TreeViewNode(TreeViewNode parent, string name, level level, bool isChecked, IconType iconType, int nodeIndex)
        {
            nodeName = name;
            Level = level;
            this.isChecked = isChecked;
            IconTpye = iconType;
            Parent = parent;
            if (parent == null)
                return;
            if (nodeIndex >= 0 && nodeIndex <= parent.ChildNode.Count)
                parent.ChildNode.Insert(nodeIndex, this);
            else
                parent.ChildNode.Add(this);
        }

        public string NodeName
        {
            get => nodeName;
            set { nodeName = value; Changed(nameof(NodeName)); }
        }

        public ObservableCollection<TreeViewNode> ChildNode { get; } = new ObservableCollection<TreeViewNode>();
        public TreeViewNode Parent { get; set; }
        public level Level { get; set; }
        public IconType IconTpye { get; set; }
        /// <summary>The id of the shape on the map the node stands for.</summary>
        public string NodeMarkString { get; set; }
        public int NodeIndexMark { get; set; }
        public string pointAlpha { get; set; }

        public bool? IsChecked
        {
            get => isChecked;
            set { isChecked = value; Changed(nameof(IsChecked)); }
        }

        /// <summary>The area in km² the map gave for the node's shape.</summary>
        public string TotalArea
        {
            get => totalArea;
            set { totalArea = value; Changed(nameof(TotalArea)); }
        }

        public Color pointColor
        {
            get => color == null ? Colors.Red : (Color)color;
            set => color = value;
        }

        /// <summary>The tree's one root layer.</summary>
        public ObservableCollection<TreeViewNode> InitRoot()
        {
            return new ObservableCollection<TreeViewNode> { new TreeViewNode(null, myLayerName, level.LevelParent, -1) };
        }

        public void AddNode(string name, level level, bool isChecked)
        {
            new TreeViewNode(this, name, level, isChecked);
        }

        /// <summary>Takes the node out of its parent.</summary>
        public void DeleteNode()
        {
            Parent?.ChildNode.Remove(this);
        }

        /// <summary>False for a blank name or one a sibling has.</summary>
        public bool Rename(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || (Parent != null && Parent.ChildNode.Any(o => o != this && o.NodeName == name)))
                return false;
            NodeName = name;
            return true;
        }

        /// <summary>A copy of src and its children under src's parent but not in it; the copies stand for no shape yet
        /// (NodeMarkString empty).</summary>
        public object CloneNode(TreeViewNode src)
        {
            var copy = new TreeViewNode(null, src.NodeName, src.Level, src.IsChecked ?? true, src.IconTpye, -1)
            {
                Parent = src.Parent,
                NodeIndexMark = src.NodeIndexMark,
                TotalArea = src.TotalArea,
                color = src.color,
                pointAlpha = src.pointAlpha
            };
            foreach (var child in src.ChildNode)
            {
                var c = (TreeViewNode)CloneNode(child);
                c.Parent = copy;
                copy.ChildNode.Add(c);
            }
            return copy;
        }

        void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
