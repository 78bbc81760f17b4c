/*
 * Registration step where the user picks a medical unit. On forward navigation it fetches the
 * sites that match the institution, region and level of care already stored in App.UserProfile,
 * and sorts them by name. Choosing a unit writes it into App.UserProfile, saves the whole profile
 * as JSON under the "UserProfile" preference, and enables Continue. ContinueCommand then hands off
 * to the base class's next-button logic. The page records itself as registration page 4, both in
 * preferences and on App, so the flow can resume here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using CombinedApp.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;

namespace CombinedApp.ViewModels
{
	public class MexMedicalUnitPageViewModel : ViewModelBase
    {
		private readonly IHttpService _http;

		private List<ActiveMasterSiteModel> _medicalUnits;
        public ActiveMasterSiteModel SelectedMedicalUnit
        {
            get => _selectedMedicalUnit;
            set => SetProperty(ref _selectedMedicalUnit, value);
        }

        private ActiveMasterSiteModel _selectedMedicalUnit;

        public List<ActiveMasterSiteModel> MedicalUnits
        {
            get => _medicalUnits;
            set => SetProperty(ref _medicalUnits, value);
        }

        /// <summary>
        /// Each read of this property builds a new command object that only forwards to the
        /// handler.
        /// </summary>
        public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);

        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinue);

        public async void ExecuteContinue()
        {
	        var result = await ExecuteNextButtonCommand();
        }

        public async void ExecuteSelectionChangedCommand()
        {
	        // Clearing the selection only disables Continue; the unit stored earlier stays in the
	        // profile.
	        if (SelectedMedicalUnit == null)
	        {
		        IsEnabled = false;
	        }
	        else
	        {
		        IsEnabled = true;
		        App.UserProfile.MedicalUnit = SelectedMedicalUnit;
		        App.UserProfile.MedicalUnitId = SelectedMedicalUnit.SiteId;
		        // The whole profile is serialized again, so fields set on earlier registration
		        // pages are saved along with the new unit.
		        Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
	        }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
	        base.OnNavigatedTo(parameters);
	        // Stage and page are saved before the Back check, so returning to this page also marks
	        // it as current.
	        Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
	        Preferences.Set("currentPage", 4);
	        App.CurrentStage = (int)Stage.RegistrationScreens;
	        App.CurrentPage = 4;

			// On back navigation the existing list and selection are kept and nothing is fetched
			// again.
			if (parameters.GetNavigationMode() == NavigationMode.Back) return;

	        IsBusy = true;
	        // Needs Institution, Region and LevelOfCare to be set already, because their keys are
	        // read straight from the profile.
	        var units = await _http.GetSitesByRegionAndLevelOfCareAsync(App.UserProfile.Institution.MasterKey, App.UserProfile.Region.Id, App.UserProfile.LevelOfCare.Id);
	        MedicalUnits = units.OrderBy(o => o.SiteName).ToList();
	        // Continue stays disabled until the user makes a selection on the freshly loaded list.
	        IsEnabled = false;
            IsBusy = false;
        }

		public MexMedicalUnitPageViewModel(INavigationService navigationService,
			IHttpService httpService) : base(navigationService) {
			_http = httpService;
		}
    }
}
