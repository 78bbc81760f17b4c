/*
 * Backs a page that lists the guides published for one medical organisation and downloads all of
 * them or a chosen subset. On forward navigation it fills Guides from one of three sources: a list
 * passed in the navigation parameters, the app-wide active-guide cache for the profile's current
 * organisation, or a server query by that organisation's master key. Each source is then matched
 * by PackageId against the local package repository to flag guides that are already downloaded or
 * active. The download command sends an update check to the server and hands the response to the
 * guide update service. With several packages chosen it opens a selection page; with one it runs
 * the PIN and disclaimer check and loads it. IsBusy is set around these async steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using CombinedApp.Services;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CombinedApp.Interfaces;
using Xamarin.Essentials;
using Prism.Ioc;
using CombinedApp.DAL;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Internals;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// Title, IsBusy, BusyIndicatorText, NavigationService, Logger and SetProperty are used here
    /// but declared outside this class.
    /// </summary>
    public class MoGuideListPageViewModel : ViewModelBase
    {
        #region private fields

        /// <summary>
        /// Always replaced by assigning a new list, so SetProperty sees a new reference and raises
        /// the change for the bound view.
        /// </summary>
        private List<PackageModel> _guides;
        private readonly IHttpService _http;
        private readonly IPageDialogService _dialogService;
        private string _centreName;
        private AppSiteModel _site;
        /// <summary>
        /// Filled by the view with plain objects; the download command casts each one to
        /// PackageModel, so any other item type makes Cast throw.
        /// </summary>
        private ObservableCollection<object> _selectedGuides;
        private bool _isItemSelected;
        /// <summary>
        /// Set to true only when the server returns no guides, and never reset here after the
        /// constructor.
        /// </summary>
        private bool _noGuidesForOrganisation;

        #endregion

        #region public Properties

        public bool NoGuidesForOrganisation
        {
            get => _noGuidesForOrganisation;
            set => SetProperty(ref _noGuidesForOrganisation, value);
        }

        public AppSiteModel Site
        {
            get => _site;
            set => SetProperty(ref _site, value);
        }

        public string CentreName
        {
            get => _centreName;
            set => SetProperty(ref _centreName, value);
        }

        /// <summary>
        /// Each read builds a new command, and neither command has a CanExecute predicate, so both
        /// can always run.
        /// </summary>
        public DelegateCommand<object> SelectionChangedCommand => new DelegateCommand<object>(ExecuteSelectionChangedCommand);
        /// <summary>
        /// A parameter of "all" downloads every listed guide; any other value, null included,
        /// downloads only the current selection.
        /// </summary>
        public DelegateCommand<string> DownloadCommand => new DelegateCommand<string>(ExecuteDownloadCommand);

        public bool IsItemSelected
        {
            get => _isItemSelected;

            set => SetProperty(ref _isItemSelected, value);
        }

        public List<PackageModel> Guides
        {
            get => _guides;
            set => SetProperty(ref _guides, value);
        }

        public ObservableCollection<object> SelectedGuides
        {
            get => _selectedGuides;
            set => SetProperty(ref _selectedGuides, value);
        }

        #endregion

        #region constructors
        public MoGuideListPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IHttpService http) : base(navigationService)
        {
            Title = AppResources.DownloadGuides;
            BusyIndicatorText = AppResources.Loading + @"...";
            IsBusy = false;
            _http = http;
            _dialogService = pageDialogService;
            // Starts as an empty collection so ExecuteSelectionChangedCommand can read Count
            // without a null check.
            SelectedGuides = new ObservableCollection<object>();
            IsItemSelected = false;
            NoGuidesForOrganisation = false;
        }

        #endregion

        #region override  methods 

        /// <summary>
        /// Prism does not await this async void override, so the page can appear before Guides is
        /// set; IsBusy covers that gap.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Back navigation, for example returning from SelectPackagePage or FindActivePackage,
            // keeps the current list and does not reload it.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                IsBusy = true;
                // The as cast yields null when the key is absent or holds another type, which
                // sends control to the profile-based branches.
                var res = parameters?[@"guides"] as List<PackageModel>;
                // Puts the newest LastPublished first; only this path sorts, and the other two
                // keep the order of their source.
                if (res != null) res = res.OrderByDescending(g => g.LastPublished).ToList();
                Site = (AppSiteModel)parameters[@"site"];
                CentreName = (string)parameters[@"centreName"];
                if (Site != null) this.Title = Site.OrganisationName;

                // The passed list is used only when site, centre name and guides are all present.
                if (Site != null && CentreName != null && res != null)
                {
                    using var sc = ContainerLocator.Container.CreateScope();
                    {
                        var pkgRepository = sc.Resolve<IPackageRepository>();
                        var localGuides = await pkgRepository.GetAllAsync();

                        // Flags are only ever raised, never cleared: a remote guide with PackageId
                        // 7 is marked downloaded if a local record with PackageId 7 has
                        // IsDownloaded true, and stays as it was otherwise.
                        res.Where(g => localGuides.Any(a => a.PackageId == g.PackageId && a.IsDownloaded)).ToList().ForEach(e => e.IsDownloaded = true);

                        res.Where(g => localGuides.Any(a => a.PackageId == g.PackageId && a.IsActive)).ToList().ForEach(e => e.IsActive = true);

                        Guides = res;
                    }
                }
                else if (App.UserProfile.CurrentMO == null)
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await _dialogService.DisplayAlertAsync("Missing profile information", "Medical Organisation missing from profile, please select a default medical organisation by editing your profile.", "OK").ConfigureAwait(false);
                    });
                }
                else
                {
                    // An empty shared cache means it has not been loaded; it is refreshed when
                    // online, and when offline an alert is shown and the code falls through to the
                    // direct server query below.
                    if (!App.ActiveGuides.PublisherSites.Any())
                    {
                        Logger.Debug("Not loaded yet.");

                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await _http.RefreshActiveGuidesAsync();
                        }
                        else
                        {
                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                await _dialogService.DisplayAlertAsync("No available network connection", "An active network connection is required to download guides, please check network status and try again", "OK");
                            });
                        }
                    }

                    //check active guide list for download status
                    if (App.ActiveGuides.PublisherSites.Any(s => s.MasterKey == App.UserProfile.CurrentMO.MasterKey))
                    {
                        // Used when the cache holds a site whose MasterKey matches the profile's
                        // current organisation.
                        using var sc = ContainerLocator.Container.CreateScope();

                        {
                            var pkgRepository = sc.Resolve<IPackageRepository>();
                            // On this path and the server path, the site and centre name come from
                            // the profile, not from the parameters.
                            Site = App.UserProfile.CurrentMO;
                            CentreName = App.UserProfile.CurrentMO.OrganisationName;
                            var localGuides = await pkgRepository.GetAllAsync();

                            var site = App.ActiveGuides.PublisherSites.FirstOrDefault(s => s.MasterKey == App.UserProfile.CurrentMO.MasterKey);

                            var activeGuides = site?.Guides?.ToList();

                            activeGuides?.Where(g => localGuides.Any(a => a.PackageId == g.PackageId && a.IsDownloaded)).ToList().ForEach(e => e.IsDownloaded = true);

                            activeGuides?.Where(g => localGuides.Any(a => a.PackageId == g.PackageId && a.IsActive)).ToList().ForEach(e => e.IsActive = true);

                            Guides = activeGuides;
                        }
                    }
                    else
                    {
                        // The organisation is not in the cache, so its guides are requested from
                        // the server by master key.
                        var response = await _http.GetGuidesBySiteMasterKeyAsync(App.UserProfile.CurrentMO.MasterKey);

                        // if guides for the organisation - update the downloaded and active
                        if (response.Guides.Count > 0)
                        {
                            using var sc = ContainerLocator.Container.CreateScope();
                            {
                                var pkgRepository = sc.Resolve<IPackageRepository>();
                                Site = App.UserProfile.CurrentMO;
                                CentreName = App.UserProfile.CurrentMO.OrganisationName;
                                var localGuides = await pkgRepository.GetAllAsync();

                                // Synchronise the downloaded and active guides against local guides
                                response.Guides.Where(g => localGuides.Any(a => a.PackageId == g.PackageId && a.IsDownloaded)).ToList().ForEach(e => e.IsDownloaded = true);

                                response.Guides.Where(g => localGuides.Any(a => a.PackageId == g.PackageId && a.IsActive)).ToList().ForEach(e => e.IsActive = true);

                                Guides = response.Guides.ToList();
                            }
                        }
                        else
                        {
                            NoGuidesForOrganisation = true;

                            // App.HasNoGuidesAlertBeenDisplayed limits the alert to one showing
                            // for as long as that flag stays true.
                            if (!App.HasNoGuidesAlertBeenDisplayed)
                            {
                                await Device.InvokeOnMainThreadAsync(async () =>
                                await _dialogService.DisplayAlertAsync("No guides for selected Organisation", "At present there is no guidance available for " + App.UserProfile.CurrentMO.Name + ", click OK to find alternative guides.", "OK"));

                                App.HasNoGuidesAlertBeenDisplayed = true;
                            }

                            // The navigation is not awaited, so IsBusy is cleared just after it
                            // starts; offline, the user stays on this empty list.
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                NavigationService.NavigateAsync(@"FindActivePackage");
                        }
                    }
                }
                // Reached on every forward path unless an earlier await throws.
                IsBusy = false;
            }
        }

        #endregion

        #region private methods
        private async void ExecuteDownloadCommand(string mode)
        {
            IsBusy = true;
            BusyIndicatorText = AppResources.DownloadGuides + @"...";
            // download selected Packages
            var selectedPackages = new List<PackageModel>();
            // Null Guides or SelectedGuides simply leave selectedPackages empty.
            if (mode == @"all")
            {
                if (Guides != null && Guides.Any())
                {
                    selectedPackages.AddRange(Guides);
                }
            }
            else
            {
                if (SelectedGuides != null && SelectedGuides.Any())
                {
                    selectedPackages.AddRange(SelectedGuides.Cast<PackageModel>());
                }
            }

            // Starts empty so that, when nothing is selected, Count is 0 and the failure toast is
            // shown.
            ICollection<UpdateResponse> response = new List<UpdateResponse>();

            if (selectedPackages.Any())
            {
                var selectedPackage = selectedPackages.First();

                // Only the first package's organisation short code and GuideId are sent in the
                // update check, whatever the number selected.
                response = await _http.UpdateCheckWrapper(selectedPackage.OrganisationShortCode, selectedPackage.GuideId, 0);
            }

            // Any non-empty response counts as success; an empty one, from no selection or no
            // server result, shows the network error toast.
            if (response.Count > 0)
            {
                using var sc = ContainerLocator.Container.CreateScope();
                {
                    var _guideUpdateService = sc.Resolve<IGuideUpdateService>();
                    // Passes the GuideIds of every selected package, not only the one used for the
                    // update check.
                    await _guideUpdateService.ProcessGuideUpdateResponse(response, false, selectedPackages.Select(s => s.GuideId).ToList());

                    //Prompt the user to select a package if more than one is available
                    if (selectedPackages.Count > 1)
                    {
                        Logger.Debug(@"***** Navigate to SelectPackagePage");

                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            // The selection page receives the whole list under the key
                            // "selectedPackages".
                            var parameter = new NavigationParameters { { @"selectedPackages", selectedPackages } };

                            // The route starts with "/", so Prism treats it as absolute and
                            // rebuilds the navigation stack from the master-detail page.
                            var result = await NavigationService.NavigateAsync($@"/{AppConfig.GetMasterDetailPage}/NavigationPage/SelectPackagePage", parameter);
                            if (!result.Success)
                            {
                                var exception = result.Exception;
                                // A failed navigation is reported to App Center with the route and
                                // the current time as context.
                                Crashes.TrackError(exception,
                                            new Dictionary<string, string> { { @"Navigation ERROR", @"MoGuideList -> SelectPackagePage" + DateTime.Now } });
                            }

                            // Cleared inside the main-thread callback, so the spinner stays until
                            // navigation has finished.
                            IsBusy = false;

                        });
                        // Skips the single-package loading below.
                        return;
                    }

                    if (!selectedPackages.Any())
                        return;

                    // The package is loaded only after its secure PIN and disclaimer prompts
                    // succeed. If the user declines, nothing is loaded and the list shows again.
                    if (await _guideUpdateService.CheckGuideForSecurePinAndDisclaimer(selectedPackages.First().PackageId))
                    {
                        // The busy text switches from downloading to loading while the chosen
                        // package is opened.
                        BusyIndicatorText = AppResources.Loading + @" " + AppResources.Guide + @"...";
                        await _guideUpdateService.LoadPackage(selectedPackages.First().GuideId, selectedPackages.First().PackageId);
                    }

                    // Cleared whether or not the PIN and disclaimer check passed.
                    IsBusy = false;
                }
            }
            else
            {
                // The spinner is cleared before the error toast is sent on the main thread.
                IsBusy = false;

                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendError("Guide download failed, please check your network connection and try again.");
                });
            }
        }

        /// <summary>
        /// Reads the bound SelectedGuides collection and ignores obj; IsItemSelected becomes true
        /// when at least one guide is selected.
        /// </summary>
        private void ExecuteSelectionChangedCommand(object obj)
        {
            IsItemSelected = SelectedGuides.Count > 0;
        }

        #endregion
    }
}
