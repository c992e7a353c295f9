/*
 * Provides one dialog that creates or renames nodes in the project task trees held by the shared
 * ProjectTask view model, and the integer WindowType chooses among ten modes. The caller sets
 * WindowType, CurrentObjectId and, for renames, the Old* values before the window loads.
 * Window_Loaded then sets the titles, hides or fills the device, worker and date inputs, and
 * prefills the old values. On confirm, btnConfirm_Click checks the inputs for the mode, then adds
 * new SurveyAreaTreeNodeModel nodes or edits nodes found by id, and closes. Survey areas and
 * polygons are kept as linked twins across trees through their Related*Id fields, so creating or
 * renaming one also updates its partners.
 */
using SollaDex.Model.Mvvm;
using SollaDex.ProjectManageEntities;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.ProjectManagement;
using SollaDex.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// ModifySurveyAreaWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ModifySurveyAreaWindow : Window
    {
        /// <summary>
        /// Device records loaded by InitComboBoxItems, of which only CameraSn reaches the combo
        /// box; the list is cleared on each load so entries don't pile up.
        /// </summary>
        List<DeviceEntity> devices = new List<DeviceEntity>();
        /// <summary>
        /// User records loaded alongside the devices; only UserName is shown in the worker combo
        /// box.
        /// </summary>
        List<UserEntity> users = new List<UserEntity>();

        public ModifySurveyAreaWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Members start at 1, so each one equals the integer code that WindowType is compared
        /// against; for example, RenameRegionFlightArea is 4, the polygon rename mode.
        /// </summary>
        public enum WindowTypeEnum
        {
            NewRegion = 1, RenameRegion, AddRegionFlightArea, RenameRegionFlightArea, AddRegionRoute1,
            RenameRegionRoute1, NewControlPoint, RenameControlPoint, AddRegionRoute2, RenameRegionRoute2
        }

        /// <summary>
        /// 窗口类型
        /// 1:新建测区
        /// 2：重命名测区
        /// 3：新建多边形区域
        /// 4：重命名多边形区域
        /// 5：新建直线路径
        /// 6：重命名直线路径
        /// 7：新建像控点
        /// 8：重命名像控点
        /// 9：创建飞行轨迹
        /// 10：重命名飞行轨迹
        /// </summary>
        public int WindowType { get; set; }

        /// <summary>
        /// 原名称
        /// </summary>
        public string OldName { get; set; }

        /// <summary>
        /// 原作业员
        /// </summary>
        public string OldOperateWorker { get; set; }

        /// <summary>
        /// 原设备
        /// </summary>
        public string OldDeviceSn { get; set; }

        /// <summary>
        /// 选中项ID
        /// </summary>
        public string CurrentObjectId { get; set; }

        /// <summary>
        /// 原时间
        /// </summary>
        public DateTime? OldOperateTime { get; set; }

        /// <summary>
        /// 取消按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing here changes no tree, so the view model stays as it was.
            this.Close();
        }

        /// <summary>
        /// 确定按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Every branch checks its inputs first and returns before Close on failure, so the
            // dialog stays open for correction; a WindowType outside 1–10 matches no branch and
            // just closes.
            if (WindowType == 1)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }

                // A new survey area becomes three nodes with separate GUIDs that share the typed
                // name: the planned area under FlightArea, a control-point area under
                // ControlPointPreSet and a finished area under FlightAreaFinished.
                var node = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), NodeType = NodeTypeEnum.SubNode1, ParentId = NodeId.FlightArea };
                var node1 = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), NodeType = NodeTypeEnum.SubNode1, ParentId = NodeId.ControlPointPreSet };
                var node2 = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), NodeType = NodeTypeEnum.SubNode2, ParentId = NodeId.FlightAreaFinished };

                // With ids A, B, C for node, node1 and node2, A points to B through
                // RelatedControlPointAreaId and to C through RelatedSurveyAreaId, while B and C
                // both point back to A through RelatedSurveyAreaId; modes 2 and 3 follow these
                // links.
                node.RelatedControlPointAreaId = node1.Id;
                node1.RelatedSurveyAreaId = node.Id;
                node2.RelatedSurveyAreaId = node.Id;
                node.RelatedSurveyAreaId = node2.Id;

                // Indexes [0] and [1] need those root nodes to exist already: node1 goes under the
                // first control-point root, node under the first survey-area root and node2 under
                // the second.
                ViewModelLocator.LocatorInstance().ProjectTask.ControlPointData[0].Children.Add(node1);
                ViewModelLocator.LocatorInstance().ProjectTask.SurveyAreaData[0].Children.Add(node);
                ViewModelLocator.LocatorInstance().ProjectTask.SurveyAreaData[1].Children.Add(node2);
            }
            else if (WindowType == 2)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }

                // The index given to FindNodeById matches where mode 1 placed each node: 0 for the
                // planned area, 1 for the control-point twin reached through
                // RelatedControlPointAreaId, and 2 for the finished twin reached through
                // RelatedSurveyAreaId; renaming all three keeps their names in step.
                var node = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 0);
                if (node != null)
                {
                    node.DisplayName = txtAreaName.Text;
                }
                var node1 = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(node.RelatedControlPointAreaId, 1);
                if (node1 != null)
                {
                    node1.DisplayName = txtAreaName.Text;
                }
                var node2 = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(node.RelatedSurveyAreaId, 2);
                if (node2 != null)
                {
                    node2.DisplayName = txtAreaName.Text;
                }
            }
            else if (WindowType == 3)
            {
                // Polygon modes also require a camera serial, a worker and a date, since only
                // modes 3 and 4 show those inputs.
                if (string.IsNullOrEmpty(txtAreaName.Text) || string.IsNullOrEmpty(cboCameraSn.Text) || string.IsNullOrEmpty(cboOperateWorker.Text) || !dpTime.SelectedDate.HasValue)
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }

                // The polygon goes under the selected survey area, whose id is CurrentObjectId,
                // and carries the chosen device, worker and date.
                var data = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), ParentId = CurrentObjectId, DeviceSn = cboCameraSn.Text, OperateTime = dpTime.SelectedDate.HasValue ? dpTime.SelectedDate.Value : DateTime.Now, OperateWorker = cboOperateWorker.Text, NodeType = NodeTypeEnum.FlightAreaPolygon };
                var parentNode = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 0);
                if (parentNode != null)
                {
                    parentNode.Children.Add(data);
                }
                // A finished twin is built under the area's finished node, which is found through
                // parentNode.RelatedSurveyAreaId with index 2; the polygon and the twin are then
                // cross-linked through RelatedSurveyAreaId, just as the area nodes are in mode 1.
                var childNode = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), ParentId = parentNode.RelatedSurveyAreaId, OperateTime = dpTime.SelectedDate.HasValue ? dpTime.SelectedDate.Value : DateTime.Now, OperateWorker = cboOperateWorker.Text, NodeType = NodeTypeEnum.FlightAreaPolygonFinished, RelatedSurveyAreaId = data.Id, DeviceSn = cboCameraSn.Text };
                data.RelatedSurveyAreaId = childNode.Id;

                var surveyAreaNode = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(parentNode.RelatedSurveyAreaId, 2);
                if (surveyAreaNode != null)
                {
                    surveyAreaNode.Children.Add(childNode);
                }

                
                // Called after both new nodes are added; no other mode in this handler calls it.
                ViewModelLocator.LocatorInstance().ProjectTask.LoadStatisticData();
            }
            else if (WindowType == 4)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text) || string.IsNullOrEmpty(cboCameraSn.Text) || string.IsNullOrEmpty(cboOperateWorker.Text) || !dpTime.SelectedDate.HasValue)
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }

                // Renaming a polygon copies the name, worker, device and date onto its finished
                // twin too, found through RelatedSurveyAreaId in index 2, so the pair keeps
                // matching values; SelectedDate.Value has a value because the check above returned
                // otherwise.
                var node = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 0);
                if (node != null)
                {
                    node.DisplayName = txtAreaName.Text;
                    node.OperateWorker = cboOperateWorker.Text;
                    node.DeviceSn = cboCameraSn.Text;
                    node.OperateTime = dpTime.SelectedDate.Value;
                }
                var node1 = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(node.RelatedSurveyAreaId, 2);
                if (node1 != null)
                {
                    node1.DisplayName = txtAreaName.Text;
                    node1.OperateWorker = cboOperateWorker.Text;
                    node1.DeviceSn = cboCameraSn.Text;
                    node1.OperateTime = dpTime.SelectedDate.Value;
                }
                
            }
            else if (WindowType == 5)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }

                // Straight-line paths get no twin and no device, worker or date; they are added
                // only under the node found with index 0.
                var data = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), ParentId = CurrentObjectId, NodeType = NodeTypeEnum.FlightAreaPolyline };
                var parentNode = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 0);
                if (parentNode != null)
                {
                    parentNode.Children.Add(data);
                }
            }
            else if (WindowType == 6)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }
                // In rename modes CurrentObjectId names the node being renamed rather than a
                // parent; only its DisplayName changes, and no linked node is touched.
                var node = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 0);
                if (node != null)
                {
                    node.DisplayName = txtAreaName.Text;
                }
            }
            else if (WindowType == 7)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }

                // Control points go under a node looked up with index 1, the index used for the
                // control-point areas that mode 1 creates.
                var data = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), ParentId = CurrentObjectId, NodeType = NodeTypeEnum.ControlPoint };
                var parentNode = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 1);
                if (parentNode != null)
                {
                    parentNode.Children.Add(data);
                }
            }
            else if (WindowType == 8)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }
                // Uses index 1, as in mode 7, because control points sit in that tree.
                var node = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 1);
                if (node != null)
                {
                    node.DisplayName = txtAreaName.Text;
                }
            }
            else if (WindowType == 9)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }

                // Flight tracks go under a node looked up with index 2, the index used for the
                // finished areas that mode 1 creates.
                var data = new SurveyAreaTreeNodeModel() { DisplayName = txtAreaName.Text, Id = Guid.NewGuid().ToString(), ParentId = CurrentObjectId, NodeType = NodeTypeEnum.FlightAreaPolylineFinish };
                var parentNode = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 2);
                if (parentNode != null)
                {
                    parentNode.Children.Add(data);
                }
            }
            else if (WindowType == 10)
            {
                if (string.IsNullOrEmpty(txtAreaName.Text))
                {
                    MyMessageBox.Show("请输入完整信息", "提示");
                    return;
                }
                // Uses index 2, as in mode 9, because flight tracks sit in that tree.
                var node = ViewModelLocator.LocatorInstance().ProjectTask.FindNodeById(CurrentObjectId, 2);
                if (node != null)
                {
                    node.DisplayName = txtAreaName.Text;
                }
            }

            // Every successful branch ends here; the edits are already applied to the view-model
            // nodes, and the window closes without setting DialogResult.
            this.Close();
        }

        /// <summary>
        /// 弹窗加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Caps the date picker so that no date later than the moment of loading can be chosen.
            dpTime.DisplayDateEnd = DateTime.Now;
            // Modes 3 and 4 are the only ones that keep and fill the device, worker and date
            // inputs; every other mode collapses them.
            if (WindowType == 1)
            {
                HideComboBox();
                tbTitle.Text = "新建测区";
                tbInputTitle.Text = "测区名称";
            }
            else if (WindowType == 2)
            {
                HideComboBox();
                tbTitle.Text = "重命名测区";
                tbInputTitle.Text = "测区名称";
                // Rename modes prefill the current name so the user edits it rather than retyping
                // it.
                this.txtAreaName.Text = OldName;
            }
            else if (WindowType == 3)
            {
                InitComboBoxItems();

                tbTitle.Text = "新建多边形区域";
                tbInputTitle.Text = "多边形区域名称";
            }
            else if (WindowType == 4)
            {
                // InitComboBoxItems clears the combo boxes, so it runs before the old serial and
                // worker are written in below.
                InitComboBoxItems();

                tbTitle.Text = "重命名多边形区域";
                tbInputTitle.Text = "多边形区域名称";
                this.txtAreaName.Text = OldName;
                this.cboCameraSn.Text = OldDeviceSn;
                this.cboOperateWorker.Text = OldOperateWorker;
                // OldOperateTime may be null, which leaves no date selected, and confirm then
                // refuses until a date is picked.
                this.dpTime.SelectedDate = OldOperateTime;
            }
            else if (WindowType == 5)
            {
                HideComboBox();

                tbTitle.Text = "新建直线路径";
                tbInputTitle.Text = "直线路径名称";
            }
            else if (WindowType == 6)
            {
                HideComboBox();

                tbTitle.Text = "重命名直线路径";
                tbInputTitle.Text = "直线路径名称";
                this.txtAreaName.Text = OldName;
            }
            else if (WindowType == 7)
            {
                HideComboBox();
                tbTitle.Text = "添加像控点";
                tbInputTitle.Text = "像控点名称";
            }
            else if (WindowType == 8)
            {
                HideComboBox();
                tbTitle.Text = "重命名像控点";
                tbInputTitle.Text = "像控点名称";
                this.txtAreaName.Text = OldName;
            }
            else if (WindowType == 9)
            {
                HideComboBox();
                tbTitle.Text = "新建飞行轨迹";
                tbInputTitle.Text = "飞行轨迹名称";
            }
            else if (WindowType == 10)
            {
                HideComboBox();
                tbTitle.Text = "重命名飞行轨迹";
                tbInputTitle.Text = "飞行轨迹名称";
                this.txtAreaName.Text = OldName;
            }
        }

        /// <summary>
        /// 隐藏相机与作业员ComboBox
        /// </summary>
        private void HideComboBox()
        {
            // Collapsed, unlike Hidden, also frees the layout space taken by the three label and
            // input pairs.
            tbOperateWorker.Visibility = Visibility.Collapsed;
            tbInputDeviceSn.Visibility = Visibility.Collapsed;
            cboCameraSn.Visibility = Visibility.Collapsed;
            cboOperateWorker.Visibility = Visibility.Collapsed;
            tbOperateTime.Visibility = Visibility.Collapsed;
            dpTime.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 初始化CombobBoX内容
        /// </summary>
        private void InitComboBoxItems()
        {
            // Clearing both lists and both Items collections first means each call starts from an
            // empty state.
            devices.Clear();
            users.Clear();
            cboOperateWorker.Items.Clear();
            cboCameraSn.Items.Clear();

            // ToList reads all device rows before the using block disposes the context; the users
            // are read through a second, separate context.
            using (var db = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
            {
                devices.AddRange(db.Devices.ToList());
                foreach (var item in devices)
                {
                    cboCameraSn.Items.Add(item.CameraSn);
                }
            }

            using (var db = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
            {
                users.AddRange(db.Users.ToList());
                foreach (var item in users)
                {
                    cboOperateWorker.Items.Add(item.UserName);
                }
            }
        }
    }
}
