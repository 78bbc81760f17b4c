/*
 * Its only command sends the user to the sign-in page through an absolute URI, so Prism rebuilds
 * the navigation stack instead of pushing a page; confirming does nothing else here.
 */
using System;
using CombinedApp.Helpers;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;
using CombinedApp.Services;
using static CombinedApp.Helpers.Constants;
using CombinedApp.DAL;
using CombinedApp.ApiClient;

namespace CombinedApp.ViewModels
{
    public class ConfirmDeleteUserProfilePageViewModel : ViewModelBase
    {       
        #region Commands
        public DelegateCommand ConfirmCommand => new DelegateCommand(ExecuteConfirmCommand);
        #endregion

        public ConfirmDeleteUserProfilePageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        private async void ExecuteConfirmCommand()
        {
            await NavigationService.NavigateAsync("myapp:///NavigationPage/SignInPage");
        }

    }
}
