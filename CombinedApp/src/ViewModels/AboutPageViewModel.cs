/*
 * Gathers app and device details into bindable properties once, in the constructor, and reuses
 * them on the about screen and in a support e-mail. The support command builds an HTML message
 * from those values and hands it to the platform mail composer. An unsupported e-mail feature is
 * ignored, and any other failure is reported to App Center with a short message property. The
 * walkthrough command opens the carousel page outside the registration flow and logs the
 * navigation exception when it fails. Nothing in this class refreshes the values after
 * construction, so the e-mail reflects state at the moment the view model was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.Interfaces;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using CombinedApp.Helpers;
using CombinedApp.Resources;

namespace CombinedApp.ViewModels
{
    public class AboutPageViewModel : ViewModelBase
    {

        #region Commands

        /// <summary>
        /// Expression-bodied, so each read of this property creates a new command; the handler it
        /// wraps runs as async void and returns nothing to the caller.
        /// </summary>
        public DelegateCommand WalkthroughCommand => new DelegateCommand(ExecuteWalkthruoghCommand);

        public DelegateCommand SupportCommand => new DelegateCommand(ExcecuteSupportCommand);


        #endregion



        #region Private Methods

        private async void ExcecuteSupportCommand()
        {
                await SendSupportEmail().ConfigureAwait(false);
        }

        /// <summary>
        /// Public and awaitable, unlike the command handler that calls it, so other code can wait
        /// for the compose call to finish. The body uses the snapshot taken in the constructor, or
        /// any value set on these properties since.
        /// </summary>
        public async Task SendSupportEmail()
        {
            try
            {
                var mail = new EmailMessage
                {
                    BodyFormat = EmailBodyFormat.Html,
                    Subject = "MicroGuide - Support Information",
                    Body = $@"<p>APP ENVIRONMENT: {AppEnvironment}</p>
                            <p>App Build: {AppVersionBuild}</p>
                            <p>App Version Major: {AppVersionMajor}</p>
                            <p>App Name: {AppName}</p>
                            <p>Device Name: {DeviceName}</p>
                            <p>Device Platform / OS Version: {DevicePlatformName} / {DeviceInfo.VersionString}</p>
                            <p>Device Token: {DeviceToken}</p>
                            <p>Device Model: {DeviceModel}</p>
                            <p>Device Type: {DeviceTypeName}</p>
                            <p>User Profile: {CurrentUserProfile}</p>",

                    To = new List<string>(){ "support@helpdesk.example" },
                };
                // Opens the platform mail app with subject, HTML body and recipient prefilled;
                // sending is left to the user.
                await Xamarin.Essentials.Email.ComposeAsync(mail);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Only failures other than an unsupported feature reach here. They are sent to App
                // Center Crashes with a fixed message so they can be told apart from other tracked
                // errors.
                var properties = new Dictionary<string, string>();
                properties.Add("message", "Error composing email from mailto link");
                Crashes.TrackError(ex, properties);
            }
        }

        #endregion

        public AboutPageViewModel(INavigationService navigationService, IHttpService http)
            : base(navigationService)
        {
            // Upper-cased for display, while SelectedEnvironment keeps the enum name's own casing
            // so it matches an entry of EnvironmentList.
            AppEnvironment = Constants.CurrentEnvironment.ToString().ToUpper();
            AppVersionBuild = AppInfo.Version.Build;
            AppVersionMajor = AppInfo.Version.Major;
            AppName = AppInfo.Name;
            DeviceName = DeviceInfo.Name;
            DevicePlatformName = DeviceInfo.Platform.ToString();
            // Copied from the static App value once; later changes to App.DeviceToken are not
            // picked up here.
            DeviceToken = App.DeviceToken;
            Logger.Debug("DEVICE_TOKEN: " + DeviceToken);
            DeviceModel = DeviceInfo.Model;
            // The SNS subscriptions are kept apart, so the "Device Model" line of the e-mail shows
            // the model.
            AppDetails = JsonConvert.SerializeObject(App.UserProfile.SnsSubscriptions, Formatting.Indented);
            DeviceTypeName = DeviceInfo.DeviceType.ToString();
            // Serialized with the app's server profile JSON settings and indented, so the e-mail
            // shows the whole profile in that shape.
            CurrentUserProfile = JsonConvert.SerializeObject(App.UserProfile, Formatting.Indented, App.ServerProfileJsonSettings);
            // Names of every Constants.Environment value, in declaration order.
            EnvironmentList = Enum.GetNames(typeof(Constants.Environment)).ToList();
            SelectedEnvironment = Constants.CurrentEnvironment.ToString();
            _http = http;
            Title = AppResources.About;
        }

        #region Properties

        private string _appEnvironment;
        private string _selectedEnvironment;
        private string _deviceToken;
        private readonly IHttpService _http;

        public string CurrentUserProfile { get; set; }
        public int AppVersionMajor { get; set; }
        public int AppVersionBuild { get; set; }
        public string DeviceTypeName { get; set; }
        public string DeviceModel { get; set; }
        public string DevicePlatformName { get; set; }
        public string DeviceName { get; set; }
        public string AppName { get; set; }
        public List<string> EnvironmentList { get; set; }
        public string AppDetails { get; set; }

        public string AppEnvironment
        {
            get => _appEnvironment;
            set => SetProperty(ref _appEnvironment, value);
        }

        public string SelectedEnvironment
        {
            get => _selectedEnvironment;
            set => SetProperty(ref _selectedEnvironment, value);
        }

        public string DeviceToken
        {
            get => _deviceToken;
            set => SetProperty(ref _deviceToken, value);
        }

        #endregion
        #region Navigation

        /// <summary>
        /// Passes isRegistration=false in the query so the carousel page can tell it was not opened
        /// during registration; a failed navigation is only logged, never shown to the user.
        /// </summary>
        private async void ExecuteWalkthruoghCommand()
        {
            var result = await NavigationService.NavigateAsync("WalkthroughCarouselPage?isRegistration=false");

            if (!result.Success)
            {
                Logger.Debug(JsonConvert.SerializeObject(result.Exception, Formatting.Indented));
            }
        }

        #endregion

    }
}
