/*
 * Drives the sign-in screen: it either opens a hosted sign-in page in the system browser or, after
 * a confirmation dialog, creates an anonymous identity from an Amazon Cognito identity pool and
 * moves on. The browser sign-in's outcome arrives through the LoginSuccess and LoginFailed
 * messages subscribed in the constructor, which update the busy text or clear the busy state and
 * show an alert. The anonymous path stores the new identity id, updates and persists
 * App.UserProfile, overwrites the stored tokens, then navigates depending on whether a package is
 * already selected. Destroy removes both message subscriptions.
 */
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentity.Model;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace CombinedApp.ViewModels
{
    public class SignInPageViewModel : ViewModelBase
    {
        readonly IPageDialogService _pageDialogService;

        /// <summary>
        ///     Client for connecting to Amazon Cognito.
        /// </summary>
        private readonly IAmazonCognitoIdentity _awsClient;

        public SignInPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IAmazonCognitoIdentity idClient)
            : base(navigationService)
        {
            _awsClient = idClient;
            Title = "MicroGuide";

            _pageDialogService = pageDialogService;

            // Both handlers use Application.Current as the subscriber and only receive messages
            // whose sender is a PrismApplicationBase. On success only the busy text changes and
            // IsBusy stays set.
            MessagingCenter.Subscribe<PrismApplicationBase>(Application.Current, "LoginSuccess", async sender =>
            {
                BusyIndicatorText = AppResources.LoginComplete;
            });

            // Clears the busy state set by ExecuteLoginCommand, then shows the alert through the
            // main thread whichever thread sent the message.
            MessagingCenter.Subscribe<PrismApplicationBase>(Application.Current, "LoginFailed", async sender =>
            {
                IsBusy = false;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.LoginUnsuccessful, AppResources.LoginUnsuccessfulText, "OK");
                });
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Records the current stage and page both in persisted Preferences and in App's static
            // properties, so the stored and in-memory values agree.
            Preferences.Set("currentStage", (int)Stage.LoginScreens);
            Preferences.Set("currentPage", (int)LoginScreens.SignInPage);

            App.CurrentStage = (int)Stage.LoginScreens;
            App.CurrentPage = (int)LoginScreens.SignInPage;

            base.OnNavigatedTo(parameters);
        }

        public DelegateCommand LoginCommand => new DelegateCommand(async () => await ExecuteLoginCommand());
        public DelegateCommand SkipAuthCommand => new DelegateCommand(async () => await ExecuteSkipAuthCommand());
        public DelegateCommand TermsCommand => new DelegateCommand(async () => await ExecuteTermsCommand());

        private async Task ExecuteTermsCommand()
        {
            await NavigationService.NavigateAsync("PolicyWebView?title=Terms and Conditions");
        }

        /// <summary>
        /// The browser sign-in starts only when Internet access is reported. After the browser
        /// opens, IsBusy is left true and is cleared only by the LoginFailed handler. Without a
        /// connection the alert is shown and the busy state is cleared here.
        /// </summary>
        private async Task ExecuteLoginCommand()
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                BusyIndicatorText = $"{AppResources.RedirectingToLogin}...";
                await Browser.OpenAsync(Constants.CognitoSignInUrl);
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await _pageDialogService.DisplayAlertAsync("No available network connection", "An active network connection is required, please check network status and try again", "OK");
                });
                IsBusy = false;
            }
        }

        private async Task ExecuteSkipAuthCommand()
        {
            BusyIndicatorText = $"{AppResources.CreateAnonProfile}...";

            // The dialog runs on the main thread, so its answer is copied into this local before
            // being tested.
            var dialogResult = false;
            await Device.InvokeOnMainThreadAsync(async () => {
                dialogResult = await _pageDialogService.DisplayAlertAsync(AppResources.AnonymousPopupTitle, AppResources.AnonymousPopupText, AppResources.Continue, AppResources.Cancel);
            });
            if (dialogResult)
            {
                IsBusy = true;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Get new identity from pool
                    var cognitoResult = await _awsClient.GetIdAsync(new GetIdRequest() { IdentityPoolId = Constants.AwsIdentityPoolId }).ConfigureAwait(true);

                    // ConfigureAwait(false) means the steps below may continue off the UI thread,
                    // which is why both navigations below are marshalled back to the main thread.
                    await SecureStorage.SetAsync("identity_id", cognitoResult.IdentityId).ConfigureAwait(false);
                    // The new identity becomes the profile's user id, and the whole profile is
                    // saved as JSON in Preferences so the anonymous state is kept.
                    App.UserProfile.UserGuid = cognitoResult.IdentityId;
                    App.UserProfile.UserState = UserState.Anonymous;

                    Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

                    // All four token entries are overwritten, so none from an earlier
                    // authenticated sign-in remains in secure storage.
                    await SecureStorage.SetAsync("access_token", "").ConfigureAwait(false);
                    await SecureStorage.SetAsync("refresh_token", "").ConfigureAwait(false);
                    await SecureStorage.SetAsync("token_expires_in", "").ConfigureAwait(false);
                    await SecureStorage.SetAsync("id_token", "").ConfigureAwait(false);

                    // A nonzero CurrentPackageId goes straight to the content list tab, while zero
                    // goes to LoginSuccessPage. Both URIs start with a slash, which in Prism
                    // resets the navigation stack.
                    if (App.UserProfile.CurrentPackageId != 0)
                    {
                        await Device.InvokeOnMainThreadAsync(() => NavigationService.NavigateAsync($"/{AppConfig.GetMasterDetailPage}/MainTabbedPage?selectedTab=ContentListPage"));
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            var navResult = await NavigationService.NavigateAsync("/NavigationPage/LoginSuccessPage");
                            if (!navResult.Success)
                            {
                                // A failed navigation does not throw here; it is reported in the
                                // result and only logged.
                                Logger.Debug($"Nav error - SignInPage: {JsonConvert.SerializeObject(navResult.Exception)}");
                            }
                        });
                    }
                }
                else
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await _pageDialogService.DisplayAlertAsync("No available network connection", "An active network connection is required, please check network status and try again", "OK");
                    });
                    IsBusy = false;
                }
            }
            else
            {
                IsBusy = false;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Removes the handlers registered in the constructor, matched by Application.Current
            // and message name.
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "LoginSuccess");
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "LoginFailed");
        }
    }
}
