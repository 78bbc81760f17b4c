/*
 * Backs the profile editing screen. OnNavigatedTo loads genders, age ranges and institutions from
 * local repositories and copies App.UserProfile into the form fields. Text edits validate the
 * email and recompute IsEnabled. Picker changes and the save command compare the form with the
 * stored profile and, when they differ, UpdateProfileDetails copies the form into the profile,
 * stores it in Preferences and pushes it through IProfileService. A "MoUpdated" message from
 * SelectMoPageViewModel refreshes the institution name and saves. Logout resets the profile,
 * package flags and secure storage before returning to sign-in. Destroy drops the message
 * subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using CombinedApp.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.XForms.DataForm;
using Xamarin.Essentials;
using Xamarin.Forms;
using CombinedApp.Interfaces;

namespace CombinedApp.ViewModels
{
    public class MexEditProfilePageViewModel : ViewModelBase
    {
        private readonly IDownloadTaskManager _dl;
        private readonly IAgeRangeRepository _ageRangeDb;
        private readonly IGenderRepository _genderDb;
        private readonly IPackageRepository _packageDb;
        private readonly IInstitutionRepository _institutionDb;

        private readonly IProfileService _profileService;

        private AgeRange _selectedAgeRange;
        private Gender _selectedGender;
        private string _emailEntryText;
        private bool _emailAddressHasError;
        private string _lastNameText;
        private string _firstNameText;
        private ObservableCollection<AgeRange> _ageRanges;
        private ObservableCollection<Gender> _genders;
        private string _currentInstitutionName;
        /// <summary>
        /// Set by logout so that selection events arriving while the page is torn down do not save
        /// into the freshly reset profile.
        /// </summary>
        private bool isLoggedOut;

        /// <summary>
        /// Set in Destroy. Together with isLoggedOut, it makes ExecuteSelectionChangedCommand
        /// return early.
        /// </summary>
        private bool isDisposed;

        private ObservableCollection<Organisation> _institutions;
        private Organisation _selectedInstitution;

        public ObservableCollection<Gender> Genders
        {
            get => _genders;
            set => SetProperty(ref _genders, value);
        }

        public ObservableCollection<AgeRange> AgeRanges
        {
            get => _ageRanges;
            set => SetProperty(ref _ageRanges, value);
        }

        public bool EmailAddressHasError
        {
            get => _emailAddressHasError;
            set => SetProperty(ref _emailAddressHasError, value);
        }

        public string EmailEntryText
        {
            get => _emailEntryText;
            set => SetProperty(ref _emailEntryText, value);
        }

        public string LastNameText
        {
            get => _lastNameText;
            set => SetProperty(ref _lastNameText, value);
        }

        public string FirstNameText
        {
            get => _firstNameText;
            set => SetProperty(ref _firstNameText, value);
        }

        public AgeRange SelectedAgeRange
        {
            get => _selectedAgeRange;
            set { SetProperty(ref _selectedAgeRange, value); }
        }

        public Gender SelectedGender
        {
            get => _selectedGender;
            set => SetProperty(ref _selectedGender, value);
        }

        public Organisation SelectedInstitution
        {
            get => _selectedInstitution;
            set => SetProperty(ref _selectedInstitution, value);
        }

        public ObservableCollection<Organisation> Institutions
        {
            get => _institutions;
            set => SetProperty(ref _institutions, value);
        }

        public DelegateCommand SaveCommand => new DelegateCommand(ExecuteSaveCommand);
        public DelegateCommand LogoutCommand => new DelegateCommand(ExecuteLogoutCommand);
        public DelegateCommand SelectMoCommand => new DelegateCommand(ExecuteSelectMoCommand);
        public DelegateCommand TextChangedCommand => new DelegateCommand(ExecuteTextChangedCommand);

        public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);

        public DelegateCommand DeleteProfileCommand => new DelegateCommand(ExecuteDeleteProfileCommand);

        private async void ExecuteDeleteProfileCommand()
        {
            await NavigationService.NavigateAsync("DeleteUserProfilePage");
        }

        public MexEditProfilePageViewModel(INavigationService navigationService,
            IPackageRepository packageRepository,
            IProfileService profileService,
            IAgeRangeRepository ageRangeRepository,
            IGenderRepository genderRepository,
            IInstitutionRepository institutionRepository,
            IDownloadTaskManager downloadTaskManager
            ) : base(navigationService)
        {
            // IsEnabled starts false here and becomes true once OnNavigatedTo has filled the form.
            Title = AppResources.EditProfile;
            isLoggedOut = false;

            _packageDb = packageRepository;
            _ageRangeDb = ageRangeRepository;
            _genderDb = genderRepository;
            _institutionDb = institutionRepository;

            _profileService = profileService;

            _dl = downloadTaskManager;

            CurrentInstitutionName =
                App.UserProfile.Institution?.Name ?? "Not selected, please choose an Institution";


            // The subscription is keyed to this instance and removed in Destroy. The handler
            // marshals to the main thread, shows the new organisation name, waits 500 ms, then
            // saves the profile and shows a toast.
            MessagingCenter.Subscribe<SelectMoPageViewModel>(this, "MoUpdated",
                async (sender) =>
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        CurrentInstitutionName = App.UserProfile.CurrentMO.OrganisationName;
                        await Task.Delay(500);
                        await UpdateProfileDetails();
                        ToastHelper.SendMessage("Medical Organisation Updated");
                    }).ConfigureAwait(false);
                });

            IsEnabled = false;
        }

        private void ExecuteTextChangedCommand()
        {
            var pattern = @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@" +
                          @"((([\-\w]+\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$";

            // An empty email is not flagged as malformed, but CheckFormComplete still treats it as
            // incomplete.
            if (string.IsNullOrEmpty(EmailEntryText))
            {
                EmailAddressHasError = false;
            }
            else
            {
                EmailAddressHasError = !Regex.IsMatch(EmailEntryText, pattern);
            }


            CheckFormComplete();
        }

        public string CurrentInstitutionName
        {
            get => _currentInstitutionName;
            set => SetProperty(ref _currentInstitutionName, value);
        }

        private async void ExecuteLogoutCommand()
        {
            // Clearing download tasks first keeps queued downloads from running on after the
            // profile is reset.
            _dl.ClearTasks();
            // Mark any downloads as not active.
            // Mark all packages as not isActive.
            isLoggedOut = true;
            App.UserProfile = null;
            // The profile is replaced rather than set to null, so code reading App.UserProfile
            // after logout finds a LoggedOut profile instead of null.
            App.UserProfile = new UserProfile();
            App.UserProfile.UserState = UserState.LoggedOut;
            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

            var packages = await _packageDb.GetAllAsync();
            // Only packages already downloaded are reset. Each one is written back by PackageId.
            foreach (var package in packages.Where(p => p.IsDownloaded))
            {
                package.IsActive = false;
                package.IsCurrentGuide = false;
                package.IsDisclaimerAccepted = false;
                package.IsUnlocked = false;
                await _packageDb.UpdateAsync(package, package.PackageId);
            }

            SecureStorage.RemoveAll();
            Preferences.Set("currentStage", (int)Stage.LoginScreens);
            Preferences.Set("currentPage", (int)LoginScreens.SignInPage);
            App.CurrentStage = (int)Stage.LoginScreens;
            App.CurrentPage = (int)LoginScreens.SignInPage;
            // The absolute URI replaces the whole navigation stack with the sign-in page, so Back
            // cannot return to the signed-in screens.
            await NavigationService.NavigateAsync("myapp:///NavigationPage/SignInPage");
        }

        private async void ExecuteSelectMoCommand()
        {
            // The result of the MO selection comes back through the "MoUpdated" message handled in
            // the constructor.
            await NavigationService.NavigateAsync("SelectMoPage?navigate=false");
        }

        /// <summary>
        /// Saves only when name, email, age range or gender differ from the stored profile. An
        /// institution change alone only shows the toast.
        /// </summary>
        private async void ExecuteSaveCommand()
        {
            if (FirstNameText != App.UserProfile.FirstName ||
                LastNameText != App.UserProfile.LastName ||
                EmailEntryText != App.UserProfile.Email ||
                SelectedAgeRange != App.UserProfile.AgeRange ||
                SelectedGender != App.UserProfile.Gender)
            {
                // UpdateProfileDetails also writes SelectedInstitution and the email into the
                // profile before the remote update.
                await UpdateProfileDetails();
            }
            else
            {
                // No changes made, inform.
                await Device.InvokeOnMainThreadAsync(() => ToastHelper.SendMessage("Profile Saved"));
            }
        }


        private async void ExecuteSelectionChangedCommand()
        {
            // (annoyingly Fires a few times)
            if (isDisposed || isLoggedOut)
            {
                return;
            }

            // Email is not compared here, so an email edit alone is saved only through
            // SaveCommand. The first call copies the form into the profile before its first await,
            // so repeated firings find no difference and skip the save.
            if (FirstNameText != App.UserProfile.FirstName || LastNameText != App.UserProfile.LastName ||
                SelectedAgeRange != App.UserProfile.AgeRange || SelectedGender != App.UserProfile.Gender)
            {
                await UpdateProfileDetails();
            }
        }

        /// <summary>
        /// Ids are taken with null propagation, so a cleared age range, gender or institution
        /// stores a null Id rather than throwing.
        /// </summary>
        private async Task UpdateProfileDetails()
        {
            // Capture fitrst, and last name.
            App.UserProfile.FirstName = FirstNameText;
            App.UserProfile.LastName = LastNameText;
            App.UserProfile.Email = EmailEntryText;
            App.UserProfile.AgeRange = SelectedAgeRange;
            App.UserProfile.AgeRangeId = SelectedAgeRange?.Id;
            App.UserProfile.Gender = SelectedGender;
            App.UserProfile.GenderId = SelectedGender?.Id;

            App.UserProfile.Institution = SelectedInstitution;
            App.UserProfile.InstitutionId = SelectedInstitution?.Id;

            // Preferences is written before the remote update, so the local copy already holds the
            // new values if UpdateCognitoProfile fails.
            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

            await _profileService.UpdateCognitoProfile(true, true);
        }

        private void ExecuteValidatedCommand(ValidatingEventArgs args)
        {
        }

        /// <summary>
        /// Called when the view is about to appear on the screen. Loads the lookup lists and populates the form from the user profile.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back from SelectMoPage or DeleteUserProfilePage skips this block, so unsaved
            // edits in the form are kept.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                // Build the Genders
                var genders = await _genderDb.GetAllAsync();
                var resultGenders = genders.OrderBy(s => s.Title);
                Genders = new ObservableCollection<Gender>(resultGenders);

                // Build the AgeRanges
                var ageRanges = await _ageRangeDb.GetAllAsync();
                var resultAgeRanges = ageRanges.OrderBy(s => s.Title);
                AgeRanges = new ObservableCollection<AgeRange>(resultAgeRanges);

                var institutions = await _institutionDb.GetAllAsync();
                var resultInstitutions = institutions.OrderBy(s => s.Name);
                Institutions = new ObservableCollection<Organisation>(resultInstitutions);

                // Lists are filled before the selections are assigned, so the pickers already
                // contain the items being selected. Only FirstName falls back to an empty string.
                // The other fields stay null when the profile has none.
                FirstNameText = App.UserProfile.FirstName ?? "";
                LastNameText = App.UserProfile.LastName;
                EmailEntryText = App.UserProfile.Email;
                SelectedGender = App.UserProfile.Gender;
                SelectedAgeRange = App.UserProfile.AgeRange;
                SelectedInstitution = App.UserProfile.Institution;

                // IsEnabled is set true here without running CheckFormComplete. It is rechecked
                // only on the next text change.
                IsEnabled = true;
            }

            base.OnNavigatedTo(parameters);
        }

        private void CheckFormComplete()
        {
            // The form is complete only when every text field is non-empty, the email passes the
            // pattern, and both an age range and a gender are chosen. The institution is not
            // required.
            if (!string.IsNullOrEmpty(EmailEntryText) && !EmailAddressHasError &&
                !string.IsNullOrEmpty(FirstNameText) && !string.IsNullOrEmpty(LastNameText) && SelectedAgeRange != null &&
                SelectedGender != null)
            {
                IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            isDisposed = true;
            // After unsubscribing, "MoUpdated" messages no longer reach this disposed instance.
            MessagingCenter.Unsubscribe<SelectMoPageViewModel>(this, "MoUpdated");
        }
    }
}
