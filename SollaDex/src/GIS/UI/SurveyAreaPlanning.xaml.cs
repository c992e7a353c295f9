/*
 * Keeps a tree view of layers (root nodes) and their shapes (child nodes) in step with a map page
 * hosted in the CefSharp browser wbrMap. Context-menu handlers change TreeViewNode objects and
 * pass shape IDs (NodeMarkString) to the page through JsSend.SurveyAreaPlanningScriptAsync, as a
 * function name plus a plain string or a JSON array. The page reaches back through the JsReceive
 * object bound as "bound" and through Messenger messages. This control handles those messages on
 * the UI dispatcher and applies them to whichever node is selected at that moment. Most handlers
 * refuse to act while the static IsEditStatus flag is set. Cut and paste share two indexes stored
 * on SurveyAreaPlanHelper, and paste clears them once it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using SollaDex.GIS.Source;
using SollaDex.GIS.UI.CommonWindows;
using SollaDex.GIS.Utilities;
using SollaDex.Helper;
using SollaDex.UI.Control;
using GalaSoft.MvvmLight.Messaging;

namespace SollaDex.GIS.UI
{
    /// <summary>
    /// SurveyAreaPlanning.xaml 的交互逻辑
    /// </summary>
    public partial class SurveyAreaPlanning : UserControl
    {
        private object jshelper;
        //粘贴后文本后缀
        private const string CopyName = "(副本)";
        /// <summary>
        /// The order matters here: InitializeComponent creates wbrMap and tvMenu, the binding
        /// settings are applied before JsReceive is registered, and JsSend.SAPMap is pointed at
        /// this browser before any script call. Only then does Init fill the tree and the three
        /// message handlers subscribe.
        /// </summary>
        public SurveyAreaPlanning()
        {
            InitializeComponent();

            CefSharp.CefSharpSettings.WcfEnabled = true;
            // Legacy binding makes registered objects available to page scripts when the page
            // loads, without a bind call from JavaScript.
            wbrMap.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            // The false argument registers JsReceive for synchronous calls, under the name "bound"
            // that page scripts use.
            wbrMap.JavascriptObjectRepository.Register("bound", new JsReceive(), false, CefSharp.BindingOptions.DefaultBinder);
            // SAPMap is static, so every later JsSend call goes to the browser of the most
            // recently built instance.
            JsSend.SAPMap = wbrMap;
            Init();

            // The new shape ID from the page is stored on the selected node. The node that started
            // the drawing must therefore still be selected when this message arrives.
            // Dispatcher.Invoke runs the update on the UI thread, which owns tvMenu.
            Messenger.Default.Register<string>(this, MessengerToken.NewPolygonID, (idStr) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TreeViewNode node = (TreeViewNode)tvMenu.SelectedItem;
                    if (node != null)
                        node.NodeMarkString = idStr;
                });
            });

            Messenger.Default.Register<string>(this, MessengerToken.Getarea, (msg) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    double d = 0;
                    // If parsing fails, d stays 0. The parse uses the current culture's number
                    // format.
                    double.TryParse(msg, out d);
                    // The value is divided by one million before it is stored as text. For
                    // example, "2500000" becomes 2.5 and is stored as "2.5".
                    d = d / 1000000;
                    TreeViewNode node = (TreeViewNode)tvMenu.SelectedItem;

                    if (node != null)
                        node.TotalArea = d.ToString();
                });
            });

            //备注信息
            Messenger.Default.Register<string>(this, MessengerToken.ShowPointWindow, (msg) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TreeViewNode treeViewNode = (TreeViewNode)tvMenu.SelectedItem;
                    MarkPointWindow win = new MarkPointWindow();
                    win.Id = treeViewNode.NodeMarkString;
                    win.pointName.Text = treeViewNode.NodeName;
                    win.FillColor = treeViewNode.pointColor;
                    win.PointAlpha = treeViewNode.pointAlpha;
                    // On confirm, the edited name, colour and alpha are written back to the node,
                    // and the window's parameter is forwarded to the page's "pointStyle" function.
                    win.ConfirmBtnAction = (param) =>
                    {
                        treeViewNode.Rename(win.pointName.Text);
                        treeViewNode.NodeName = win.pointName.Text;
                        treeViewNode.pointColor = win.FillColor;
                        treeViewNode.pointAlpha = win.PointAlpha;
                        JsSend.SurveyAreaPlanningScriptAsync("pointStyle", param.ToString());
                    };
                    // The export and delete buttons reuse the menu handlers with null arguments.
                    // They act on the selected node and still obey IsEditStatus.
                    win.ExportBtnAction = () => { MenuItemmMenuExport_Click(null, null); };
                    win.DeleteBtnAction = () => { MenuItemMenuDelete_Click(null, null); };
                    win.HandlePointData(msg);
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                });
            });
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        public void Init()
        {
            // Several handlers cast ItemsSource to ObservableCollection<TreeViewNode> and index
            // into it, so InitRoot must return that collection type.
            tvMenu.ItemsSource = new TreeViewNode().InitRoot();
            // Hands the tree to SurveyAreaPlanHelper as a static reference.
            SurveyAreaPlanHelper.MyTreeView = tvMenu;
            // Hides the shape-level items until SetContextMenu sees a child node selected.
            IsShowMenuItemMenu(Visibility.Collapsed);
            var count = tvMenu.Items.Count;
        }

        /// <summary>
        /// 设置菜单显隐
        /// </summary>
        /// <param name="state"></param>
        public void IsShowMenuItemMenu(Visibility state)
        {
            // Switches the shape-level menu items together. SetContextMenu calls this with Visible
            // first and then collapses the items that do not apply to the shape type.
            MenuItem_Exportkml.Visibility = state;
            MenuItem_Copy.Visibility = state;
            MenuItem_Cut.Visibility = state;
            MenuItem_ReChildName.Visibility = state;
            MenuItem_ChildEdit.Visibility = state;
            MenuItem_ChildProperty.Visibility = state;
            MenuItem_ChildExpend.Visibility = state;
            MenuItem_AutoSlide.Visibility = state;
            MenuItem_Delete.Visibility = state;
        }

        /// <summary>
        /// 设置菜单显隐
        /// </summary>
        /// <param name="state"></param>
        public void IsShowMenuItem(Visibility state)
        {
            // Switches the layer-level menu items together, as the counterpart of
            // IsShowMenuItemMenu.
            MenuItem_AddLayer.Visibility = state;
            MenuItem_DeleteLayer.Visibility = state;
            MenuItem_CopyMarker.Visibility = state;
            MenuItem_ReName.Visibility = state;
            MenuItem_SaveOther.Visibility = state;
            MenuItem_Import.Visibility = state;
        }
        /// <summary>
        /// 设置站位中的两个菜单显示和隐藏
        /// </summary>
        public Visibility IsShowTwoMenu
        {
            get;
            set;
        }
        /// <summary>
        /// 设置站位中的两个菜单中的菜单项显示和隐藏
        /// </summary>
        public Visibility IsShowTwoMenuItem
        {
            get;
            set;
        }
        //是否是编辑状态
        public static bool IsEditStatus { get; set; }
        /// <summary>
        /// Rebuilds the menu items on a right click so the menu matches the current selection.
        /// </summary>
        private void TvMenu_PrevMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetContextMenu();
        }

        private void tvMenu_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// On each selection change, the menu is rebuilt and the selected ID is published to
        /// JsSend.NodeMarkString. Only for the line, polygon, point and circle shape types is the
        /// page also asked to highlight the shape through "handleActivePoint". Other node types
        /// update just the ID.
        /// </summary>
        private void tvMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetContextMenu();
            var treeNode = tvMenu.SelectedItem as TreeViewNode;
            if (treeNode != null)
            {
                JsSend.NodeMarkString = treeNode.NodeMarkString;
                if (treeNode.IconTpye == IconType.Line || treeNode.IconTpye == IconType.Plygion || treeNode.IconTpye == IconType.Point || treeNode.IconTpye == IconType.Circular)
                    JsSend.SurveyAreaPlanningScriptAsync("handleActivePoint", treeNode.NodeMarkString);
            }
        }

        private void myCheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void myCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_CreateLine_Click(object sender, RoutedEventArgs e)
        {
        }
        //重命名
        private void MenuItem_ReName_Click(object sender, RoutedEventArgs e)
        {
            // This guard repeats across the handlers: while IsEditStatus is set, a notice is shown
            // and nothing else happens.
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            //重命名
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            if (tvTemp != null)
            {
                ReNameWindow win = new ReNameWindow();
                win.txtName.Focus();
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Only an accepted dialog (ShowDialog returning true) goes on to rename. A
                // cancelled or closed dialog is closed and leaves the node unchanged.
                if (win.ShowDialog() != true)
                {
                    win.Close();
                    return;
                }
                string imageName = tvTemp.NodeName;
                string sure = win.Name;
                // Rename reports failure by returning false, and this shows a notice.
                if (!tvTemp.Rename(sure))
                {
                    MyMessageBox.Show("修改名称失败", "提示");
                    return;
                }
            }
        }

        //删除子目录下的所有标注
        private void MenuItem_DeleteMarker_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            if (tvTemp != null)
            {
                // Choosing No leaves the layer untouched. Yes deletes every descendant and then
                // the selected node itself.
                if (MessageBox.Show("确定要删除该图层下的所有图形吗？", "DELETE", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                DelNode(tvTemp);
            }


        }
        /// <summary>
        /// 删除节点下的所有标注
        /// </summary>
        /// <param name="treeViewNode"></param>
        void DelNode(TreeViewNode treeViewNode)
        {
            // Deletes depth first: each child subtree goes before its parent. The while loop ends
            // only when DeleteNode removes each node from its parent's ChildNode. Exceptions are
            // written to the console and not rethrown.
            try
            {
                if (treeViewNode.ChildNode.Count > 0)
                {
                    while (treeViewNode.ChildNode.Count != 0)
                    {
                        DelNode(treeViewNode.ChildNode.FirstOrDefault());
                    }
                }
                treeViewNode.DeleteNode();
            }
            catch (Exception ex)
            {
                Console.WriteLine("-----删除菜单节点出错：-------" + ex.Message);
            }
        }

        /// <summary>
        /// 删除图层
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_DeleteLayer_Click(object sender, RoutedEventArgs e)
        {

            // Acts only on root nodes. A selected child, which has a Parent, returns at once.
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            //删除整个关联树
            TreeViewNode treeViewNode = tvMenu.SelectedItem as TreeViewNode;
            if (treeViewNode == null)
                return;
            if (treeViewNode.Parent != null)
                return;
            // The layer is removed only after DeleteWindow confirms. First, each direct child's ID
            // is sent to the page's "deleateEnitiy" function. Then the root node, together with
            // its children, is removed from the tree collection.
            new DeleteWindow(true)
            {
                ConfirmBtnAction = (param) =>
                {
                    var collection = tvMenu.ItemsSource as ObservableCollection<TreeViewNode>;
                    foreach (var item in treeViewNode.ChildNode)
                    {
                        JsSend.SurveyAreaPlanningScriptAsync("deleateEnitiy", item.NodeMarkString);
                    }
                    collection.Remove(treeViewNode);
                },
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
            }.ShowDialog();
        }
        /// <summary>
        /// 查看测绘区对象
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Property_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Turns any object into a double through its ToString text. Null and unparsable text both
        /// give 0, so "3.5" returns 3.5 and "abc" returns 0.
        /// </summary>
        double SafeDouble(object obj)
        {
            if (obj == null)
                return 0;
            double d;
            if (double.TryParse(obj.ToString(), out d))
                return d;
            else
                return 0;
        }


        private void TvRightMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 右键时选中鼠标下的树节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its TreeViewItem. Focusing that item selects it
            // in WPF, so a right click selects the node under the pointer before the menu uses
            // SelectedItem. Handled stops the event from routing further.
            TreeViewItem treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 沿可视树向上查找指定类型的元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Matches the exact type only, not derived types. Returns null when it reaches the top
            // of the visual tree without a match.
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            return source;
        }

        /// <summary>
        /// AddLayer_Click runs its own IsEditStatus check, so this mouse handler needs none.
        /// </summary>
        private void MenuItem_AddLayer_Click(object sender, MouseButtonEventArgs e)
        {
            AddLayer_Click();
        }

        /// <summary>
        /// 用来设置右键菜单的菜单项显示
        /// </summary>
        void SetContextMenu()
        {
            // With nothing selected, the menu keeps its previous item states.
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            if (tvTemp == null)
            {
                return;
            }
            // A shape node shows the shape items and hides the layer items. Edit is enabled only
            // for polygons. Expand and auto-slide are hidden for lines, points and circles, and
            // the property item is hidden for lines and circles. So a polygon shows every shape
            // item, and a point shows the property item but not expand or auto-slide.
            if (tvTemp.Level == level.LevelChild)
            {
                IsShowMenuItemMenu(System.Windows.Visibility.Visible);
                IsShowMenuItem(System.Windows.Visibility.Collapsed);

                if (tvTemp.IconTpye != IconType.Plygion)
                {
                    MenuItem_ChildEdit.IsEnabled = false;
                }
                else
                {
                    MenuItem_ChildEdit.IsEnabled = true;
                }
                
                MenuItem_AddLayer.IsEnabled = false;
                MenuItem_DeleteLayer.IsEnabled = false;

                if (tvTemp.IconTpye == IconType.Line || tvTemp.IconTpye == IconType.Point || tvTemp.IconTpye == IconType.Circular)
                {
                    MenuItem_ChildExpend.Visibility = System.Windows.Visibility.Collapsed;
                    MenuItem_AutoSlide.Visibility = System.Windows.Visibility.Collapsed;
                }


                if (tvTemp.IconTpye == IconType.Line ||  tvTemp.IconTpye == IconType.Circular)
                {
                    MenuItem_ChildProperty.Visibility = System.Windows.Visibility.Collapsed;

                }
            }
            else
            {
                // Any node that is not a child level gets the layer items back, with add-layer and
                // delete-layer enabled again.
                IsShowMenuItem(System.Windows.Visibility.Visible);
                IsShowMenuItemMenu(System.Windows.Visibility.Collapsed);

                MenuItem_AddLayer.IsEnabled = true;
                MenuItem_DeleteLayer.IsEnabled = true;
            }
        }
        /// <summary>
        /// Hides the layer-level items. The shape-level items keep their current state.
        /// </summary>
        void MenuItemRight_Click(object sender, MouseButtonEventArgs e)
        {
            IsShowMenuItem(System.Windows.Visibility.Collapsed);
        }

        /// <summary>
        /// 拷贝菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies a whole layer. The copy's NodeIndexMark is one more than the largest among
            // the roots, or 1 when there are no roots: roots marked 1, 2 and 5 give the copy 6.
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            if (tvTemp == null)
                return;
            var collection = tvMenu.ItemsSource as ObservableCollection<TreeViewNode>;
            int maxID = 0;
            if (collection.Count() > 0)
            {
                maxID = collection.Max(x => x.NodeIndexMark) + 1;
            }
            else
            {
                maxID = 1;
            }
            TreeViewNode copy = new TreeViewNode();
            copy = copy.CloneNode(tvTemp) as TreeViewNode;
            copy.NodeIndexMark = maxID;
            // The name uses the pre-incremented static SurveyAreaIndex, which is shared with
            // AddLayer_Click. If the index is 3, the name ends in 4 and the index stays at 4.
            copy.NodeName = TreeViewNode.newLayerName + ++TreeViewNode.SurveyAreaIndex;
            collection.Add(copy);
            
            // ContainerFromItem returns null when no container has been generated yet for an item,
            // hence the null checks. When both containers exist, the selection moves from the
            // source layer to the copy.
            TreeViewItem curNodeItem = tvMenu.ItemContainerGenerator.ContainerFromItem(tvTemp) as TreeViewItem;
            if (curNodeItem != null)
            {
                curNodeItem.IsSelected = false;
            }
            TreeViewItem newlyItem = tvMenu.ItemContainerGenerator.ContainerFromItem(copy) as TreeViewItem;
            if (newlyItem != null)
            {
                newlyItem.IsSelected = true;
            }

            // One h<string> is built from each child's NodeMarkString. The list is serialized to
            // JSON and sent to the page's "cloneEnity" function.
            List<object> list = new List<object>();
            foreach (var item in tvTemp.ChildNode)
            {
                h<String> h1 = new h<string> (item.NodeMarkString);
                list.Add(h1);
            }

            JsSend.SurveyAreaPlanningScriptAsync("cloneEnity", JsonConvert.SerializeObject(list));
        }
        /// <summary>
        /// 菜单拷贝
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies a single shape inside its own layer, so it needs the selected node to have a
            // Parent. The copy gets the parent's largest NodeIndexMark plus 1 and the original
            // name with the CopyName suffix added.
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            if (tvTemp == null)
                return;

            int maxID = 0;
            if (tvTemp.Parent.ChildNode.Count() > 0)
            {
                maxID = tvTemp.Parent.ChildNode.Max(x => x.NodeIndexMark) + 1;
            }
            else
            {
                maxID = 1;
            }
            TreeViewNode copy = new TreeViewNode();
            copy = copy.CloneNode(tvTemp) as TreeViewNode;
            copy.NodeIndexMark = maxID;
            copy.NodeName = tvTemp.NodeName + CopyName;
            tvTemp.Parent.ChildNode.Add(copy);
            List<object> list = new List<object>();
            // Only the source shape's ID is sent to "cloneEnity", as a one-element list.
            h<String> h1 = new h<string>(tvTemp.NodeMarkString);
            list.Add(h1);
            JsSend.SurveyAreaPlanningScriptAsync("cloneEnity", JsonConvert.SerializeObject(list));

        }
        /// <summary>
        /// 菜单删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            //菜单节点删除
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            if (tvTemp != null)
            {
                // DeleteWindow(false) confirms before anything is removed. The node leaves the
                // tree first, and then its ID, captured beforehand, is sent to the page's
                // "deleateEnitiy" function.
                new DeleteWindow(false)
                {
                    ConfirmBtnAction = (param) =>
                    {
                        tvTemp.DeleteNode();

                        JsSend.SurveyAreaPlanningScriptAsync("deleateEnitiy", tvTemp.NodeMarkString);
                    },
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow,
                }.ShowDialog();
            }
        }
        /// <summary>
        /// 导出菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemmMenuExport_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            // Exports one shape by sending a one-element JSON array, such as ["id1"], to
            // "givKmlInfo". This is the same function the layer export uses with all of a layer's
            // IDs. A node must be selected.
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            List<string> list = new List<string>();
            list.Add(tvTemp.NodeMarkString);
            JsSend.SurveyAreaPlanningScriptAsync("givKmlInfo",JsonConvert.SerializeObject(list));
        }
        /// <summary>
        /// 菜单剪切
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuCut_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            
            // Cutting only records positions and removes nothing yet. For a shape, the helper
            // stores its parent's root index and its position among the siblings. For a layer, the
            // child index is null, so a later paste stops with a notice.
            SurveyAreaPlanHelper.CurrentCutSelectIndex = GetCurrNodeIndex();
            SurveyAreaPlanHelper.CurrentCutSelectChildIndex = GetCurrChildNodeIndex();
        }
        /// <summary>
        /// 菜单属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuProperty_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            // Polygons go to the page's "changeStyle" function, and every other node type goes to
            // "getPointId". A node must be selected.
            var treeNode = tvMenu.SelectedItem as TreeViewNode;
            if (treeNode.IconTpye == IconType.Plygion)
                JsSend.SurveyAreaPlanningScriptAsync("changeStyle", treeNode.NodeMarkString);
            else
                JsSend.SurveyAreaPlanningScriptAsync("getPointId", treeNode.NodeMarkString);
        }
        /// <summary>
        /// 菜单编辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuEdit_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;

            // Only polygons are sent for editing, which matches SetContextMenu enabling the edit
            // item for polygons alone.
            if (tvTemp.IconTpye == IconType.Plygion)
                JsSend.SurveyAreaPlanningScriptAsync("editPolygonC", tvTemp.NodeMarkString);
        }
        /// <summary>
        /// 菜单扩张
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuExpend_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            TreeViewNode tvTemp = tvMenu.SelectedItem as TreeViewNode;
            // DistanceWindow is given the shape ID. Its confirm parameter is forwarded unchanged
            // to the page's "expandPolygon" function.
            new DistanceWindow()
            {
                ConfirmBtnAction = (param) =>
                {
                    JsSend.SurveyAreaPlanningScriptAsync("expandPolygon", param);
                },
                Id = tvTemp.NodeMarkString,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
            }.ShowDialog();
        }

        /// <summary>
        /// 菜单分割
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuSegmentation_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            var treeNode = tvMenu.SelectedItem as TreeViewNode;
            var win = new SegmentationWindow();
            win.ConfirmBtnAction = (json) =>
            {
                JsSend.SurveyAreaPlanningScriptAsync("division", json);
            };
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Owner = Application.Current.MainWindow;
            win.Id = treeNode.NodeMarkString;
            // When no area is cached on the node, the page is asked for it through "getErea" and
            // the window opens without an area value. The Getarea handler stores a value in the
            // selected node's TotalArea, so a later open fills the box from that cache.
            if (string.IsNullOrEmpty(treeNode.TotalArea))
            {
                JsSend.SurveyAreaPlanningScriptAsync("getErea", treeNode.NodeMarkString);
            }
            else
            {
                win.totalAreaTb.Text = treeNode.TotalArea;
            }
            win.ShowDialog();


        }
        /// <summary>
        /// 导出项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemExport_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }

            List<string> list = new List<string>();
            // Collects the IDs of every shape in the selected layer, so layer children a and b are
            // sent as ["a","b"]. A node must be selected.
            foreach (var item in (tvMenu.SelectedItem as TreeViewNode).ChildNode)
            {
                list.Add(item.NodeMarkString);
            }
            JsSend.SurveyAreaPlanningScriptAsync("givKmlInfo", JsonConvert.SerializeObject(list));
        }
        /// <summary>
        /// 导入项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemImport_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "kml文件(*.kml)|*.kml";
            // The whole KML file is read into one string and passed to the page's "daoru"
            // function. Parsing the file is left to the page.
            if (openFile.ShowDialog() == true)
            {
                // The script call escapes the text as a JS string literal.
                var str = System.IO.File.ReadAllText(openFile.FileName);
                var treeNode = tvMenu.SelectedItem as TreeViewNode;

                JsSend.SurveyAreaPlanningScriptAsync("daoru", str);
            }
        }
        /// <summary>
        /// 粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMenuPaste_Click(object sender, RoutedEventArgs e)
        {

            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            var collection = tvMenu.ItemsSource as ObservableCollection<TreeViewNode>;
            // Both cut indexes must be set. A cut made on a layer leaves the child index null and
            // ends here.
            if (SurveyAreaPlanHelper.CurrentCutSelectChildIndex == null || SurveyAreaPlanHelper.CurrentCutSelectIndex == null)
            {
                MyMessageBox.Show("没有剪切的kml文件", "提示");
                return;
            }
            int nodeIndex = GetCurrNodeIndex() ?? 0;

            //同一个节点不做移动
            if (GetCurrNodeIndex() != SurveyAreaPlanHelper.CurrentCutSelectIndex)
            {
                TreeViewNode insertNode = collection[nodeIndex];
                // The moved shape's NodeIndexMark becomes one more than the target layer's child
                // count: a layer with 3 shapes gives 4.
                int insertTo = insertNode.ChildNode.Count + 1;
                TreeViewNode newNode = collection[SurveyAreaPlanHelper.CurrentCutSelectIndex ?? 0];
                TreeViewNode currNode = newNode.ChildNode[SurveyAreaPlanHelper.CurrentCutSelectChildIndex ?? 0];
                // The shape leaves its source layer. It is rebuilt as a new TreeViewNode under
                // insertNode, keeping its name, level, icon type and map ID.
                newNode.ChildNode.Remove(currNode);
                TreeViewNode hasAdd = new TreeViewNode(insertNode, currNode.NodeName, currNode.Level, true, currNode.IconTpye, -1);
                hasAdd.NodeMarkString = currNode.NodeMarkString;
                hasAdd.NodeIndexMark = insertTo;
            }
            // Clearing both indexes means each cut can be pasted only once.
            SurveyAreaPlanHelper.CurrentCutSelectIndex = null;
            SurveyAreaPlanHelper.CurrentCutSelectChildIndex = null;

        }

        /// <summary>
        /// 得到当前父节点
        /// </summary>
        /// <returns></returns>
        public int? GetCurrNodeIndex()
        {
            // Returns the root position of the selected layer, or of the selected shape's parent.
            // Any other level gives 0, and a node not found gives IndexOf's -1. A node must be
            // selected, because Level is read without a null check.
            int index = 0;
            TreeViewNode selectNode = tvMenu.SelectedItem as TreeViewNode;
            var rootNode = tvMenu.ItemsSource as ObservableCollection<TreeViewNode>;
            if (selectNode.Level == level.LevelParent)
            {
                index = rootNode.IndexOf(selectNode);
            }
            else if (selectNode.Level == level.LevelChild)
            {
                index = rootNode.IndexOf(selectNode.Parent);
            }
            return index;
        }

        /// <summary>
        /// 得到当前子结点删除索引
        /// </summary>
        /// <returns></returns>
        public int? GetCurrChildNodeIndex()
        {
            // Returns null when there is no tree, no selection, or the selection is not a child
            // node. Otherwise it returns the node's position in its parent's ChildNode, which must
            // be an ObservableCollection<TreeViewNode>.
            int? index=null;
            if (tvMenu == null)
            {
                return null;
            }
            TreeViewNode selectNode = tvMenu.SelectedItem as TreeViewNode;
            if (selectNode == null)
            {
                return null;
            }

            if (selectNode != null && selectNode.Level == level.LevelChild)
            {
                ObservableCollection<TreeViewNode> childNodes = selectNode.Parent.ChildNode as ObservableCollection<TreeViewNode>;
                index = childNodes.IndexOf(selectNode);
            }
            return index;
        }

        private void MenuItemPlaneMark_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            // Starts point drawing on the page with an empty argument. The page reports the new
            // shape back through the NewPolygonID message handled above.
            JsSend.SurveyAreaPlanningScriptAsync("startNewPoint", "");
        }

        private void MenuItemVectorPlane_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            // Starts polygon drawing on the page in the same way, with an empty argument.
            JsSend.SurveyAreaPlanningScriptAsync("startNewPolygon", "");
        }

        private void AddLayer_Click()
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }

            //修改布局
            ObservableCollection<TreeViewNode> collection = tvMenu.ItemsSource as ObservableCollection<TreeViewNode>;
            // Each root name is read from the fifth character onward as an integer. A name whose
            // text from index 4 is "12" adds 12, and names that do not parse, or are shorter than
            // four characters, are skipped.
            List<int> areaNameIdList = new List<int>();
            foreach (var ele in collection)
            {
                try
                {
                    int areaNameId = Convert.ToInt32(ele.NodeName.Substring(4));
                    areaNameIdList.Add(areaNameId);
                }
                catch { }
            }
            // Numbering comes from the shared static SurveyAreaIndex, not from the names collected
            // above. A parent of null with LevelParent makes the node a root layer.
            TreeViewNode new_node = new TreeViewNode(null, TreeViewNode.newLayerName + ++TreeViewNode.SurveyAreaIndex, level.LevelParent, -1);
            collection.Add(new_node);

            // The new layer is the last item in the collection, so it is selected and allowed to
            // take drops, provided its container already exists.
            TreeViewItem curNodeItem = tvMenu.ItemContainerGenerator.ContainerFromItem(collection[collection.Count - 1]) as TreeViewItem;
            if (curNodeItem != null)
            {
                curNodeItem.IsSelected = true;
                curNodeItem.AllowDrop = true;
            }

            // Collapses every root whose container exists, so only the layer list stays in view
            // after adding.
            foreach (TreeViewNode node in collection)
            {
                TreeViewItem curNodeItemTemp = tvMenu.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
                if (curNodeItemTemp != null)
                {
                    curNodeItemTemp.IsExpanded = false;
                }
            }
        }

        private void MenuItem_AddLayer_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditStatus)
            {
                MyMessageBox.Show("编辑模式中不允许编辑以外的操作", "提示");
                return;
            }
            // AddLayer_Click repeats the IsEditStatus check, so this first check only shows the
            // notice earlier.
            AddLayer_Click();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reloads the map page in the browser. This starts a fresh page while the tree keeps
            // its nodes.
            wbrMap.Load("http://map.example/test_area.html");
        }
    }
}
