/*
 * View model for the main master-detail screen, adding a rotation listener and a command that
 * opens the guide list for the user's current organisation. The constructor attaches the
 * display-change handler and calls the base ManageSubscriptions, which the base constructor does
 * not call. Destroy runs the base cleanup of message handlers first and then detaches the rotation
 * handler. A landscape rotation reaches the base HideBanner handler through the messaging centre,
 * not by a direct call.
 */
using System;
using System.Linq;
using Prism;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CombinedApp.ApiClient;
using CombinedApp.Interfaces;

namespace CombinedApp.ViewModels
{
    public class MainMasterDetailPageViewModel : MasterDetailViewModelBase
    {
        /// <summary>
        /// A new DelegateCommand is built on every read, so two reads of the property return
        /// different command objects.
        /// </summary>
        public DelegateCommand AddGuidesCommand
        {
            get
            {
                return new DelegateCommand(ExecuteAddGuidesCommand);
            }
        }
        public MainMasterDetailPageViewModel(INavigationService navigationService,
                                             IPageDialogService pageDialogService,
                                             IGuideUpdateService guideUpdateService,
                                             IEventProcessor eventProcessor) : base(navigationService,
                                                                                    pageDialogService,
                                                                                    guideUpdateService,
                                                                                    eventProcessor)
        {
            Logger.Info("MainMasterDetailPageViewModel constructor");
            // This handler is attached here and detached in Destroy, so a destroyed instance no
            // longer handles rotations.
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            ManageSubscriptions();
        }

        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            Logger.Debug($"Rotated to {e.DisplayInfo.Orientation}");

            // Only a change to landscape sends HideBanner; rotating back to portrait sends
            // nothing, so the banner stays hidden until something such as ToggleBanner shows it
            // again.
            if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                MessagingCenter.Send(PrismApplicationBase.Current, "HideBanner");
            }
        }

        /// <summary>
        /// With no current organisation the user picks one first, and no parameters are passed;
        /// otherwise the guide list opens for that organisation.
        /// </summary>
        private async void ExecuteAddGuidesCommand()
        {
            var navParams = new NavigationParameters();
            if (App.UserProfile.CurrentMO == null)
            {
                await NavigationService.NavigateAsync("NavigationPage/SelectMoPage");
            }
            else
            {
                // Any and the FirstOrDefault below use the same MasterKey test, so the lookup
                // finds a site here, and the guides entry is null only when that site's Guides is
                // null.
                if (App.ActiveGuides.PublisherSites.Any(s => s.MasterKey == App.UserProfile.CurrentMO.MasterKey))
                {
                    navParams = new NavigationParameters
                        {
                            {"site", App.UserProfile.CurrentMO},
                            {
                                "guides",
                                App.ActiveGuides.PublisherSites.FirstOrDefault(ps => ps.MasterKey == App.UserProfile.CurrentMO.MasterKey)?.Guides?.ToList()
                            },
                            {"centreName", App.UserProfile.CurrentMO.OrganisationName}
                        };
                }
                else
                {
                    navParams = new NavigationParameters
                        {
                            {"site", App.UserProfile.CurrentMO},
                            {"centreName", App.UserProfile.CurrentMO.OrganisationName}
                        };
                }

                await NavigationService.NavigateAsync("NavigationPage/MoGuideListPage", navParams);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
        }
    }
}
