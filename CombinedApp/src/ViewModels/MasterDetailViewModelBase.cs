/*
 * Shared base for master-detail view models that registers app-wide messaging-centre handlers:
 * guide-update alerts and reloads, push event processing, banner toggling and hiding, and a
 * long-press route to package selection. ManageSubscriptions, OnNavigatedTo and Destroy add and
 * remove these handlers with Application.Current as the subscriber, not the view model, so all
 * instances share one registration per message. Handlers that touch dialogs or busy text switch to
 * the main thread first.
 */
using System;
using CombinedApp.ApiClient;
using CombinedApp.Interfaces;
using CombinedApp.Models;
using CombinedApp.Services;
using CombinedApp.Views;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using CombinedApp.Resources;
using CombinedApp.Helpers;
using Xamarin.Essentials;

namespace CombinedApp.ViewModels
{
    public class MasterDetailViewModelBase : ViewModelBase
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IGuideUpdateService _guideUpdateService;
        private readonly IEventProcessor _eventProcessor;
        
        public MasterDetailViewModelBase(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IGuideUpdateService guideUpdateService,
            IEventProcessor eventProcessor)
            : base(navigationService)
        {
            _pageDialogService = pageDialogService;
            _guideUpdateService = guideUpdateService;
            _eventProcessor = eventProcessor;
            Logger.Info("MainMasterDetailPageViewModel constructor");
        }
        
        /// <summary>
        /// Each message is unsubscribed before it is subscribed. Repeated calls from the
        /// constructor and OnNavigatedTo therefore leave Application.Current with one handler per
        /// message, bound to the latest instance, instead of stacking duplicates.
        /// </summary>
        public void ManageSubscriptions()
        {
            Logger.Info("Clear subscriptions");
            MessagingCenter.Unsubscribe<PrismApplicationBase, UpdateResponse>(Application.Current, "guideUpdated");
            MessagingCenter.Unsubscribe<PrismApplicationBase, EventMessage>(Application.Current, "pushNotification");
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "ToggleBanner");
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "HideBanner");
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "LongClickBanner");
                
            Logger.Info("Subscribe to messages");

            MessagingCenter.Subscribe<PrismApplicationBase, UpdateResponse>(Application.Current, "guideUpdated", async (sender, pm) =>
            {
                Logger.Info("Receive guideUpdated message");

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    //Let user know that new content is available
                    await _pageDialogService.DisplayAlertAsync(AppResources.GuidelinesUpdated,
                        AppResources.GuidelinesUpdatedText, "OK");

                    // After the alert is dismissed, the current guide's package is reloaded only
                    // when CheckGuideForSecurePinAndDisclaimer returns true; otherwise the alert
                    // is all the user gets.
                    if (await _guideUpdateService.CheckGuideForSecurePinAndDisclaimer(App.UserProfile.CurrentGuide.PackageId))
                    {
                        BusyIndicatorText = AppResources.Loading + " " + AppResources.Guide + "...";
                        await _guideUpdateService.LoadPackage(App.UserProfile.CurrentGuide.GuideId, App.UserProfile.CurrentGuide.PackageId);
                    }
                });
            });
            
            MessagingCenter.Subscribe<PrismApplicationBase, EventMessage>(Application.Current, "pushNotification", async (sender, pm) =>
            {
                Logger.Info("Received MessagingCentre PUSH - " + pm.MessageType + "/" + pm.MessageAction);
                
                await Device.InvokeOnMainThreadAsync(async() =>
                {
                    // Busy text is set on the main thread before the event is processed; IsBusy
                    // itself is not changed here.
                    BusyIndicatorText = "Updating...";

                    await _eventProcessor.ProcessEventMessage(pm);
                });
            });
            
            MessagingCenter.Subscribe<PrismApplicationBase>(Application.Current, "ToggleBanner", delegate
            {
                // The new state is sent before it is stored. If IsBannerVisibleStatic is false,
                // ShowBanner carries true and only then does the value become true, so a listener
                // reading it during the send still sees false.
                bool isBannerVisible = !IsBannerVisibleStatic;
                Logger.Debug($"Toggling banner to {isBannerVisible}");

                MessagingCenter.Send<ViewModelBase, bool>(this, "ShowBanner", isBannerVisible);
                IsBannerVisibleStatic = isBannerVisible;
            });
            
            MessagingCenter.Subscribe<PrismApplicationBase>(Application.Current, "HideBanner", delegate
            {
                bool isBannerVisible = false;
                Logger.Debug("Hiding banner");

                // ShowBanner goes out here with PrismApplicationBase as the sender type, while
                // ToggleBanner sends it as ViewModelBase. MessagingCenter delivers only to
                // subscribers registered for the matching sender and argument types.
                MessagingCenter.Send(PrismApplicationBase.Current, "ShowBanner", isBannerVisible);
                IsBannerVisibleStatic = isBannerVisible;
            });
            
            MessagingCenter.Subscribe<PrismApplicationBase>(Application.Current, "LongClickBanner", async delegate
            {
                // Awaits the navigation, so the thread the message came in on is not blocked.
                var nav = await NavigationService.NavigateAsync("NavigationPage/SelectPackagePage");

                if (!nav.Success)
                {
                    Logger.Error(nav.Exception, "LongClickBanner error");
                }
            });
        }

        /// <summary>
        /// A new master-detail page is navigated to after the one it replaces is destroyed, whose
        /// Destroy removes the same subscriber's handlers, so they are added again here.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters) => ManageSubscriptions();

        /// <summary>
        /// The generic arguments and message names must match those in ManageSubscriptions exactly,
        /// because MessagingCenter only removes a subscription whose sender and argument types
        /// agree.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            MessagingCenter.Unsubscribe<PrismApplicationBase, UpdateResponse>(Application.Current, "guideUpdated");
            MessagingCenter.Unsubscribe<PrismApplicationBase, EventMessage>(Application.Current, "pushNotification");
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "ToggleBanner");
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "HideBanner");
            MessagingCenter.Unsubscribe<PrismApplicationBase>(Application.Current, "LongClickBanner");
        }
    }
}
