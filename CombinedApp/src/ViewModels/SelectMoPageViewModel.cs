/*
 * Lets the user pick a medical organisation site from a list and a map, then records it in the
 * user profile. Navigation in stores the current stage and page, then either requests the device
 * location (polling the permission on the first visit) or reuses a cached fix. A fix loads nearby
 * sites, while typed terms are throttled and sent to a site search. Both paths replace
 * SearchResults and MapMarkers, and marker taps map back to list items by name. Tapping a site
 * shows a confirmation popup whose accept runs MoSelected, which may offer to restore old guides
 * before navigating on and sending "MoUpdated".
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using CombinedApp.Services;
using Syncfusion.SfMaps.XForms;
using Xamarin.Forms;
using Xamarin.Essentials;
using Prism.Ioc;
using CombinedApp.Interfaces;
using Microsoft.AppCenter.Crashes;
using Syncfusion.XForms.PopupLayout;

namespace CombinedApp.ViewModels
{
    public class SelectMoPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService _pageDialogService;
        /// <summary>
        /// Replaced as a whole list by both the nearby-site load and the search, and never edited
        /// in place, so the setter's change notification is what refreshes the bound view.
        /// </summary>
        private List<AppSiteModel> _searchResults;
        private readonly IHttpService _http;
        /// <summary>
        /// Rebuilt as a new collection from each non-empty result set. The marker Label carries the
        /// site Name, which is the only link ExecuteMarkerSelectedCommand uses to find the site
        /// again.
        /// </summary>
        private ObservableCollection<MapMarker> _mapMarkers;
        private Point _geoLocation;
        private int _zoomLevel;
        private AppSiteModel _selectedListItem;
        /// <summary>
        /// Counts PollForFirstLocation calls. It is not reset in this class, so the 20-call limit
        /// spans the life of the instance.
        /// </summary>
        private int PollCount;
        
        /// <summary>
        /// Overwritten each time the popup template builds its label, so it holds the most recently
        /// built content.
        /// </summary>
        private Label _popupContent;

        private bool _isLocationEnabled;

        public bool IsLocationEnabled
        {
            get { return _isLocationEnabled; }
            set { SetProperty(ref _isLocationEnabled, value); }
        }
        
        public int ZoomLevel
        {
            get
            {
                return _zoomLevel;
            }

            set
            {
                SetProperty(ref _zoomLevel, value);
            }
        }

        private ViewCell LastCell { get; set; }
        /// <summary>
        /// Each accepted search term swaps in a new source and cancels this one, which is how older
        /// pending searches are dropped.
        /// </summary>
        CancellationTokenSource _throttleCts = new CancellationTokenSource();

        /// <summary>
        /// These getters build a new DelegateCommand on every read, each wrapping the same handler.
        /// </summary>
        public DelegateCommand<string> SearchCommand => new DelegateCommand<string>(ExecuteSearch);
        public DelegateCommand<AppSiteModel> ItemTappedCommand => new DelegateCommand<AppSiteModel>(ExecuteItemTapped);
        public DelegateCommand GetLocationCommand => new DelegateCommand(ExecuteGetLocation);
        public DelegateCommand<object> MarkerSelectedCommand => new DelegateCommand<object>(ExecuteMarkerSelectedCommand);
        /// <summary>
        /// Holds the "navigate" parameter as given. Only the exact string "false" changes
        /// behaviour, making NavigateOn go back instead of forward.
        /// </summary>
        public string Navigate { get; set; }
        public Point GeoLocation
        {
            get { return _geoLocation; }
            set
            {
                SetProperty(ref _geoLocation, value);
            }
        }
        public ObservableCollection<MapMarker> MapMarkers
        {
            get { return _mapMarkers; }
            set
            {
                SetProperty(ref _mapMarkers, value);
            }
        }
        public List<AppSiteModel> SearchResults
        {
            get
            {
                return _searchResults;
            }

            set
            {
                SetProperty(ref _searchResults, value);
            }
        }
        public AppSiteModel SelectedListItem
        {
            get
            {
                return _selectedListItem;
            }

            set
            {
                SetProperty(ref _selectedListItem, value);
            }
        }


        public SelectMoPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IHttpService http)
            : base(navigationService)
        {
            _pageDialogService = pageDialogService;
            Title = "Select Medical Organisation";
            _http = http;
            MapMarkers = new ObservableCollection<MapMarker>();
            // Waits synchronously on the permission check, so IsLocationEnabled starts true only
            // for Granted. Denied, unknown or restricted all start as false.
            IsLocationEnabled = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result == PermissionStatus.Granted;
        }

        private async void ExecuteMarkerSelectedCommand(object obj)
        {
            // The first site whose Name equals the marker Label wins, so duplicate names resolve
            // to the earliest result, and no match sets SelectedListItem to null.
            SelectedListItem = SearchResults.FirstOrDefault(s => s.Name == (obj as MapMarker).Label);
        }

        /// <summary>
        /// Rechecks the permission every 500 ms, and a single run stops by its 21st call. Granted
        /// at any point enables location and fetches a fix. Once PollCount passes 20, Denied
        /// disables location, and any other status enables it and fetches anyway. Example: a
        /// permission still undecided on call 21 gives PollCount 21 and is not Denied, so the
        /// second branch runs and a fix is attempted.
        /// </summary>
        private async Task PollForFirstLocation()
        {
            PollCount++;
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Denied &&
                PollCount > 20)
            {
                IsLocationEnabled = false;
            }
            else if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted ||
                     PollCount > 20)
            {
                IsLocationEnabled = true;
                ExecuteGetLocation();
            }
            else
            {
                await Task.Delay(500).ContinueWith(async a => await PollForFirstLocation());
            }
        }

        /// <summary>
        /// OnNavigatedTo
        /// </summary>
        /// <param name="parameters"></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            //store in preferences
            Preferences.Set("currentStage", (int)Stage.OrganisationScreens);
            Preferences.Set("currentPage", (int)OrganisationScreens.SelectMoPage);

            App.CurrentStage = (int)Stage.OrganisationScreens;
            App.CurrentPage = (int)OrganisationScreens.SelectMoPage;

            // A null parameters object fails the pattern and leaves Navigate unchanged. A
            // non-string value sets Navigate to null through the as cast.
            if (parameters?["navigate"] is object navigate)
            {
                Navigate = navigate as string;
            }
        
            // On the first visit, the location request is queued on the main thread and then the
            // permission is polled. The flag is set only after that await and is also saved under
            // "LocationRequested". Because of ConfigureAwait(false), the lines after the await may
            // run on a background thread.
            if (!App.LocationReuested)
            {
                ExecuteGetLocation();
                await PollForFirstLocation().ConfigureAwait(false);
                App.LocationReuested = true;
                Preferences.Set("LocationRequested", true);
            }
            else
            {
                //check the current location has characteristics (an earlier fetch may have had no fix)
                if (App.CurrentLocation != null && App.CurrentLocation.Latitude != 0 && App.CurrentLocation.Longitude != 0)
                {
                    // Reuses the cached fix without a new location request or a nearby-site load.
                    GeoLocation = new Point(App.CurrentLocation.Latitude, App.CurrentLocation.Longitude);
                    ZoomLevel = 13;
                }
                else   
                {
                    // A missing cached fix, or one with an exact zero coordinate, triggers a fresh
                    // request, which on success also reloads nearby sites.
                    ExecuteGetLocation();
                }
            }
        }

        private async void ExecuteItemTapped(AppSiteModel item)
        {
            // Taps on null and on the Id -999 placeholder that LoadNearestSites adds for an empty
            // result are ignored, so no popup appears for them.
            if (item == null)
                return;
            
            //filter out the placeholder entry
            if (item.Id == -999)
                return;
            
            Device.BeginInvokeOnMainThread(() =>
                {
                
                    // Missing coordinates become 0, so a site without them centres the map at
                    // latitude or longitude zero.
                    GeoLocation = new Point(item.Latitude.GetValueOrDefault(), item.Longitude.GetValueOrDefault());
                    ZoomLevel = 13; 
                }
            );
            
            // The template runs when the popup builds its content. When Name equals
            // OrganisationName, the organisation is named once. Otherwise both are shown, e.g.
            // Name "North Clinic" with OrganisationName "City Health" reads "Confirm North Clinic,
            // in City Health as your selected Site & Medical Organisation?". Null names appear as
            // empty text.
            DataTemplate popupTemplate = new DataTemplate(() =>
            {
                  _popupContent = new Label();

                  // Two null names compare equal here, giving the single-name wording with empty
                  // text.
                  if (item.Name == item.OrganisationName)
                  {
                      _popupContent.FormattedText = new FormattedString
                      {
                          Spans =
                          {
                              new Span
                              {
                                  Text = "Confirm ",
                                  FontAttributes = FontAttributes.Bold,
                                  TextColor = (Color)Application.Current.Resources["FgTextColor"],
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                              },
                              new Span
                              {
                                  Text = item.Name ?? "",
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                  TextColor = (Color)Application.Current.Resources["PrimaryBlue"],
                                  FontAttributes = FontAttributes.Bold

                              },
                              new Span
                              {
                                  Text = " as your selected Medical Organisation?",
                                  FontAttributes = FontAttributes.Bold,
                                  TextColor = (Color)Application.Current.Resources["FgTextColor"],
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                              },
                              

                          }
                      };
                  }
                  else
                  {
                      _popupContent.FormattedText = new FormattedString
                      {
                          Spans =
                          {
                              new Span
                              {
                                  Text = "Confirm ",
                                  FontAttributes = FontAttributes.Bold,
                                  TextColor = (Color)Application.Current.Resources["FgTextColor"],
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),


                              },
                                new Span
                              {
                                  Text = item.Name ?? "",
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                  TextColor = (Color)Application.Current.Resources["PrimaryBlue"],
                                  FontAttributes = FontAttributes.Bold

                              },
                              new Span
                              {
                                  Text = ", in ",
                                  FontAttributes = FontAttributes.Bold,
                                  TextColor = (Color)Application.Current.Resources["FgTextColor"],
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),


                              },
                              new Span
                              {
                                  Text = item.OrganisationName ?? "",
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                  TextColor = (Color)Application.Current.Resources["PrimaryBlue"],
                                  FontAttributes = FontAttributes.Bold

                              },
                              new Span
                              {
                                  Text = " as your selected Site & Medical Organisation?",
                                  FontAttributes = FontAttributes.Bold,
                                  TextColor = (Color)Application.Current.Resources["FgTextColor"],
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                              },

                          }
                      };
                  }

                  _popupContent.Padding = new Thickness(20);

                  return _popupContent;
            });
            
            // Accept runs MoSelected with the tapped item. No decline command is set, and the
            // close button is hidden. Colours come from application resources by key.
            SfPopupLayout popup = new SfPopupLayout
            {
                Padding = new Thickness(50),
                PopupView =
                {
                    ContentTemplate = popupTemplate,
                    HeaderTitle = "Select Organisation",
                    ShowCloseButton = false,
                    AppearanceMode = AppearanceMode.TwoButton,
                    AcceptCommand = (new Command(async () =>
                    {
                        await MoSelected(item);
                    })),
                    AcceptButtonText = "Accept",
                    DeclineButtonText = "Cancel",
                    BackgroundColor = (Color)Application.Current.Resources["ItemBgColor"],
                    PopupStyle = 
                    {
                        AcceptButtonBackgroundColor = (Color)Application.Current.Resources["ItemBgColor"],
                        DeclineButtonBackgroundColor = (Color)Application.Current.Resources["ItemBgColor"],
                        AcceptButtonTextColor = (Color)Application.Current.Resources["FgTextColor"],
                        DeclineButtonTextColor =  (Color)Application.Current.Resources["FgTextColor"],
                        FooterBackgroundColor = (Color)Application.Current.Resources["ItemBgColor"],
                        HeaderBackgroundColor = (Color)Application.Current.Resources["ItemBgColor"],
                        BorderColor = (Color)Application.Current.Resources["DisplayBgColor"],
                        HeaderTextColor = (Color)Application.Current.Resources["FgTextColor"],
                        
                    }
                },
            };
            
            // The popup is shown from the main thread, queued after the map recentre above.
            Device.BeginInvokeOnMainThread(() =>
            {
                popup.Show(false);
            });
          
        }
        
        /// <summary>
        /// Stores the chosen site, then decides where to go. Old guides are checked only when
        /// App.OldGuideInfoList has entries and no guide is current (CurrentGuideId 0); otherwise
        /// NavigateOn runs directly. "MoUpdated" is sent last, after whichever path ran, and is not
        /// sent if an exception escapes.
        /// </summary>
        private async Task MoSelected(AppSiteModel site)
        {
            
            App.HasNoGuidesAlertBeenDisplayed = false;

            App.UserProfile.CurrentMO = site;
            App.UserProfile.CurrentMoMasterKey = site.MasterKey;
            
            // The whole profile, including the new site and master key, is saved as JSON under
            // "UserProfile" before any migration or navigation.
            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

            if (App.OldGuideInfoList.Count > 0 && App.UserProfile.CurrentGuideId == 0)
            {
                try
                {
                    var oldGuideResult = await _http.CmsMigrationAsync(App.OldGuideInfoList).ConfigureAwait(false);

                    // The null-conditional chain turns a null result or a null list into a false
                    // comparison, so that case takes the else branch just like an empty list.
                    if (oldGuideResult?.MigrationResponses?.Count > 0)
                    {
                        //ask user here if they want to migrate PushId guides
                        var alertResult = false;

                        // The alert runs on the main thread. Its answer is passed out through the
                        // captured alertResult, which is read once the invoke completes.
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            alertResult = await _pageDialogService.DisplayAlertAsync("Restore existing guides?",
                                "Existing guides found from a previous version of MicroGuide, would you like to restore them?",
                                "Restore", "Cancel");
                        });

                        if (alertResult)
                        {
                            IsBusy = true;
                            BusyIndicatorText = "Restoring guides...";

                            // The guide update service is resolved from a container scope that
                            // lives through the downloads and the navigation and is disposed
                            // afterwards.
                            using (var sc = Prism.Ioc.ContainerLocator.Container.CreateScope())
                            {
                                var _guideUpdateService = sc.Resolve<IGuideUpdateService>();

                                // Responses are downloaded and processed one at a time in list
                                // order. An HttpServiceException partway through reaches the catch
                                // below, which navigates on with the guides processed so far.
                                foreach (var item in oldGuideResult.MigrationResponses)
                                {
                                    var updateData = await _http
                                        .DownloadUpdateResponseFromUrl(item.ResponseDownloadUrl).ConfigureAwait(false);
                                    
                                    await _guideUpdateService.ProcessGuideUpdateResponse(updateData, false, item.ActiveGuideIds);
                                }

                                await Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    NavigationParameters navParams = new NavigationParameters();
                                    navParams.Add("descriptionText", 
                                        "Guide restore process complete, please select a guide to use:");
                                    // The absolute URI resets the navigation stack to
                                    // SelectPackagePage and passes the prompt as
                                    // "descriptionText".
                                    var navResult = await NavigationService.NavigateAsync(
                                        "/NavigationPage/SelectPackagePage", navParams);
                                });
                            }
                        }
                        else
                        {
                            // Declining goes straight to NavigateToNextScreen, without the
                            // Navigate == "false" check that NavigateOn makes.
                            await Device.InvokeOnMainThreadAsync(() => NavigateToNextScreen(false));
                        }
                        
                    }
                    else
                    {
                        // Nothing to restore: on as when there were no old guides.
                        await Device.InvokeOnMainThreadAsync(NavigateOn);
                    }
                }
                catch (HttpServiceException serviceException)
                {
                    // Only HttpServiceException is caught here, and the user moves on without the
                    // old guides. Any other exception from migration propagates out of the accept
                    // command.
                    Crashes.TrackError(serviceException);
                    await Device.InvokeOnMainThreadAsync(NavigateOn);
                }
                
            }
            else
            {
                // When there are no old guides, or a guide is already current, migration is
                // skipped entirely.
                await NavigateOn();
            }

            MessagingCenter.Send(this, "MoUpdated");
        }

        /// <summary>
        /// After a choice with no old guides to restore: back when the page was opened with
        /// navigate=false, else on to the next screen.
        /// </summary>
        private async Task NavigateOn()
        {
            // The comparison is ordinal and case-sensitive, so "False", any other text or a
            // missing parameter (null) goes forward.
            if (Navigate == "false")
                await NavigationService.GoBackAsync();
            else
                NavigateToNextScreen(false);
        }

        private void ExecuteSearch (string searchTerm)
        {
            // Terms that are null, empty or at most two characters long are ignored. "ab" does
            // nothing, while "abc" starts a search.
            if (string.IsNullOrEmpty(searchTerm))
                return;

            if (searchTerm.Length <= 2 )
                return;

            // Swaps in a fresh source and cancels the old one in one step, so a delay still
            // pending from an earlier term ends cancelled. Because the continuation runs only on
            // RanToCompletion, a cancelled delay never searches. Example: "abc" then "abcd" within
            // 500 ms searches only "abcd". The search runs on the synchronization context captured
            // here.
            Interlocked.Exchange (ref _throttleCts, new CancellationTokenSource ()).Cancel ();
            Task.Delay(TimeSpan.FromMilliseconds (500), _throttleCts.Token)
                .ContinueWith (task => PerformSearch(searchTerm),
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async void PerformSearch(string searchTerm)
        {
            try
            {
                // Without internet access, no request is made and an alert explains why. With zero
                // results, SearchResults and MapMarkers keep their previous content.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var siteResponse = await _http.SearchSitesAsync(searchTerm);

                    if (siteResponse.Sites.Count > 0)
                    {
                        SearchResults = siteResponse.Sites.ToList();
                        // Coordinates become strings for the markers. A null latitude or longitude
                        // gives an empty string, since a nullable double without a value returns
                        // "" from ToString.
                        MapMarkers = new ObservableCollection<MapMarker>( siteResponse.Sites.Select(s => new MapMarker()
                        {
                            Label = s.Name,
                            Latitude = s.Latitude.ToString(),
                            Longitude = s.Longitude.ToString()
                        }).ToList());

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The map centres on the first result. If its latitude or longitude is
                            // zero or missing, a fixed default is used for that coordinate.
                            GeoLocation = new Point(
                                SearchResults.First().Latitude.GetValueOrDefault() == 0 ? 52.637494 : (double) SearchResults.First().Latitude,
                                SearchResults.First().Longitude.GetValueOrDefault() == 0 ? -1.125598 : (double) SearchResults.First().Longitude);
                            ZoomLevel = 13;
                        });
                    }
                }
                else
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await _pageDialogService.DisplayAlertAsync("No available network connection", "An active network connection is required to find organisations, please check network status and try again", "OK");
                    });
                    
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and reported to App Center only. The user sees no message,
                // and the old results remain.
                Console.WriteLine("Exception in SearchSitesAsync : " + e);
                Crashes.TrackError(e);
            }
        }

        private async void ExecuteGetLocation()
        {
            // Returns at once, because the whole lookup is queued on the main thread. Callers
            // cannot await it, and it may finish after OnNavigatedTo has moved on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                //Get current location first
                try
                {
                    var location = await Geolocation.GetLocationAsync();
                    // App.CurrentLocation is set before LoadNearestSites because that method reads
                    // its coordinates from it.
                    App.CurrentLocation = location;
                    
                    Preferences.Set("latitude", location.Latitude);
                    Preferences.Set("longitude", location.Longitude);

                    GeoLocation = new Point(location.Latitude, location.Longitude);
                    ZoomLevel = 13;

                    await LoadNearestSites();

                    //Update boolean to show/hide location icon
                    if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() ==
                        PermissionStatus.Denied)
                    {
                        IsLocationEnabled = false;
                    }
                    else if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() ==
                             PermissionStatus.Granted)
                    {
                        IsLocationEnabled = true;
                    }
                }
                catch (FeatureNotEnabledException fneEx)
                {
                    // Disabled location services turn the flag off without logging or reporting.
                    // Every other failure also turns it off but is logged and reported.
                    IsLocationEnabled = false;
                }
                catch (Exception ex)
                {
                    IsLocationEnabled = false;
                    Console.WriteLine(ex);
                    Crashes.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// Needs App.CurrentLocation to be set, which ExecuteGetLocation does just before calling.
        /// Failures are logged and reported as in the search path.
        /// </summary>
        private async Task LoadNearestSites()
        {
            
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var siteResponse = await _http.NearSitesAsync(new DistanceQueryRequestModel()
                        {Lat = App.CurrentLocation.Latitude, Lng = App.CurrentLocation.Longitude});

                    if (siteResponse.Sites.Count > 0)
                    {
                        // Unlike the search, an empty answer here is not ignored.
                        SearchResults = siteResponse.Sites.ToList();
                        MapMarkers = new ObservableCollection<MapMarker>(siteResponse.Sites.Select(s =>
                                new MapMarker()
                                {
                                    Label = s.Name,
                                    Latitude = s.Latitude.ToString(),
                                    Longitude = s.Longitude.ToString()
                                })
                            .ToList());
                    }
                    else
                    {
                        // An empty answer replaces the list with one placeholder row, Id -999,
                        // carrying the message as its Name, and ExecuteItemTapped ignores taps on
                        // it. MapMarkers is left as it was.
                        SearchResults = new List<AppSiteModel>()
                        {
                            new AppSiteModel()
                            {
                                Name =
                                    "No medical organisations found in your location, please try manually searching above.",
                                Id = -999
                            }
                        };
                    }
                }
                else
                {
                    // Offline, no request is made and the previous list and markers remain.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await _pageDialogService.DisplayAlertAsync("No available network connection", "An active network connection is required to locate organisations, please check network status and try again", "OK");
                    });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in NearSitesAsync: " + e);
                Crashes.TrackError(e);
            }
        }
    }
}
