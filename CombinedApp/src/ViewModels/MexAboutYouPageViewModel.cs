/*
 * View model for a registration step that collects name, email, gender and age range and writes
 * them into the user profile. OnNavigatedTo marks registration stage page one and, unless
 * returning by back navigation, fills the picker lists and disables the continue button. The bound
 * text and selection commands re-run CheckFormComplete, which enables the button only for a
 * complete form with a valid email. Continue and Skip both copy the fields to the profile, save it
 * to preferences and move on through the base class.
 */
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
    public class MexAboutYouPageViewModel : ViewModelBase
    {
        private AgeRange _selectedAgeRange;
        private Gender _selectedGender;

        private bool _emailAddressHasError;
        private string _emailEntryText;
        private string _firstNameText;
        private string _lastNameText;

        private List<AgeRange> _ageRanges;
        private List<Gender> _genders;

        public DelegateCommand PrivacyPolicyCommand
        {
            get { return new DelegateCommand(async () => await ExecutePrivacyPolicyCommand()); }
        }

        public List<Gender> Genders
        {
            get { return _genders; }
            set { SetProperty(ref _genders, value); }
        }

        public List<AgeRange> AgeRanges
        {
            get { return _ageRanges; }
            set { SetProperty(ref _ageRanges, value); }
        }

        public bool EmailAddressHasError
        {
            get { return _emailAddressHasError; }
            set { SetProperty(ref _emailAddressHasError, value); }
        }

        public string EmailEntryText
        {
            get { return _emailEntryText; }
            set { SetProperty(ref _emailEntryText, value); }
        }

        public string LastNameText
        {
            get { return _lastNameText; }
            set { SetProperty(ref _lastNameText, value); }
        }

        public string FirstNameText
        {
            get { return _firstNameText; }
            set { SetProperty(ref _firstNameText, value); }
        }

        public AgeRange SelectedAgeRange
        {
            get => _selectedAgeRange;
            set => SetProperty(ref _selectedAgeRange, value);
        }

        public Gender SelectedGender
        {
            get => _selectedGender;
            set => SetProperty(ref _selectedGender, value);
        }

        public DelegateCommand SelectionChangedCommand
        {
            get
            {
                return new DelegateCommand(ExecuteSelectionChangedCommand);
            }
        }
        
        public DelegateCommand ContinueCommand
        {
            get
            {
                return new DelegateCommand(ExecuteContinue);
            }
        }

        public DelegateCommand TextChangedCommand
        {
            get
            {
                return new DelegateCommand(ExecuteTextChangedCommand);
            }
        }
        
        public DelegateCommand SkipCommand
        {
            get
            {
                return new DelegateCommand(ExecuteSkipCommand);
            }
        }

        private void ExecuteSkipCommand()
        {
            // Skip runs the same save as Continue, so whatever has been typed or picked so far,
            // including nulls, is stored before moving on.
            ExecuteContinue();
        }

        private async Task ExecutePrivacyPolicyCommand()
        {
            await NavigationService.NavigateAsync("PolicyWebView?page=PrivacyPolicy");
        }
        
        private void ExecuteTextChangedCommand()
        {
            var emailPattern = @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*" + "@" + @"((([\-\w]+\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$";

            // An empty email is not flagged as an error, but CheckFormComplete still treats it as
            // incomplete.
            if (string.IsNullOrEmpty(EmailEntryText))
            {
                EmailAddressHasError = false;
            }
            else
            {
                EmailAddressHasError = !Regex.IsMatch(EmailEntryText, emailPattern);
            }

            CheckFormComplete();
        }
        
        public async void ExecuteContinue()
        {
            App.UserProfile.FirstName = FirstNameText;
            App.UserProfile.LastName = LastNameText;
            App.UserProfile.Email = EmailEntryText;

            // Every field is copied even when empty; with no gender or age range picked, both the
            // object and its Id become null.
            App.UserProfile.Gender = SelectedGender;
            App.UserProfile.GenderId = SelectedGender?.Id;

            App.UserProfile.AgeRange = SelectedAgeRange;
            App.UserProfile.AgeRangeId = SelectedAgeRange?.Id;

            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

            var nav = await base.ExecuteNextButtonCommand();
        }
        
        public async void ExecuteSelectionChangedCommand()
        {
            // Selections are copied to the profile as soon as they change, but a null selection
            // never clears an earlier value there.
            if (SelectedAgeRange != null)
            {
                App.UserProfile.AgeRange = SelectedAgeRange;
            }
            
            if (SelectedGender != null)
            {
                App.UserProfile.Gender = SelectedGender;
            }

            CheckFormComplete();
        }
        
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
            Preferences.Set("currentPage", 1);

            App.CurrentStage = (int)Stage.RegistrationScreens;
            App.CurrentPage = 1;

            var navType = parameters.GetNavigationMode();

            // Returning by back navigation keeps the entered values, the loaded lists and the
            // current button state.
            if (navType != NavigationMode.Back)
            {
                if (!string.IsNullOrEmpty(App.UserProfile.Email))
                {
                    // The prefilled email is not validated here; validation and the button state
                    // wait for the next text or selection command.
                    EmailEntryText = App.UserProfile.Email;
                }

                Genders = App.MexicoData.Genders.ToList();
                AgeRanges = App.MexicoData.AgeRanges.ToList();

                IsEnabled = false;
            }
        }

        public MexAboutYouPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        /// <summary>
        /// Setting the name or email properties alone does not call this, so IsEnabled changes only
        /// when TextChangedCommand or SelectionChangedCommand runs.
        /// </summary>
        private void CheckFormComplete()
        {
            if (!string.IsNullOrEmpty(EmailEntryText) &&
                !EmailAddressHasError &&
                !string.IsNullOrEmpty(FirstNameText) &&
                !string.IsNullOrEmpty(LastNameText) &&
                SelectedAgeRange != null && SelectedGender != null)
            {
                IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
            }
        }
    }
}
