/*
 * Lets the user choose a display language and apply it. Saving finds the neutral culture whose
 * English name contains the picked text and sets it as both the thread UI culture and the resource
 * culture. It then navigates to the settings page from a new absolute root, so the page is rebuilt
 * under that culture.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using Microsoft.AppCenter.Crashes;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
    public class SettingsViewViewModel : ViewModelBase
    {
        string _pickerSelectedItem;

        public DelegateCommand SettingsCommand => new DelegateCommand(ExecuteSettingsCommand);
        public DelegateCommand SaveCommand => new DelegateCommand(ExecuteSaveCommand);

        private async void ExecuteSaveCommand()
        {
            if (PickerSelectedItem != null)
            {
                // First throws when no English name contains the text; Contains is case-sensitive
                // and matches substrings, so the first containing name wins.
                CultureInfo _culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).ToList().First(element => element.EnglishName.Contains(PickerSelectedItem));
                Thread.CurrentThread.CurrentUICulture = _culture;
                AppResources.Culture = _culture;
                await Device.InvokeOnMainThreadAsync(async () =>
                 {
                     // The leading slash resets the navigation stack instead of pushing onto it.
                     INavigationResult navigationResult = await NavigationService.NavigateAsync($"/{AppConfig.GetMasterDetailPage}/NavigationPage/SettingsView");
                     if (!navigationResult.Success)
                     {
                         // Failed navigation is reported to App Center rather than thrown.
                         Crashes.TrackError(navigationResult.Exception, new System.Collections.Generic.Dictionary<string, string> { { "Navigation Exception", "MainPage from StartupPage" } });
                     }
                 });
            }

        }

        public string PickerSelectedItem
        {
            get { return _pickerSelectedItem; }
            set { SetProperty(ref _pickerSelectedItem, value); }
        }

        private void ExecuteSettingsCommand()
        {
            // Only subscribers registered for "OpenSettings" on PrismApplicationBase receive this.
            MessagingCenter.Send<PrismApplicationBase>(PrismApplicationBase.Current, "OpenSettings");
        }

        public SettingsViewViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = AppResources.Settings;
        }
    }
}
