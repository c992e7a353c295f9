/*
 * Shows a dialog that adds a project worker or edits an existing one, chosen by WindowType. In
 * edit mode, loading copies WorkerInfo into the text boxes and role combo. Confirm validates all
 * five inputs, writes a UserEntity through a short-lived ProjectManageDataContext, reloads the
 * worker manage view model from the database and closes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SollaDex.Device;
using SollaDex.Helper;
using SollaDex.Model.Mvvm;
using SollaDex.ProjectManageEntities;
using SollaDex.UI.Control;
using SollaDex.ViewModel;

namespace SollaDex.UI.LeftFrame.ProjectManagement {
    public partial class ModifyProjectWorkerWindow : Window {

        /// <summary>
        /// Worker being edited; its Id locates the stored UserEntity and its fields prefill the
        /// inputs in edit mode.
        /// </summary>
        public ProjectWorkerModel WorkerInfo { get; set; }

        /// <summary>
        /// 1 add  2 modify
        /// </summary>
        public int WindowType { get; set; } = 1;

        public ModifyProjectWorkerWindow() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (this.WindowType == 1) {
                this.tbTitle.Text = "添加人员";
            } else if (this.WindowType == 2) {
                this.tbTitle.Text = "编辑人员";
                if (this.WorkerInfo != null) {
                    this.txtCameraSn.Text = this.WorkerInfo.CameraSn;
                    this.txtDroneNo.Text = this.WorkerInfo.DroneNo;
                    this.txtGroupName.Text = this.WorkerInfo.GroupName;
                    this.txtName.Text = this.WorkerInfo.Name;
                    this.cboUserRole.Text = this.WorkerInfo.Role;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e) {

            // Whitespace-only input counts as empty; any blank field shows a prompt and leaves the
            // window open.
            if (string.IsNullOrWhiteSpace(this.txtName.Text) ||
              string.IsNullOrWhiteSpace(this.txtGroupName.Text) ||
              string.IsNullOrWhiteSpace(this.cboUserRole.Text) ||
             string.IsNullOrWhiteSpace(this.txtCameraSn.Text) ||
             string.IsNullOrWhiteSpace(this.txtDroneNo.Text)
                ) {
                MyMessageBox.Show("请填写完整信息", "提示");
                return;
            }

            // For a WindowType other than 1 or 2, confirm does nothing and the window stays open.
            if (WindowType == 1) {
                // A new worker gets the same current time for creation and joining; text values
                // are stored as typed, without trimming.
                UserEntity userEntity = new UserEntity {
                    CameraSn = this.txtCameraSn.Text,
                    CreatedTime = DateTime.Now,
                    DroneSn = this.txtDroneNo.Text,
                    GroupName = this.txtGroupName.Text,
                    JoinTime = DateTime.Now,
                    UserName = this.txtName.Text,
                    UserRole = this.cboUserRole.Text,
                };
                using (ProjectManageDataContext db = new ProjectManageDataContext(ProjectManageDataContext.DbPath)) {
                    db.Users.Add(userEntity);
                    db.SaveChanges();
                }
                // Reload so the worker list includes the new row.
                ViewModelLocator.LocatorInstance().ProjectWorkerManage.LoadDataFromDb();               
                this.Close();
            } else if(WindowType == 2) {
                using (ProjectManageDataContext db = new ProjectManageDataContext(ProjectManageDataContext.DbPath)) {
                    // Edit looks up the stored row by WorkerInfo.Id; when it is missing, nothing
                    // is saved, but the list still reloads and the window closes.
                    UserEntity entity = db.Users.Find(this.WorkerInfo.Id);
                    if (entity!=null) {
                        entity.CameraSn = this.txtCameraSn.Text.Trim();
                        entity.DroneSn = this.txtDroneNo.Text.Trim();
                        entity.GroupName = this.txtGroupName.Text.Trim();
                        // Only UpdatedTime is stamped on edit; CreatedTime and JoinTime keep their
                        // stored values.
                        entity.UpdatedTime = DateTime.Now;
                        entity.UserName = this.txtName.Text.Trim();
                        // Text boxes are trimmed on edit, while the role is taken from the combo
                        // text as is.
                        entity.UserRole=this.cboUserRole.Text;
                        db.SaveChanges();
                    }
                }
                ViewModelLocator.LocatorInstance().ProjectWorkerManage.LoadDataFromDb();
                this.Close();
            }
        }

        private void Border_MouseMove(object sender, MouseEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                DragMove();
            }
        }
    }
}
