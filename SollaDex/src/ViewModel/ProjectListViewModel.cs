/*
 * Backs the project list page. LoadDataFromDb replaces HomeData with one row per project from the
 * database. The commands reload it, open the new-project window, or open the same window for the
 * project whose Id comes as the parameter. The update command passes that Id on without checking
 * that it is in the list.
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
    public class ProjectListViewModel : ViewModelBase
    {
        public ObservableCollection<ProjectManageHomeModel> HomeData { get; set; } = new ObservableCollection<ProjectManageHomeModel>();

        private ICommand loadedCommand, newProjectCommand, updateProjectCommand;

        public void LoadDataFromDb()
        {
            try
            {
                // Cleared before the query, so a failed load leaves the list empty and only logs
                // the error.
                this.HomeData.Clear();
                using (var context = new ProjectManageDataContext(ProjectManageDataContext.DbPath))
                {
                    // ToList runs the query while the context is still open. The rows are then
                    // added one at a time, each Add raising its own change notification. The
                    // database Description is shown as ProjectDesc.
                    context.Projects.Select(x => new ProjectManageHomeModel
                    {
                        Id = x.Id,
                        ProjectName = x.ProjectName,
                        ProjectType = x.ProjectType,
                        ProjectAddress = x.ProjectAddress,
                        ProjectDesc = x.Description,
                        CreatedTime = x.CreatedTime,
                        UpdatedTime = x.UpdatedTime
                    }).ToList().ForEach(s => { this.HomeData.Add(s); });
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

        public ICommand NewProjectCommand
        {
            get { return this.newProjectCommand ?? (this.newProjectCommand = new RelayCommand(() => new NewProjectWindow { WindowType = 0 }.ShowDialog())); }
        }

        public ICommand UpdateProjectCommand
        {
            get
            {
                return this.updateProjectCommand ?? (this.updateProjectCommand = new RelayCommand<object>(s =>
                {
                    // Convert.ToInt32 throws on a parameter that is not numeric. The Id goes to
                    // the window without being looked up here.
                    new NewProjectWindow { WindowType = 1, ProjectId = Convert.ToInt32(s) }.ShowDialog();
                }));
            }
        }
    }
}
