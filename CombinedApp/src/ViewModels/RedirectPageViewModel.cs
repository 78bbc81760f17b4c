/*
 * Has no state or commands of its own and only passes navigation to its base view model.
 */
using Prism.Commands;
using Prism.Navigation;

namespace CombinedApp.ViewModels
{
    public class RedirectPageViewModel : ViewModelBase
    {
        public RedirectPageViewModel(INavigationService navigationService) 
            : base(navigationService)
        {
        }
    }
}
