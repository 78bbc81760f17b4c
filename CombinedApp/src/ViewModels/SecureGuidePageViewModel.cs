/*
 * The ids the page needs are taken from its navigation parameters on arrival and kept in fields
 * for the submit command. Submitting asks the server about the entered PIN for that package and
 * site. A right PIN is recorded in three places in turn: the package row, the profile in
 * Preferences, and the Cognito profile. Only then does the page open the guide or go back, so any
 * later check finds the guide unlocked.
 */
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Interfaces;
using CombinedApp.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// Unlocks a secure guide with the PIN its organisation hands out. The server checks the PIN;
    /// a right one is kept in the profile, the package is unlocked and the page goes back with
    /// the row that was asked for ("gotoNode"), or, asked for the guide itself, opens it.
    /// </summary>
    public class SecureGuidePageViewModel : ViewModelBase
    {
        private readonly IHttpService _http;
        private readonly IPageDialogService _dialogService;
        private string _pinCode;
        private int _packageId;
        private int _siteId;
        private string _uniqueId;

        public DelegateCommand SubmitCommand => new DelegateCommand(ExecuteSubmitCommand);

        public string PinCode
        {
            get => _pinCode;
            set => SetProperty(ref _pinCode, value);
        }

        public SecureGuidePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IHttpService http)
            : base(navigationService)
        {
            _http = http;
            _dialogService = pageDialogService;
            Title = "Secure Guide";
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The ids are read only on forward navigation, so returning to this page from one
            // above it keeps the ids from the first arrival.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                // CheckGuideForSecurePinAndDisclaimer navigates here with only packageId and
                // siteId; the row-based flow also passes uniqueId.
                _packageId = (int)parameters["packageId"];
                _siteId = (int)parameters["siteId"];
                _uniqueId = (string)parameters["uniqueId"];
            }
        }

        private async void ExecuteSubmitCommand()
        {
            IsBusy = true;
            BusyIndicatorText = "Checking pin...";

            // IsBusy is set back to false on every branch below before the page navigates or shows
            // the alert.
            if (await _http.CheckPinAsync(new CheckSecureGuideModel { PackageId = _packageId, SiteId = _siteId, PinCode = PinCode }))
            {
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    var packageDb = sc.Resolve<IPackageRepository>();
                    var package = await packageDb.GetAsync(_packageId);
                    package.IsUnlocked = true;
                    await packageDb.SaveAsync();

                    // Keyed by guide id, so CheckGuideForSecurePinAndDisclaimer can later unlock
                    // this guide with the stored PIN without asking again, including on another
                    // device once the profile is synced.
                    App.UserProfile.SecureGuidePins[package.GuideId] = PinCode;
                    Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
                    await sc.Resolve<IProfileService>().UpdateCognitoProfile();

                    // Asked for when the guide itself was opened (no row): it opens now, once its disclaimer is accepted.
                    if (_uniqueId == null)
                    {
                        IsBusy = false;
                        var guideUpdateService = sc.Resolve<IGuideUpdateService>();
                        // The package is now unlocked, so this call goes straight on to the
                        // disclaimer and returns true only when there is none or the user accepts
                        // it; LoadPackage then makes it current and opens it.
                        if (await guideUpdateService.CheckGuideForSecurePinAndDisclaimer(_packageId))
                            await guideUpdateService.LoadPackage(package.GuideId, _packageId);
                        return;
                    }

                    // The requested row is looked up in the same scope and handed to the previous
                    // page, which opens it from the "gotoNode" parameter.
                    var row = await sc.Resolve<IPackageRowRepository>().FindAsync(p => p.UniqueId == _uniqueId);
                    IsBusy = false;
                    await NavigationService.GoBackAsync(new NavigationParameters { { "gotoNode", row } });
                }
            }
            else
            {
                IsBusy = false;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await _dialogService.DisplayAlertAsync("Incorrect Pin",
                        "This guide is secure. Please speak to your organisation to request the pin.",
                        "OK");
                });
            }
        }
    }
}
