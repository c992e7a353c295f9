/*
 * Keeps a WPF TreeView of survey areas and their child blocks in step with the map script, with
 * each block matched to the script by its NodeMarkString. Every method works through the shared
 * static MyTreeView. GetCurrNode finds the working top-level node and GetCurrChildNodeIndex finds
 * the selected block's position. The add, copy and edit methods build on these two. When no
 * top-level node can be found, those three methods show a prompt and send handleAllRemove to the
 * script instead of changing the tree.
 */
using SollaDex.GIS.Source;
using SollaDex.Helper;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace SollaDex.GIS.Utilities
{
    public static class SurveyAreaPlanHelper
    {
        /// <summary>
        /// Shared tree read by every method; the methods that cast ItemsSource expect an
        /// ObservableCollection of top-level TreeViewNode items.
        /// </summary>
        public static TreeView MyTreeView;
        public static int? CurrentCutSelectIndex;
        public static int? CurrentCutSelectChildIndex;
        /// <summary>
        /// 添加块至当前选择的树节点中
        /// </summary>
        public static void AddPolygon(string name,IconType type,string id)
        {
            TreeViewNode CurrNode = GetCurrNode();
            if (CurrNode == null)
            {
                MyMessageBox.Show("请先添加测区", "提示");
                JsSend.SurveyAreaPlanningScriptAsync("handleAllRemove");
                return;
            }
            int lastIndex = 0;
            // The new block takes one more than the largest existing NodeIndexMark, so the
            // numbering keeps going after gaps; for example, children marked 1 and 3 give 4.
            if (CurrNode.ChildNode.Count() > 0)
            {
                lastIndex = CurrNode.ChildNode.Max(x => x.NodeIndexMark) + 1;
            }
            else
            {
                //如果当前节点下无块，则index都改为1
                lastIndex = 1;
            }
            // The display name is the given name followed by the index, so name "Block" with index
            // 4 gives "Block4"; the current top-level node is passed as the first argument.
            TreeViewNode n = new TreeViewNode(CurrNode, name + lastIndex.ToString(), level.LevelChild, true, type, -1);
            n.NodeMarkString = id;
            n.NodeIndexMark = lastIndex;
        }
        /// <summary>
        /// 块复制使用
        /// </summary>
        /// <param name="idlist"></param>
        public static void ChangeCopyNodeMarkString(List<string> idlist)
        {
            TreeViewNode CurrNode = GetCurrNode();
            if (CurrNode == null)
            {
                MyMessageBox.Show("请先添加测区", "提示");
                JsSend.SurveyAreaPlanningScriptAsync("handleAllRemove");
                return;
            }
            if (CurrNode != null && CurrNode.ChildNode.Count() > 0)
            {
                int indexi = 0;
                // Ids are used in list order, one for each child whose mark is null or empty, so
                // the first unmarked child gets idlist[0], the next gets idlist[1], and so on.
                foreach (TreeViewNode n in CurrNode.ChildNode)
                {
                    if (string.IsNullOrEmpty(n.NodeMarkString))
                    {
                        n.NodeMarkString = idlist[indexi];
                        indexi++;
                    }
                }
            }
        }
        /// <summary>
        /// 修改选中的单个块的id为参数
        /// </summary>
        /// <param name="mark"></param>
        public static void EditReSetNodeMarkString(string mark)
        {
            TreeViewNode CurrNode = GetCurrNode();
            if (CurrNode == null)
            {
                MyMessageBox.Show("请先添加测区", "提示");
                JsSend.SurveyAreaPlanningScriptAsync("handleAllRemove");
                return;
            }
            if (CurrNode != null && CurrNode.ChildNode.Count() > 0)
            {
                // GetCurrNode gives the parent, and this gives the selected block's position under
                // it; it is null when a top-level node rather than a block is selected, and then
                // nothing changes.
                int? ChildIndex = GetCurrChildNodeIndex();
                if (ChildIndex != null)
                {
                    CurrNode.ChildNode[(int)ChildIndex].NodeMarkString = mark;
                }
            }
        }
        /// <summary>
        /// 根据NodeMarkString删除对应的块
        /// </summary>
        public static void DelNodeByMarkString(string mark)
        {
            var list = MyTreeView.ItemsSource as ObservableCollection<TreeViewNode>;
            if (list != null)
            {
                // Only the children of top-level nodes are searched, because blocks sit one level
                // below the survey areas.
                foreach (TreeViewNode n in list)
                {
                    TreeViewNode node = n.ChildNode.FirstOrDefault(x => mark.Equals(x.NodeMarkString));
                    if (node != null)
                    {
                        n.ChildNode.Remove(node);
                        // Only the first match across all areas is removed; any later block with
                        // the same mark stays.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 修改当前选中节点
        /// </summary>
        public static void ChangeSelectedNode(string mark)
        {
            var list = MyTreeView.ItemsSource as ObservableCollection<TreeViewNode>;
            if (list != null)
            {
                foreach (TreeViewNode n in list)
                {
                    // ContainerFromItem returns null for items whose WPF container has not been
                    // generated, such as children of a collapsed area; in that case nothing is
                    // selected.
                    TreeViewItem treeItem = MyTreeView.ItemContainerGenerator.ContainerFromItem(n) as TreeViewItem;
                    if (treeItem != null)
                    {
                        TreeViewNode node = n.ChildNode.FirstOrDefault(x => mark.Equals(x.NodeMarkString));
                        if (node != null)
                        {
                            treeItem = treeItem.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
                            if (treeItem != null) { 
                            treeItem.IsSelected = true;
                            }
                            // The search stops at the first area that holds the mark, even when
                            // its child container could not be found.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取当前选中的节点
        /// </summary>
        public static TreeViewNode GetCurrNode()
        {
            if (MyTreeView == null)
            {
                return null;
            }
            TreeViewNode SelectedItem = MyTreeView.SelectedItem as TreeViewNode;
            if (SelectedItem == null)
            {
                var list = MyTreeView.ItemsSource as ObservableCollection<TreeViewNode>;
                // With nothing selected, the first top-level item is selected in the UI as a side
                // effect, and the selection is read back from the tree.
                if (list.Count > 0)
                {
                    TreeViewItem treeItem = MyTreeView.ItemContainerGenerator.ContainerFromItem(list[0]) as TreeViewItem;
                    if (treeItem != null) { 
                        treeItem.IsSelected = true;
                        SelectedItem = MyTreeView.SelectedItem as TreeViewNode;
                    }
                }
            }
            // A selected block resolves to its parent area, so callers always work at the area
            // level.
            if (SelectedItem != null && SelectedItem.Level == level.LevelChild)
            {
                SelectedItem = SelectedItem.Parent;
            }
            return SelectedItem;
        }
        /// <summary>
        /// 获取当前选中的节点下面的子节点的索引
        /// </summary>
        public static int? GetCurrChildNodeIndex()
        {
            int? index=null;

            if (MyTreeView == null)
            {
                return null;
            }
            TreeViewNode SelectedItem = MyTreeView.SelectedItem as TreeViewNode;
            if (SelectedItem == null)
            {
                return null;
            }
            // Only a selected block gives an index; a selected area returns null.
            if (SelectedItem != null && SelectedItem.Level == level.LevelChild)
            {
                index = SelectedItem.Parent.ChildNode.IndexOf(SelectedItem);
            }
            return index;
        }
    }
    class Test
    {
        public Test()
        {

        }
    }
}
