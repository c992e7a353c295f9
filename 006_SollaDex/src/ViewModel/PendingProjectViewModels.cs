// Temporary: the project-management view models ViewModelLocator registers, until that area's view models are built;
// delete this file then.
using GalaSoft.MvvmLight;

namespace SollaDex.ViewModel
{
    public class ProjectManageMainViewModel : ViewModelBase { }
    public class ProjectListViewModel : ViewModelBase { }
    public class ProjectNavViewModel : ViewModelBase { }
    public class ProjectOverviewViewModel : ViewModelBase { }
    public class ProjectWorkerManageViewModel : ViewModelBase { }
    public class ProjectDeviceManageViewModel : ViewModelBase { }
    public class ProjectDescriptionViewModel : ViewModelBase { }
    public class ProjectTaskViewModel : ViewModelBase { }
}
