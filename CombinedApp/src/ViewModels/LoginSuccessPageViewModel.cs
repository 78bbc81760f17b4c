/*
 * Runs after sign-in: it refreshes active guides, then brings the shared App.UserProfile in line
 * with the Cognito user before sending the user onward. A profile held in the Cognito
 * custom:UserProfile attribute replaces the local one. Its lookup ids are then resolved from local
 * repositories, and the result is saved to the server and to Preferences. Without that attribute,
 * only identity fields are copied from Cognito. Both outcomes of the sync, and a failed user
 * fetch, end in NavigateAway, which picks package selection or the registration flow from
 * CurrentPackageId.
 */
using CombinedApp.Models;
using Prism.Ioc;
using Xamarin.Forms;
using Prism.Navigation;
using Amazon.CognitoIdentityProvider.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.Services;
using CombinedApp.Helpers;
using Xamarin.Essentials;
using CombinedApp.DAL.Entities;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using Microsoft.Extensions.Logging;
using CombinedApp.Resources;
using Humanizer;
using CombinedApp.Extensions;

namespace CombinedApp.ViewModels
{
    public class LoginSuccessPageViewModel : ViewModelBase
    {
        private readonly IStartupPageService _startupPageService;
        private readonly IHttpService _http;

        public LoginSuccessPageViewModel(INavigationService navigationService, IHttpService http, IStartupPageService startupPageService) : base(navigationService)
        {
            Title = AppResources.LoginComplete;
            _http = http;
            _startupPageService = startupPageService;
            BusyIndicatorColor = (Color)Application.Current.Resources["ControlFgColor"];
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only run this code if this is an initial run of the page, not if we are returning
            // from a bitflow selection or preview
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                base.OnNavigatedTo(parameters);
                await _http.RefreshActiveGuidesAsync();               
                // If previosuly logged in, update the users name and email
                switch (App.UserProfile?.UserState)
                {
                    // Anonymous users skip the Cognito sync, logged-in and logged-out users both
                    // sync, and an expired login is routed by the startup page service. A null
                    // profile matches no case, so nothing navigates from here.
                    case UserState.Anonymous:
                        await NavigateAway();
                        break;
                    case UserState.LoggedOut:
                    case UserState.LoggedIn:
                        await SyncUserProfileWithCognito();
                        break;
                    case UserState.LoginExpired:
                        await _startupPageService.NavigateToCorrectGuidePage();
                        break;
                }
                if (App.UserProfile != null)
                {
                    // A visitor id is assigned only once and is stored with the profile as JSON
                    // under "UserProfile", using default serializer settings.
                    if (!App.UserProfile.VisitorId.HasValue)
                    {
                        App.UserProfile.VisitorId = Guid.NewGuid();
                        Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
                    }
                }             
            }
        }

        /// <summary>
        /// Fetches the Cognito user for the access token kept in SecureStorage, updates
        /// App.UserProfile from its attributes and finishes with NavigateAway.
        /// </summary>
        private async Task SyncUserProfileWithCognito()
        {
            IsBusy = true;
            BusyIndicatorText = AppResources.CheckingProfile;

            // Get users Cognito Attributes
            GetUserRequest request = new GetUserRequest
            {
                AccessToken = await SecureStorage.GetAsync("access_token")
            };
            GetUserResponse userResult;
            try
            {
                userResult = await AmazonCognitoHelper.IdentityClientProvider.GetUserAsync(request);
            }
            catch (Exception e)
            {
                // Without the user (no network, or a token the service refuses) the local profile
                // is kept as it is.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                IsBusy = false;
                await NavigateAway();
                return;
            }
            // Get Cognito UserProfile custom attribute.
            var customAtt = userResult.UserAttributes.FirstOrDefault(a => a.Name == "custom:UserProfile")?.Value;
            // If custom UserProfile attribute is present, assign this to an anonymous user profile)
            if (customAtt != null)
            {
                // The whole profile object is replaced. ServerProfileJsonSettings is the same
                // setting used to serialize the profile sent by SaveProfileAsync, so the attribute
                // and the saved profile share one format.
                App.UserProfile = JsonConvert.DeserializeObject<UserProfile>(customAtt, App.ServerProfileJsonSettings);
                var email = userResult.UserAttributes.FirstOrDefault(a => a.Name == "email")?.Value;
                if (App.UserProfile != null)
                {
                    // Email comes from the standard email attribute and overrides any value in the
                    // stored profile; it is null when the attribute is absent.
                    App.UserProfile.Email = email;
                }
                BusyIndicatorText = AppResources.SyncingProfile;
                await SyncUserProfileProperties(userResult);
                // A null profile makes the lifted comparison false, so no guide is activated. The
                // current guide is activated before the guide sync runs, and each step is awaited
                // on the thread pool.
                if (App.UserProfile?.CurrentGuideId > 0)
                {
                    BusyIndicatorText = $"{AppResources.Loading} {AppResources.Guide}...";
                    await Task.Run(async () =>
                    {
                        await _startupPageService.ActivateCurrentGuide();
                    });
                }
                await Task.Run(async () =>
                {
                    await _startupPageService.SyncGuidesFromProfile();
                });
            }
            else
            {
                // Without a stored profile, only the Cognito subject id, name and email are copied
                // onto the existing profile. Lookups, the server save and Preferences are not
                // touched in this branch.
                string uniqueID = userResult.UserAttributes.FirstOrDefault(a => a.Name == "sub")?.Value;
                string name = userResult.UserAttributes.FirstOrDefault(a => a.Name == "name")?.Value;
                string email = userResult.UserAttributes.FirstOrDefault(a => a.Name == "email")?.Value;
                App.UserProfile.UserGuid = uniqueID;
                App.UserProfile.Name = name;
                App.UserProfile.Email = email;
                
            }
            await NavigateAway();
        }

        /// <summary>
        /// Fills the name, subject id, current site and lookup objects of App.UserProfile from
        /// Cognito, the API and local repositories. It then saves the profile to the server and to
        /// Preferences.
        /// </summary>
        private async Task SyncUserProfileProperties(GetUserResponse userResult)
        {
            var fullNAme = userResult.UserAttributes.FirstOrDefault(a => a.Name == "name")?.Value;
            var sub = userResult.UserAttributes.FirstOrDefault(a => a.Name == "sub")?.Value;
            // A missing name becomes an empty string. A missing sub stays null and later fails the
            // GUID check, which skips the server save.
            App.UserProfile.Name = fullNAme ?? "";
            App.UserProfile.UserGuid = sub;
            // Synch site
            var sites = await _http.GetGuidesBySiteMasterKeyAsync(App.UserProfile.CurrentMoMasterKey);
            // The selected site for the current master key becomes CurrentMO and is upserted
            // locally by its Id. This happens inside a container scope, so scoped services are
            // released when the using block ends.
            if (sites != null)
            {
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    var _db = sc.Resolve<IAppSiteRepository>();
                    var site = sites.SelectedSite;
                    App.UserProfile.CurrentMO = site;
                    Logger.Debug($"Add/Update AppSite -  {site.Id}:{site.Name}");
                    await _db.AddOrUpdateAsync(site, site.Id);
                }
            }

            // Get Dimensions
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var _professionDb = sc.Resolve<IProfessionRepository>();
                var _gradeDb = sc.Resolve<IGradeRepository>();
                var _practiceAreaDb = sc.Resolve<IPracticeAreaRepository>();
                var _institutionDb = sc.Resolve<IInstitutionRepository>();
                var _levelOfCareDb = sc.Resolve<ILevelOfCareRepository>();
                var _profileTypeDb = sc.Resolve<IProfileTypeRepository>();
                var _categoryDb = sc.Resolve<ICategoryRepository>();
                var _categoryServiceDb = sc.Resolve<ICategoryServiceTypeRepository>();
                var _categorySpecialityDb = sc.Resolve<ICategorySpecialityRepository>();
                var _ageRangeDb = sc.Resolve<IAgeRangeRepository>();
                var _genderDb = sc.Resolve<IGenderRepository>();
                var _regionDb = sc.Resolve<IRegionRepository>();
                // Each nullable id is resolved to its entity from the local repository. An unset
                // id leaves the matching object as it was.
                if (App.UserProfile.GradeId.HasValue)
                {
                    var grade = await _gradeDb.GetAsync(App.UserProfile.GradeId.Value);
                    App.UserProfile.Grade = grade;
                }
                if (App.UserProfile.ProfessionId.HasValue)
                {
                    var profession = await _professionDb.GetAsync(App.UserProfile.ProfessionId.Value);
                    App.UserProfile.Profession = profession;
                }
                if (App.UserProfile.PracticeAreaId.HasValue)
                {
                    var practiceArea = await _practiceAreaDb.GetAsync(App.UserProfile.PracticeAreaId.Value);
                    App.UserProfile.PracticeArea = practiceArea;
                }
                if (App.UserProfile.LevelOfCareId.HasValue)
                {
                    // From here on awaits use ConfigureAwait(false), so the rest of the method,
                    // including the Preferences write, may continue on a thread-pool thread.
                    var levelOfCare = await _levelOfCareDb.GetAsync(App.UserProfile.LevelOfCareId.Value).ConfigureAwait(false);
                    App.UserProfile.LevelOfCare = levelOfCare;
                }
                if(App.UserProfile.ProfileTypeId.HasValue)
                {
                    var profileType = await _profileTypeDb.GetAsync(App.UserProfile.ProfileTypeId.Value).ConfigureAwait(false);
                    App.UserProfile.ProfileType = profileType;
                }
                if(App.UserProfile.CategoryId.HasValue)
                {
                    var category = await _categoryDb.GetAsync(App.UserProfile.CategoryId.Value).ConfigureAwait(false);
                    App.UserProfile.Category = category;
                }
                if (App.UserProfile.CategorySpecialityId.HasValue)
                {
                    var categorySpeciality = await _categorySpecialityDb.GetAsync(App.UserProfile.CategorySpecialityId.Value).ConfigureAwait(false);
                    App.UserProfile.CategorySpeciality = categorySpeciality;
                }
                if(App.UserProfile.CategoryServiceTypeId.HasValue)
                {
                    var categoryServiceType = await _categoryServiceDb.GetAsync(App.UserProfile.CategoryServiceTypeId.Value).ConfigureAwait(false);
                    App.UserProfile.CategoryServiceType = categoryServiceType;
                }
                if (App.UserProfile.InstitutionId.HasValue)
                {
                    var institution = await _institutionDb.GetAsync(App.UserProfile.InstitutionId.Value).ConfigureAwait(false);
                    App.UserProfile.Institution = institution;
                }
                if (App.UserProfile.AgeRangeId.HasValue)
                {
                    var ageRange = await _ageRangeDb.GetAsync(App.UserProfile.AgeRangeId.Value).ConfigureAwait(false);
                    App.UserProfile.AgeRange = ageRange;
                }
                if (App.UserProfile.GenderId.HasValue)
                {
                    var gender = await _genderDb.GetAsync(App.UserProfile.GenderId.Value).ConfigureAwait(false);
                    App.UserProfile.Gender = gender;
                }
                if (App.UserProfile.RegionId.HasValue)
                {
                    var region = await _regionDb.GetAsync(App.UserProfile.RegionId.Value).ConfigureAwait(false);
                    App.UserProfile.Region = region;
                }
                // The medical unit needs institution, region and level of care already loaded,
                // because their master key and ids select the site list. The unit is the site
                // whose SiteId equals MedicalUnitId, or null if none does.
                if (App.UserProfile.MedicalUnitId.HasValue
                    && App.UserProfile.Institution != null
                    && App.UserProfile.Region != null
                    && App.UserProfile.LevelOfCare != null)
                {
                    var medicalUnits = (await _http.GetSitesByRegionAndLevelOfCareAsync(App.UserProfile.Institution?.MasterKey, App.UserProfile.Region.Id, App.UserProfile.LevelOfCare.Id)).ToList();
                    App.UserProfile.MedicalUnit = medicalUnits.FirstOrDefault(m => m.SiteId == App.UserProfile.MedicalUnitId);
                }

                Guid guidTest = new Guid();
                // Only a subject id that parses as a GUID, such as 32 hex digits grouped
                // 8-4-4-4-12, is saved to the server. Anything else is reported as an error and
                // the save is skipped.
                if (Guid.TryParse(App.UserProfile.UserGuid, out guidTest))
                {
                    await _http.SaveProfileAsync(new ProfileModel
                    {
                        UniqueId = Guid.Parse(App.UserProfile.UserGuid),
                        // serialize the model with appropriate name strategy
                        KeyValuePairs = JsonConvert.SerializeObject(App.UserProfile, App.ServerProfileJsonSettings),
                    }).ConfigureAwait(false);
                }
                else
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Invalid GUID provided by Cognito"));
                }

                // The local copy uses default JSON settings, unlike the server format, and is
                // written even when the server save was skipped.
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
            }
        }

        /// <summary>
        /// Both branches run on the main thread. A failed navigation is only logged, not retried.
        /// </summary>
        private async Task NavigateAway()
        {
            // If the guide user profile is linked to returns to preview the new package overview, otherwise goes to the new package bitfow
            if (App.UserProfile.CurrentPackageId != 0)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    NavigationParameters navParams = new NavigationParameters();
                    navParams.Add("descriptionText", AppResources.GuideSyncComplete + ":");
                    // The absolute URI starting with "/" resets the navigation stack, so
                    // SelectPackagePage becomes the root inside a NavigationPage.
                    var result = await NavigationService.NavigateAsync("/NavigationPage/SelectPackagePage", navParams);
                    if (!result.Success)
                    {
                        Logger.Debug($"Nav error - SelectPackagePage: {JsonConvert.SerializeObject(result.Exception)}");
                    }
                });
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    BusyIndicatorText = AppResources.ContinueWithRegistration + "...";
                    // The one-second pause keeps the continuation text on screen before the page
                    // changes.
                    await Task.Delay(1000);
                    // The registration position is recorded as the sign-in page both in
                    // Preferences and on App before NavigateToNextScreen is called.
                    Preferences.Set("currentStage", (int)Stage.LoginScreens);
                    Preferences.Set("currentPage", (int)LoginScreens.SignInPage);
                    App.CurrentStage = (int)Stage.LoginScreens;
                    App.CurrentPage = (int)LoginScreens.SignInPage;
                    var result = await NavigateToNextScreen(false);
                    if (!result.Success)
                    {
                        Logger.Debug($"Nav error - NavigateToNextScreen {JsonConvert.SerializeObject(result.Exception)}");
                    }
                });
            }
        }
    }
}
