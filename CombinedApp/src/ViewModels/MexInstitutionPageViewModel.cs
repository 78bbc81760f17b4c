/*
 * Runs the first registration step, page 0, where the user chooses an institution from
 * App.MexicoData. OnNavigatedTo records the stage and loads the institutions sorted by name. Each
 * selection writes the institution into App.UserProfile and persists it right away. Continue only
 * calls the base class's next-step command.
 */
using System.Collections.Generic;
using System.Linq;
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Organisation = CombinedApp.ApiClient.Organisation;

namespace CombinedApp.ViewModels
{
    public class MexInstitutionPageViewModel : ViewModelBase
    {
        public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);
        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinue);
        public Organisation SelectedInstitution
        {
            get => _selectedInstitution;
            set => SetProperty(ref _selectedInstitution, value);
        }

        public List<Organisation> Institutions
        {
            get => _institutions;
            set => SetProperty(ref _institutions, value);
        }

        public MexInstitutionPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        public async void ExecuteContinue()
        {
            var result = await ExecuteNextButtonCommand();
        }

        public async void ExecuteSelectionChangedCommand()
        {
            // The selection is saved as soon as it is made, not on continue. Clearing it disables
            // the button but leaves the previously stored institution in the profile.
            if (this.SelectedInstitution != null)
            {
                IsEnabled = true;
                App.UserProfile.Institution = SelectedInstitution;
                App.UserProfile.InstitutionId = SelectedInstitution.Id;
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

            Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
            Preferences.Set("currentPage", 0);
            App.CurrentStage = (int)Stage.RegistrationScreens;
            App.CurrentPage = 0;

            var navigationMode = parameters.GetNavigationMode();
            // On Back navigation the list and the enabled state are left as they were, so the
            // earlier choice stays visible.
            if (navigationMode != NavigationMode.Back)
            {
                this.Institutions = App.MexicoData.Institutions.OrderBy(o => o.Name).ToList();
                IsEnabled = false;
            }
        }

        /// <summary>
        /// Backing fields for Institutions and SelectedInstitution, declared after the members that
        /// use them.
        /// </summary>
        private List<ApiClient.Organisation> _institutions;
        private ApiClient.Organisation _selectedInstitution;

    }
}
