using GalaSoft.MvvmLight;

namespace SollaDex.ViewModel
{
    // Registered by ViewModelLocator; their views have no state of their own.
    public class ProjectManageMainViewModel : ViewModelBase { }

    public class ProjectNavViewModel : ViewModelBase { }

    public class ProjectOverviewViewModel : ViewModelBase { }

    public class ProjectDescriptionViewModel : ViewModelBase { }
}
