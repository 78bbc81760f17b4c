/*
 * Deletes the signed-in user's profile and puts the app back into its login state. ConfirmCommand
 * first needs internet access. It then calls DeleteCognitoProfile if an access token is stored,
 * blanks the shared App.UserProfile and pushes it with UpdateApiProfile, and clears download
 * tasks. Next it replaces the profile with an empty one, resets the flags of each downloaded
 * package and wipes secure storage. Finally it opens the confirmation page as a fresh stack.
 * CancelCommand only navigates back. The token must be read before SecureStorage.RemoveAll runs,
 * because RemoveAll wipes it.
 */
using System;
using System.Linq;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Ioc;
using CombinedApp.Resources;
using CombinedApp.DAL;
using CombinedApp.ApiClient;
using Newtonsoft.Json;
using CombinedApp.DAL.Entities;

namespace CombinedApp.ViewModels
{
    public class DeleteUserProfilePageViewModel : ViewModelBase
    {
        private readonly IDownloadTaskManager _dl;
        private readonly IProfileService _profileService;
        private readonly IPageDialogService _dialogService;

        /// <summary>
        /// Each read of these expression-bodied properties creates a new DelegateCommand.
        /// </summary>
        public DelegateCommand ConfirmCommand => new DelegateCommand(ExecuteConfirmCommand);

        public DelegateCommand CancelCommand => new DelegateCommand(ExecuteCancelCommand);

        public DeleteUserProfilePageViewModel(INavigationService navigationService,IDownloadTaskManager dlTaskManager,
            IProfileService profileService,IPageDialogService pageDialogService) : base(navigationService)
        {
            this._dl = dlTaskManager;
            this._profileService = profileService;
            this._dialogService = pageDialogService;
        }

        private async void ExecuteConfirmCommand()
        {
            // When offline, the method shows an alert and returns before anything is changed, so a
            // failed attempt leaves the profile and packages intact.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The alert is raised on the main thread because the command can resume on another
                // thread after an await.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await _dialogService.DisplayAlertAsync("No available network connection",
                    "An active network connection is required to delete your profile, please check network status and try again", "OK");
                });
                return;
            }
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                string access_token = await SecureStorage.GetAsync("access_token");

                // Without a stored token, the remote delete is skipped, but all of the local reset
                // below still runs.
                if (!String.IsNullOrEmpty(access_token))
                {
                    await _profileService.DeleteCognitoProfile();
                }

                // The personal fields are blanked on the current profile object so that
                // UpdateApiProfile runs while App.UserProfile still holds the blanked data. The
                // object is only swapped for a new one after that call.
                App.UserProfile.FirstName = null;
                App.UserProfile.LastName = null;
                App.UserProfile.Email = null;
                App.UserProfile.Gender = null;
                App.UserProfile.AgeRange = null;
                App.UserProfile.AgeRangeId = null;
                App.UserProfile.GenderId = null;
                App.UserProfile.Name = null;

                await _profileService.UpdateApiProfile();

                _dl.ClearTasks();

                App.UserProfile = null;
                // The empty profile is stored under the "UserProfile" preference key, so later
                // reads of that key get the blank profile and not the deleted one.
                App.UserProfile = new CombinedApp.DAL.Entities.UserProfile();

                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

                // The repository is resolved in a child scope, which is disposed when the using
                // block ends.
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    IPackageRepository _packageDb = sc.Resolve<IPackageRepository>();
                    var packs = await _packageDb.GetAllAsync();

                    // Only downloaded packages are touched. Each one loses its active,
                    // current-guide, disclaimer, unlocked and downloaded flags and is saved by
                    // PackageId.
                    foreach (var pack in packs.Where(p => p.IsDownloaded))
                    {
                        pack.IsActive = false;
                        pack.IsCurrentGuide = false;
                        pack.IsDisclaimerAccepted = false;
                        pack.IsUnlocked = false;
                        pack.IsDownloaded = false;
                        await _packageDb.UpdateAsync(pack,pack.PackageId);

                    }

                    SecureStorage.RemoveAll();
                    // The stage and page are written both to Preferences and to the App statics,
                    // so the running session and the next launch both start at the sign-in
                    // screens.
                    Preferences.Set("currentStage", (int)Stage.LoginScreens);
                    Preferences.Set("currentPage", (int)LoginScreens.SignInPage);
                    App.CurrentStage = (int)Stage.LoginScreens;
                    App.CurrentPage = (int)LoginScreens.SignInPage;
                    // The absolute URI replaces the whole navigation stack, so the user cannot
                    // navigate back into pages of the deleted profile.
                    await NavigationService.NavigateAsync("myapp:///NavigationPage/ConfirmDeleteUserProfilePage");

                }
            }




        }

        private async void ExecuteCancelCommand()
        {
            await NavigationService.GoBackAsync();
        }
    }



}
