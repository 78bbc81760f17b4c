/*
 * View model for a pin entry page that unlocks restricted content by comparing the typed pin with
 * one passed in by the calling page. OnNavigatedTo must run first to store the expected pin and
 * the short code. On a match, the pin is recorded against that short code in the user profile,
 * saved to preferences and to the remote profile, and the page goes back with PinResponse set to
 * true. A mismatch shows an alert and stays on the page.
 */
using System;
using System.Collections.Generic;
using CombinedApp.ApiClient;
using CombinedApp.Interfaces;
using CombinedApp.Services;
using CombinedApp.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.ViewModels
{
    public class MedicalDevicePinPageViewModel : ViewModelBase
    {
        private string _pinCode;
        private readonly IHttpService _http;
        private int _guideId;
        private int _packageId;
        private readonly IPageDialogService _dialogService;
        private AppSiteModel _site;
        private string _mdPin;
        private string _shortCode;

        public DelegateCommand SubmitCommand
        {
            get
            {
                return new DelegateCommand(ExecuteSubmitCommand);
            }
        }
        
        public AppSiteModel Site
        {
            get => _site;
            set => SetProperty(ref _site, value);
        }

        public string PinCode
        {
            get => _pinCode;
            set => SetProperty(ref _pinCode, value);
        }

        public MedicalDevicePinPageViewModel(
            INavigationService navigationService, 
            IPageDialogService pageDialogService,
            IHttpService http) : base(navigationService)
        {
            _http = http;
            Title = "Unlock Content";
            _dialogService = pageDialogService;
        }

        private async void ExecuteSubmitCommand()
        {
            IsBusy = true;
            BusyIndicatorText = "Checking pin...";

            // PINs saved for other organisations are kept; a wrong entry changes nothing.
            App.UserProfile.MedicalDevicePins ??= new List<MedicalDevicePinAndDate>();
            
            // This is plain string equality, so the match is ordinal and case-sensitive.
            if (_mdPin == PinCode)
            {
                var navigationParams = 
                    new NavigationParameters{{"PinResponse", true}};
                    
                // Only the first entry for a short code is checked, so an older one is replaced.
                App.UserProfile.MedicalDevicePins.RemoveAll(p => p.ShortCode == _shortCode);
                App.UserProfile.MedicalDevicePins.Add(new MedicalDevicePinAndDate {
                    ShortCode = _shortCode,
                    DateEntered = DateTime.UtcNow,
                    PinCode = PinCode
                });
                
                // The profile is written to preferences before the remote update, so if
                // UpdateCognitoProfile throws, the pin is still stored on the device.
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
                
                // IProfileService is resolved from a fresh container scope, which stays open until
                // the back navigation completes and is disposed afterwards.
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    var profileService = sc.Resolve<IProfileService>();
                    await profileService.UpdateCognitoProfile(true, true);
                    await NavigationService.GoBackAsync(navigationParams);
                }
            }
            else
            {
                // IsBusy is cleared only here; the success path leaves the page instead.
                IsBusy = false;
                
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await _dialogService.DisplayAlertAsync("Incorrect Pin",
                        "This content is restricted. Please speak to your supervisor/administrator to request the pin.",
                        "OK");
                });
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var navType = parameters.GetNavigationMode();

            // Both values are read from the navigation parameters by key and cast to string, so
            // calling pages must pass them as mdPin and shortCode.
            _mdPin = (string) parameters["mdPin"];
            _shortCode = (string) parameters["shortCode"];
        }
    }
}
