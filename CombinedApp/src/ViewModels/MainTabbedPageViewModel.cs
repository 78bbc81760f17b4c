/*
 * Tabbed main page view model that keeps only the base navigation service and adds nothing to
 * navigation beyond the base handling.
 */
using Prism.Navigation;

namespace CombinedApp.ViewModels
{
    public class MainTabbedPageViewModel : ViewModelBase
    {
        public MainTabbedPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {}
        
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }
    }
}
