/*
 * Registers the route and project view models in the MvvmLight SimpleIoc container and exposes
 * each one through a property that resolves it from the service locator. LocatorInstance lazily
 * builds one shared locator. Constructing a locator is what performs the registrations, so it has
 * to happen before any property is read.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace SollaDex.ViewModel
{
    public class ViewModelLocator
    {
        private static ViewModelLocator locator;
        private static object locker = new object();

        //加载单实例ViewModelLocator
        public static ViewModelLocator LocatorInstance()
        {
            // Double-checked locking: the outer check skips the lock once the locator exists, and
            // the inner one stops two threads that both saw null from building two locators.
            if (locator == null)
            {
                lock (locker)
                {
                    if (locator == null)
                    {
                        locator = new ViewModelLocator();
                    }
                }
            }
            return locator;
        }

        public ViewModelLocator()
        {
            // Points the common service locator at the default SimpleIoc container, which every
            // property below resolves from.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<RoutePlanningViewModel>();//航线规划ViewModel
            SimpleIoc.Default.Register<RouteSetterViewModel>();//航线信息设置ViewModel
            //项目管理			
            SimpleIoc.Default.Register<ProjectManageMainViewModel>();//入口ViewModel 
            SimpleIoc.Default.Register<ProjectListViewModel>();//项目列表View_Model
            SimpleIoc.Default.Register<ProjectNavViewModel>();//导航视图ViewModel
            SimpleIoc.Default.Register<ProjectOverviewViewModel>();//项目概述视图
            SimpleIoc.Default.Register<ProjectWorkerManageViewModel>();//任务管理人员视图
            SimpleIoc.Default.Register<ProjectDeviceManageViewModel>();//项目管理设备视图
            SimpleIoc.Default.Register<ProjectDescriptionViewModel>();//项目描述视图（修改项目）
            SimpleIoc.Default.Register<ProjectTaskViewModel>(); //任务管理
        }

        public RoutePlanningViewModel RoutePlanning
        {
            get
            {
                // Without a key, SimpleIoc hands back the same default instance on each call.
                // Every binding to this property therefore shares one view model, created on first
                // access.
                return ServiceLocator.Current.GetInstance<RoutePlanningViewModel>();
            }
        }
        public RouteSetterViewModel RouteSetter
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RouteSetterViewModel>();
            }
        }

        public ProjectManageMainViewModel ProjectManageMain { get { return ServiceLocator.Current.GetInstance<ProjectManageMainViewModel>(); } }

        public ProjectListViewModel ProjectsList { get { return ServiceLocator.Current.GetInstance<ProjectListViewModel>(); } }

        public ProjectNavViewModel ProjectNav { get { return ServiceLocator.Current.GetInstance<ProjectNavViewModel>(); } }

        public ProjectOverviewViewModel ProjectOverview { get { return ServiceLocator.Current.GetInstance<ProjectOverviewViewModel>(); } }

        public ProjectWorkerManageViewModel ProjectWorkerManage { get { return ServiceLocator.Current.GetInstance<ProjectWorkerManageViewModel>(); } }

        public ProjectDeviceManageViewModel ProjectDeviceManage { get { return ServiceLocator.Current.GetInstance<ProjectDeviceManageViewModel>(); } }

        public ProjectDescriptionViewModel ProjectDescription { get { return ServiceLocator.Current.GetInstance<ProjectDescriptionViewModel>(); } }

        public ProjectTaskViewModel ProjectTask { get { return ServiceLocator.Current.GetInstance<ProjectTaskViewModel>(); } }

        public static void Cleanup() {
        }
    }
}
