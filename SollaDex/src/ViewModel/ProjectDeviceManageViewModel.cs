/*
 * Backs the device list page. LoadDataFromDb fills DeviceData from the project database, and three
 * lazily created commands reload it, open the add dialog, or open the edit dialog for one row. The
 * edit command looks its row up by Id in DeviceData, so it opens nothing until a load has put that
 * device in the list.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SollaDex.Model.Mvvm;
using SollaDex.UI.LeftFrame.ProjectManagement;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace SollaDex.ViewModel
{
    public class ProjectDeviceManageViewModel : ViewModelBase
    {
        public ObservableCollection<ProjectDeviceModel> DeviceData { get; set; } = new ObservableCollection<ProjectDeviceModel>();

        private ICommand loadedCommand, newDeviceCommand, updateDeviceCommand;

        public void LoadDataFromDb()
        {
            try
            {
                // Cleared before querying, so a repeated load replaces the rows instead of
                // appending them. A failed query leaves the list empty, and the error is only
                // logged.
                this.DeviceData.Clear();
                using (var context = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                {
                    // A left join on UserId, so devices with no matching user are still listed.
                    var list = (from d in context.Devices
                                join u in context.Users on d.UserId equals u.Id into du
                                from u in du.DefaultIfEmpty()
                                select new ProjectDeviceModel
                                {
                                    Id = d.Id,
                                    CameraModel = d.CameraModel,
                                    CameraSn = d.CameraSn,
                                    DroneModel = d.DroneModel,
                                    User = u.UserName
                                }).ToList();
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Index is a 1-based row number in load order, not the database Id: the
                        // third device read gets 3.
                        list[i].Index = i + 1;
                        this.DeviceData.Add(list[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("LoadDataFromDb error, " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        public ICommand LoadedCommand
        {
            get { return this.loadedCommand ?? (this.loadedCommand = new RelayCommand(() => this.LoadDataFromDb())); }
        }

        public ICommand NewDeviceCommand
        {
            get { return this.newDeviceCommand ?? (this.newDeviceCommand = new RelayCommand(() => new ModifyProjectDeviceWindow { WindowType = 1 }.ShowDialog())); }
        }

        public ICommand UpdateDeviceCommand
        {
            get
            {
                return this.updateDeviceCommand ?? (this.updateDeviceCommand = new RelayCommand<object>(s =>
                {
                    // The command parameter must convert to an int device Id, a number or a
                    // numeric string. If no loaded row has that Id, no window opens.
                    var id = Convert.ToInt32(s);
                    var find = this.DeviceData.FirstOrDefault(x => x.Id == id);
                    if (find != null)
                    {
                        new ModifyProjectDeviceWindow { WindowType = 2, DeviceInfo = find }.ShowDialog();
                    }
                }));
            }
        }
    }
}
