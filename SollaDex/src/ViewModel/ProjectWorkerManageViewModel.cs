/*
 * Shows the project's workers from the project-management database as an observable list for the
 * view, with commands to reload, delete, edit and create workers. LoadDataFromDb empties
 * WorkerData and refills it from the Users table. Both the loaded command and a confirmed delete
 * call it. Delete removes the user and the devices whose UserId matches, all in one SaveChanges.
 * Edit and new open ModifyProjectWorkerWindow as a modal dialog: WindowType 2 with the loaded
 * worker for edit, and WindowType 1 for new.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using SollaDex.Model.Mvvm;
using System.Linq;
using SollaDex.UI.LeftFrame.ProjectManagement;
using System;
using SollaDex.ProjectManageEntities;
using System.Collections.Generic;
using SollaDex.UI.Control;

namespace SollaDex.ViewModel
{
    public class ProjectWorkerManageViewModel : ViewModelBase
    {
        /// <summary>
        /// 项目成员
        /// </summary>
        public ObservableCollection<ProjectWorkerModel> WorkerData { get; set; } = new ObservableCollection<ProjectWorkerModel>();
        
        /// <summary>
        /// Each command property builds its RelayCommand once, on its first get, and stores it
        /// here. Later gets return that same instance.
        /// </summary>
        private ICommand loadedCommand, deleteWorkerCommand, updateWorkerCommand, newWorkerCommand;
        
        public ProjectWorkerManageViewModel()
        {
            
        }

        public void LoadDataFromDb()
        {
            try
            {
                // The list is cleared before the query. A failed query therefore leaves it empty,
                // because the catch below only logs.
                this.WorkerData.Clear();
                using (var context = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                {
                    // ToList finishes the query while the context is still open. Rows are then
                    // added one by one, so each addition raises a change notification for the
                    // bound view.
                    context.Users.Select(x => new ProjectWorkerModel
                    {
                        CameraSn = x.CameraSn,
                        DroneNo = x.DroneSn,
                        GroupName = x.GroupName,
                        JoinTime = x.JoinTime,
                        Name = x.UserName,
                        Role = x.UserRole,
                        Id = x.Id
                    }).ToList().ForEach(s => { this.WorkerData.Add(s); });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. The caller gets no sign that loading
                // failed.
                Log.Error("LoadDataFromDb error, " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 用户管理页面初始化命令
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return this.loadedCommand ?? (this.loadedCommand = new RelayCommand(() =>
                {
                    this.LoadDataFromDb();
                }));
            }
        }

        /// <summary>
        /// 删除项目成员命令
        /// </summary>
        public ICommand DeleteWorkerCommand
        {
            get
            {
                return this.deleteWorkerCommand ?? (this.deleteWorkerCommand = new RelayCommand<object>(s =>
                {
                    // The command parameter may be a boxed number or a numeric string: 5 and "5"
                    // both give 5. A null parameter gives 0.
                    var id = Convert.ToInt32(s);
                    if (MyMessageBox.ShowYesNo("是否删除该用户？", "提示"))
                    {
                        using (var context = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                        {
                            // Find looks up by key. If no user has this id, nothing is removed and
                            // the list is not reloaded.
                            var el = context.Users.Find(id);
                            if (el != null)
                            {
                                context.Users.Remove(el);
                                // Devices are matched on the found user's Id. Their removal is
                                // saved in the same SaveChanges as the user's.
                                var devices = context.Devices.Where(x => x.UserId == el.Id).ToList();
                                // ToList does not return null. The count check only skips
                                // RemoveRange when the user has no devices.
                                if (devices != null && devices.Count > 0)
                                {
                                    context.Devices.RemoveRange(devices);
                                }
                                context.SaveChanges();
                                // The list is reloaded after saving, so the view drops the deleted
                                // row.
                                this.LoadDataFromDb();
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 修改项目成员命令
        /// </summary>
        public ICommand UpdateWorkerCommand
        {
            get
            {
                return this.updateWorkerCommand ?? (this.updateWorkerCommand = new RelayCommand<object>(s =>
                {
                    var id = Convert.ToInt32(s);

                    ProjectWorkerModel find = null;
                    using (var context = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                    {
                        // The worker is read into a new ProjectWorkerModel, with Account set to an
                        // empty string. FirstOrDefault yields null for an unknown id, and then no
                        // window opens.
                        find = context.Users
                            .Where(s1 => s1.Id == id)
                            .Select(s2 => new ProjectWorkerModel
                            {
                                Account = "",
                                CameraSn = s2.CameraSn,
                                DroneNo = s2.DroneSn,
                                GroupName = s2.GroupName,
                                JoinTime = s2.JoinTime,
                                Name = s2.UserName,
                                Id = s2.Id,
                                Role = s2.UserRole
                            }).FirstOrDefault();
                    }

                    if (find != null)
                    {
                        // WindowType 2 with WorkerInfo is the edit setup. NewWorkerCommand uses 1
                        // and passes no worker.
                        var window = new ModifyProjectWorkerWindow
                        {
                            WindowType = 2,
                            WorkerInfo = find
                        };
                        // ShowDialog blocks the command until the dialog closes.
                        window.ShowDialog();
                    }
                }));
            }
        }
        /// <summary>
        /// 新建项目成员命令
        /// </summary>
        public ICommand NewWorkerCommand
        {
            get
            {
                return this.newWorkerCommand ?? (this.newWorkerCommand = new RelayCommand(() =>
                {
                    var window = new ModifyProjectWorkerWindow
                    {
                        WindowType = 1 //新建 
                    };
                    window.ShowDialog();

                }));
            }
        }
    }
}
