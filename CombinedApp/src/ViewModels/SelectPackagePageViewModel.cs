/*
 * The guide list is rebuilt from the package repository on each arrival, filtered either by the
 * ids passed in or by the downloaded and active flags. Tapping an entry goes through the service's
 * PIN and disclaimer check before LoadPackage makes the package current and opens it. Removing an
 * entry clears its active and current flags in the database and records the guide as inactive in
 * the profile. After opening or removing a guide, the notes and bookmarks pages are told to
 * refresh.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// "My Guides": the downloaded, active packages (or the ones just downloaded, when passed as
    /// "selectedPackages"). Tapping one makes it the current guide and opens it.
    /// </summary>
    public class SelectPackagePageViewModel : ViewModelBase
    {
        private readonly IGuideUpdateService _guideUpdateService;
        private ObservableCollection<PackageModel> _packages;
        private string _descriptionText;
        private bool _isDescriptionVisible;

        public ObservableCollection<PackageModel> Packages
        {
            get => _packages;
            set => SetProperty(ref _packages, value);
        }

        public string DescriptionText
        {
            get => _descriptionText;
            set => SetProperty(ref _descriptionText, value);
        }

        public bool IsDescriptionVisible
        {
            get => _isDescriptionVisible;
            set => SetProperty(ref _isDescriptionVisible, value);
        }

        public DelegateCommand AddGuidesCommand => new DelegateCommand(async () => await NavigationService.NavigateAsync(AppConfig.GetGuidesPage));
        /// <summary>
        /// Only a tap on a PackageModel item does anything; any other tap data is ignored.
        /// </summary>
        public DelegateCommand<object> ListItemTappedCommand => new DelegateCommand<object>(async args => await ExecuteListItemTappedCommand(args));
        public DelegateCommand<object> ItemDraggingCommand => new DelegateCommand<object>(ExecuteItemDraggingCommand);
        public DelegateCommand<PackageModel> OnDeleteClickedCommand => new DelegateCommand<PackageModel>(async package => await ExecuteDeleteCommand(package));

        public SelectPackagePageViewModel(INavigationService navigationService, IGuideUpdateService guideUpdateService)
            : base(navigationService)
        {
            _guideUpdateService = guideUpdateService;
            Title = "My Guides";
        }

        /// <summary>
        /// Packages is replaced only after the repository read finishes, so the list fills in after
        /// the page has appeared.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            DescriptionText = parameters?["descriptionText"] as string;
            // The description label shows only when a non-empty descriptionText was passed.
            IsDescriptionVisible = !string.IsNullOrEmpty(DescriptionText);

            // selectedIds is null when there are no parameters or no "selectedPackages" list, and
            // the filter then falls back to downloaded and active packages.
            var selectedIds = (parameters?["selectedPackages"] as List<PackageModel>)?.Select(p => p.PackageId).ToList();
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var packages = await sc.Resolve<IPackageRepository>().GetAllAsync();
                // With selectedIds [5, 7], exactly packages 5 and 7 show, whatever their flags.
                // Ordering descending by IsCurrentGuide puts the current guide (true) first, and
                // the rest follow by sector name.
                Packages = new ObservableCollection<PackageModel>(packages
                    .Where(p => selectedIds?.Contains(p.PackageId) ?? (p.IsDownloaded && p.IsActive))
                    .OrderByDescending(p => p.IsCurrentGuide).ThenBy(p => p.SectorName));
            }
        }

        private async Task ExecuteListItemTappedCommand(object args)
        {
            if (!((args as ItemTappedEventArgs)?.ItemData is PackageModel package))
                return;

            // Disabling the page blocks further taps while the guide loads; it is enabled again
            // whatever the outcome of the check.
            IsEnabled = false;
            IsBusy = true;
            BusyIndicatorText = "Loading guide...";
            // False means the package is missing, the PIN page was opened instead, or the
            // disclaimer was declined; nothing else happens then.
            if (await _guideUpdateService.CheckGuideForSecurePinAndDisclaimer(package.PackageId))
            {
                await _guideUpdateService.LoadPackage(package.GuideId, package.PackageId);
                // Notes and bookmarks lists show the current guide's entries.
                MessagingCenter.Send(this, "NoteUpdated");
                MessagingCenter.Send(this, "BookmarkUpdated");
            }
            IsBusy = false;
            IsEnabled = true;
        }

        /// <summary>
        /// Reorders the list on screen; packages keep no order of their own.
        /// </summary>
        private void ExecuteItemDraggingCommand(object args)
        {
            // Only a finished drop to a new position moves an item; for example, a drop from index
            // 2 to index 0 puts the third package at the top of the list.
            if (args is ItemDraggingEventArgs e && e.Action == DragAction.Drop && e.NewIndex != e.OldIndex)
            {
                Packages.Move(e.OldIndex, e.NewIndex);
            }
        }

        /// <summary>
        /// Removes the package from My Guides; it stays downloaded and can be made active again
        /// from the guide list. The current guide is cleared when it is the one removed.
        /// </summary>
        private async Task ExecuteDeleteCommand(PackageModel package)
        {
            if (package == null)
                return;

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var packageDb = sc.Resolve<IPackageRepository>();
                // The flags are changed on the entity read in this scope and saved through the
                // same repository.
                var stored = await packageDb.GetAsync(package.PackageId);
                stored.IsActive = false;
                stored.IsCurrentGuide = false;
                await packageDb.SaveAsync();
            }

            // The guide's key is kept with the value false. On a new device, SyncGuidesFromProfile
            // still downloads it, but since it is not in activeGuideIds it is stored inactive.
            App.UserProfile.DownloadedGuideIds[package.GuideId] = false;
            // With both ids cleared, NavigateToCorrectGuidePage no longer opens a guide on the
            // next start.
            if (App.UserProfile.CurrentPackageId == package.PackageId)
            {
                App.UserProfile.CurrentGuideId = 0;
                App.UserProfile.CurrentPackageId = 0;
            }
            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
            // The instance passed to the command is the list item itself, so Remove takes it off
            // the screen.
            Packages.Remove(package);
            // The notes and bookmarks lists show the current guide's entries, and that guide may
            // have just been cleared.
            MessagingCenter.Send(this, "NoteUpdated");
            MessagingCenter.Send(this, "BookmarkUpdated");
        }
    }
}
