/*
 * Provides the menu page's view model. It passes navigation, dialog, guide update and event
 * services to MasterDetailViewModelBase and calls ManageSubscriptions when constructed. Its
 * AddGuidesCommand opens MexSiteGuideListPage wrapped in a NavigationPage.
 */
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace CombinedApp.ViewModels
{
    public class MexMasterDetailPageViewModel : MasterDetailViewModelBase
    {
        public MexMasterDetailPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IGuideUpdateService guideUpdateService, IEventProcessor eventProcessor)
            : base(navigationService, pageDialogService, guideUpdateService, eventProcessor)
        {
            
            
            ManageSubscriptions();
        }

        public DelegateCommand AddGuidesCommand => new DelegateCommand(ExecuteAddGuidesCommand);

        private async void ExecuteAddGuidesCommand()
        {
            var navigationParams = new NavigationParameters();

            if (App.UserProfile.Institution == null)
            {
                // The relative "NavigationPage/..." path opens the guide list inside its own
                // navigation page.
                await NavigationService.NavigateAsync("NavigationPage/MexSiteGuideListPage");
            }
            else
            {
                await NavigationService.NavigateAsync("NavigationPage/MexSiteGuideListPage");
            }
        }
    }
}
