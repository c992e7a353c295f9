/*
 * Shows one route task as a list row and forwards its button clicks to callbacks that the owner
 * assigns. BindModel must run first, or delete and output pass a null task.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SollaDex.ViewModel;

namespace SollaDex.GIS.UI
{
    /// <summary>
    /// RouteItem.xaml 的交互逻辑
    /// </summary>
    public partial class RouteItem : UserControl
    {
        public bool RouteHandle { get; set; }
        public RouteTask routeTask { get; private set; }
        public Action EditTask { get; set; }
        public Action<RouteTask> DeleteTask { get; set; }
        public Action<RouteTask> OutputTask { get; set; }
        public Action SaveTask { get; set; }
        public string RouteSetter { get; set; }
        public RouteItem()
        {
            this.InitializeComponent();
            // Edit leaves RouteHandle unchanged. Delete, output and save set it true before their
            // callbacks run, and nothing here resets it.
            this.btnEdit.MouseLeftButtonDown += (sender, e) => { EditTask?.Invoke(); };
            this.btnDelete.MouseLeftButtonDown += (sender, e) =>
            {
                RouteHandle = true;
                DeleteTask?.Invoke(routeTask);
            };
            this.btnOutput.MouseLeftButtonDown += (sender, e) =>
            {
                RouteHandle = true;
                OutputTask?.Invoke(routeTask);
            };
            this.btnSave.MouseLeftButtonDown += (sender, e) =>
            {
                RouteHandle = true;
                SaveTask?.Invoke();
            };
        }

        public void BindModel(RouteTask task)
        {
            routeTask = task;
            this.txtName.Text = task.TaskName;
            this.txtType.Text = RouteTypeHelper.TypeToString(task.TaskType);
            // The date shown is today's date at binding time, not a value taken from the task.
            this.txtDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
        }

        private void txtEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
