/*
 * Lists publisher sites with active guides, sorted by name, and lets the user filter them or open
 * one. The sites come from the shared App.ActiveGuides cache. Arriving on the page fills the cache
 * only when it is empty, the refresh command clears and refetches it, and search filters the whole
 * cache rather than the list on screen. Search is debounced through _throttleCts, so only the last
 * term typed within 500 ms runs, on the captured synchronization context. Tapping a site navigates
 * to MoGuideListPage with that site's data.
 */
using CombinedApp.ApiClient;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using CombinedApp.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using CombinedApp.Resources;
using Prism.Services;
using Microsoft.AppCenter.Crashes;

namespace CombinedApp.ViewModels
{
    public class FindActivePackageViewModel : ViewModelBase
    {
        // Private Variables
        private List<ActiveSiteModel> _activeSites;
        private IPageDialogService _dialogService;
        private readonly IHttpService _http;

        public DelegateCommand RefreshSitesCommand => new DelegateCommand(() =>
        {
            ExecuteRefreshCommand();
        });

        public DelegateCommand<object> ItemTappedCommand => new DelegateCommand<object>(async (args) =>
        {
            await ExecuteItemTapped(args);
        });

        public DelegateCommand<string> SearchCommand => new DelegateCommand<string>(ExecuteSearch);

        public List<ActiveSiteModel> ActiveSites
        {
            get { return _activeSites; }
            set { SetProperty(ref _activeSites, value); }
        }

        /// <summary>
        /// Holds the token for the pending search delay; each longer search swaps in a fresh source
        /// and cancels the previous one, so at most one delayed search can still complete.
        /// </summary>
        private CancellationTokenSource _throttleCts = new CancellationTokenSource();

        public FindActivePackageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IHttpService http) : base(navigationService)
        {
            Title = AppResources.GetNewGuides;
            _dialogService = pageDialogService;
            _http = http;
        }

        private async void ExecuteRefreshCommand()
        {
            IsBusy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The cache is emptied before refetching, so if the refresh leaves it unfilled the
                // list ends up empty rather than stale.
                App.ActiveGuides = new ActiveGuidesResponse { PublisherSites = new List<ActiveSiteModel>() };
                await _http.RefreshActiveGuidesAsync();
                ActiveSites = App.ActiveGuides.PublisherSites.OrderBy(g => g.Name).ToList();
            }
            else
            {
                // Offline, the cache and the list are left untouched and only a toast is shown.
                await Device.InvokeOnMainThreadAsync(() => ToastHelper.SendError("No internet connection available"));                
            }
            IsBusy = false;
        }

        private async Task ExecuteItemTapped(object obj)
        {
            var tapped = obj as Syncfusion.ListView.XForms.ItemTappedEventArgs;
            var site = tapped.ItemData as ActiveSiteModel;
            var navParams = new NavigationParameters();
            // The target page receives the site converted to an app model, its guides as a list
            // (an empty one when Guides is null) and the organisation name as the centre name.
            navParams.Add("site", site.ToAppSiteModel());
            navParams.Add("guides", site.Guides?.ToList() ?? new List<PackageModel>());
            navParams.Add("centreName", site.OrganisationName);
            await NavigationService.NavigateAsync("MoGuideListPage", navigationParameters: navParams);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only run this code if this is an initial run of the page, not if we are returning
            // from a bitflow selection or preview
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                // If there is not active sites  loaded and no internet connection alert the user that an active connection is required
                if (!App.ActiveGuides.PublisherSites.Any())
                {
                    // A fetch happens only when the cache is empty, so revisiting the page reuses
                    // sites already loaded.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await _http.RefreshActiveGuidesAsync();
                    }
                    else
                    {
                        await Device.InvokeOnMainThreadAsync(async () => await _dialogService.DisplayAlertAsync("No available network connection", "An active network connection is required to download guides, please check network status and try again", "OK"));
                    }
                }
                // This runs even offline and then shows whatever the cache holds, possibly
                // nothing.
                ActiveSites = App.ActiveGuides.PublisherSites.OrderBy(g => g.Name).ToList();
            }
        }

        private void ExecuteSearch(string searchTerm)
        {
            // Terms of up to two characters, such as "ab", restore the full sorted list at once
            // instead of filtering.
            if (string.IsNullOrEmpty(searchTerm) || searchTerm.Length <= 2)
            {
                // A search still pending from a longer term is dropped with it.
                _throttleCts.Cancel();
                ActiveSites = App.ActiveGuides.PublisherSites.OrderBy(g => g.Name).ToList();
                return;
            }

            // Swaps in a new source and cancels the old one in one step. A delay still waiting on
            // the old token ends cancelled, and with OnlyOnRanToCompletion its search never runs,
            // so typing "car" then "card" within 500 ms searches only "card".
            Interlocked.Exchange(ref _throttleCts, new CancellationTokenSource()).Cancel();

            // FromCurrentSynchronizationContext runs the search on the context ExecuteSearch was
            // called from, so ActiveSites is set there.
            var task = Task.Delay(TimeSpan.FromMilliseconds(500), _throttleCts.Token)
                .ContinueWith(a =>
                {
                    PerformSearch(searchTerm);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async void PerformSearch(string searchTerm)
        {
            // Matching is case-insensitive through ToLower on both sides. It tests organisation
            // name, site name or any guide's sector name, skipping null fields.
            try
            {
                // Return Orgs whose name containts the search term, from all sites, not the
                // results of an earlier term
                var activeMasterSites = App.ActiveGuides.PublisherSites.OrderBy(g => g.Name).Where(s => ((s.OrganisationName != null && s.OrganisationName.ToLower().Contains(searchTerm.ToLower()))
                || (s.Name != null && s.Name.ToLower().Contains(searchTerm.ToLower()))
                || (s.Guides != null && s.Guides.Any(g => g.SectorName != null && g.SectorName.ToLower().Contains(searchTerm.ToLower()))))
                ).ToList();
                // When nothing matches, ActiveSites keeps the list it already had.
                if (activeMasterSites != null && activeMasterSites.Any())
                {
                    ActiveSites = activeMasterSites.ToList();
                }
            }
            catch (Exception e)
            {
                // Errors are caught here because an async void method has no caller to observe
                // them.
                Console.WriteLine("Exception in SearchSitesAsync : " + e);
                Crashes.TrackError(e);
            }
        }
    }
}
