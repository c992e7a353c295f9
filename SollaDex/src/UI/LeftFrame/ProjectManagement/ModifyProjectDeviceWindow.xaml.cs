/*
 * Shows a dialog that adds a camera device record or edits an existing one, depending on
 * WindowType. On load it fills the camera model list from the supported devices and the user list
 * from the project database, and in edit mode copies DeviceInfo into the inputs. Choosing a camera
 * model refills the drone list. Confirm validates the inputs, writes a DeviceEntity, reloads the
 * device manage view model from the database and closes.
 */
using Newtonsoft.Json;
using SollaDex.Device;
using SollaDex.Helper;
using SollaDex.Model.Mvvm;
using SollaDex.ProjectManageEntities;
using SollaDex.UI.Control;
using SollaDex.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace SollaDex.UI.LeftFrame.ProjectManagement {
    public partial class ModifyProjectDeviceWindow : Window {
        /// <summary>
        /// Row being edited; in edit mode its Id locates the stored entity and its fields prefill
        /// the inputs.
        /// </summary>
        public ProjectDeviceModel DeviceInfo { get; set; }

        /// <summary>
        /// 1 add  2 modify
        /// </summary>
        public int WindowType { get; set; } = 1;

        /// <summary>
        /// Supported devices; the camera model handler searches it by NoteName to find that model's
        /// drones.
        /// </summary>
        private List<SupportDevice> devices = new List<SupportDevice>();
        /// <summary>
        /// Users read from the database, kept so confirm can map the chosen user name back to its
        /// Id.
        /// </summary>
        private List<UserEntity> users = new List<UserEntity>();

        public ModifyProjectDeviceWindow() {
            InitializeComponent();
        }

        private void Border_MouseMove(object sender, MouseEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                DragMove();
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e) {
            // Whitespace-only input counts as empty, so all four fields need real text before
            // anything is saved.
            if (string.IsNullOrWhiteSpace(this.cboCameraModel.Text) ||
                string.IsNullOrWhiteSpace(this.txtCameraSn.Text) ||
                string.IsNullOrWhiteSpace(this.cboDrone.Text) ||
                string.IsNullOrWhiteSpace(this.cboUser.Text)
                ) {
                MyMessageBox.Show("请填写完整信息", "提示");
                return;
            }
            if (this.WindowType == 1) {
                DeviceEntity de = new DeviceEntity {
                    CameraModel = this.cboCameraModel.Text,
                    CameraSn = this.txtCameraSn.Text.Trim(),
                    DroneModel = this.cboDrone.Text, 
                    UserId = users.FirstOrDefault(s=>s.UserName == this.cboUser.Text)?.Id ?? 0
                };
                using (ProjectManageDataContext db = new ProjectManageDataContext(ProjectManageDataContext.DbPath)) {
                    db.Devices.Add(de);
                    db.SaveChanges();
                }
                // Reload so the device list picks up the new row.
                ViewModelLocator.LocatorInstance().ProjectDeviceManage.LoadDataFromDb();
            } else if (this.WindowType == 2) {
                using (ProjectManageDataContext db = new ProjectManageDataContext(ProjectManageDataContext.DbPath)) {
                    // If the record is gone, nothing is written, but the list still reloads and
                    // the window closes.
                    DeviceEntity entity = db.Devices.Find(this.DeviceInfo.Id);
                    if (entity != null) {
                        entity.CameraModel = this.cboCameraModel.Text;
                        entity.CameraSn = this.txtCameraSn.Text.Trim();
                        entity.DroneModel = this.cboDrone.Text;
                        entity.UserId = users.FirstOrDefault(s => s.UserName == this.cboUser.Text)?.Id ?? 0;
                        db.SaveChanges();
                    }
                }
                ViewModelLocator.LocatorInstance().ProjectDeviceManage.LoadDataFromDb();
            }
            // For a WindowType other than 1 or 2, confirm only closes the window.
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Lists are filled before any text is assigned, so edit-mode values can match entries.
            InitComboBoxItems();
            if (this.WindowType == 1) {
                this.tbTittle.Text = "添加设备";
            } else if (this.WindowType == 2) {
                this.tbTittle.Text = "编辑设备";
                if (this.DeviceInfo != null) {
                    this.cboCameraModel.Text = this.DeviceInfo.CameraModel;
                    this.cboUser.Text = this.DeviceInfo.User;
                    this.txtCameraSn.Text = this.DeviceInfo.CameraSn;
                    // If assigning the camera model selects an entry, the selection handler clears
                    // and refills cboDrone, so the drone text is assigned last to keep it.
                    this.cboDrone.Text = this.DeviceInfo.DroneModel;
                }
            }
        }

        /// <summary>
        /// Clears the backing lists and combo items first, so a repeat call does not duplicate
        /// entries.
        /// </summary>
        private void InitComboBoxItems() {
            this.devices.Clear();
            this.users.Clear();
            this.cboUser.Items.Clear();           
            this.cboCameraModel.Items.Clear();
            this.cboDrone.Items.Clear();
            devices.AddRange(SupportDevice.GetSupportDeviceList());
            foreach (var i in devices) {
                this.cboCameraModel.Items.Add(i.NoteName);
            }
            using (ProjectManageDataContext db = new ProjectManageDataContext(ProjectManageDataContext.DbPath)) {
                users.AddRange(db.Users.ToList());
                foreach (var i in users) {
                    this.cboUser.Items.Add(i.UserName);
                }
            }
        }

        /// <summary>
        /// Empties cboDrone and refills it with the drone names of the supported device whose
        /// NoteName equals the selected model.
        /// </summary>
        private void cboCameraModel_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var model = (sender as ComboBox).SelectedItem.ToString();
            this.cboDrone.Items.Clear();
            var drones = devices.FirstOrDefault(s => s.NoteName == model).Drones;
            if (drones != null) {
                foreach (var i in drones) {
                    this.cboDrone.Items.Add(i.Name);
                }
            }
        }
    }
}
