using Prism.Navigation;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// The Tools tab; its buttons open the guide's tools through NavigateCommand.
    /// </summary>
    public class ToolsPageViewModel : ViewModelBase
    {
        public ToolsPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Tools";
        }
    }
}
