/*
 * Onboarding step that offers only the levels of care allowed for the user's region and saves the
 * chosen one to the profile as soon as it is picked. OnNavigatedTo records this step as page 3 of
 * the registration stage, and on a fresh visit rebuilds the list and disables Continue. Selection
 * changes toggle IsEnabled, and Continue then only moves forward.
 */
using System.Collections.Generic;
using System.Linq;
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;

namespace CombinedApp.ViewModels
{
  
    /// <summary>
    /// Onboarding step, stage 1, page 3. It picks the level of care allowed for the user's region.
    /// </summary>
    public class MexLevelOfCarePageViewModel : ViewModelBase
    {
        private List<LevelOfCare> _levelsOfCare;
        private LevelOfCare _selectedLevelOfCare;

        public LevelOfCare SelectedLevelOfCare
        {
            get => _selectedLevelOfCare;
            set => SetProperty(ref _selectedLevelOfCare, value);
        }

        public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);
        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinue);

        public List<LevelOfCare> LevelsOfCare
        {
            get => _levelsOfCare;
            set => SetProperty(ref _levelsOfCare, value);
        }

        /// <summary>
        /// Nothing is saved here, because ExecuteSelectionChangedCommand has already written the
        /// level to the profile and preferences.
        /// </summary>
        public async void ExecuteContinue()
        {  
            var result = await ExecuteNextButtonCommand();

        }
        /// <summary>
        /// A non-null selection is saved to the profile and preferences immediately and enables
        /// Continue. A null selection only disables Continue.
        /// </summary>
        public async void ExecuteSelectionChangedCommand()
        {

            // Clearing the selection leaves the previously saved level of care on the profile.
            if (this.SelectedLevelOfCare != null)
            {
                IsEnabled = true;
                App.UserProfile.LevelOfCare = SelectedLevelOfCare;
                App.UserProfile.LevelOfCareId = SelectedLevelOfCare.Id;
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
            }
            else
            {
                IsEnabled = false;
            }
        }


        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Stage and page are saved in both preferences and App so onboarding can resume at
            // this step.
            Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
            Preferences.Set("currentPage", 3);
            App.CurrentStage = (int)Stage.RegistrationScreens;
            App.CurrentPage = 3;

            var navigationMode = parameters.GetNavigationMode();
            // Back navigation keeps the list and IsEnabled as they were. A fresh visit keeps only
            // levels whose Id is in the region's ValidLevelOfCareIds, sorted by Title. If none
            // match, the list is empty and Continue stays disabled.
            if (navigationMode != NavigationMode.Back)
            {
                //Populate picker list
                this.LevelsOfCare = App.MexicoData.LevelsOfCare.Where(lc => App.UserProfile.Region.ValidLevelOfCareIds.Contains(lc.Id)).OrderBy(o => o.Title).ToList();
                IsEnabled = false;
            }
        }

        public MexLevelOfCarePageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

    }
}
