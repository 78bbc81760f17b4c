/*
 * Registration step where the user picks a region from the delegations held in App.MexicoData,
 * sorted by name. Choosing one stores it and its Id in App.UserProfile, saves the profile as JSON
 * under "UserProfile", and enables Continue, which defers to the base class's next-button logic.
 * The page records itself as registration page 2 so the flow can resume here.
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
	public class MexOOADPageViewModel : ViewModelBase

    {
        private List<RegionDetail> _regions;
        public RegionDetail SelectedRegion
        {
            get => _selectedRegion;
            set => SetProperty(ref _selectedRegion, value);
        }

        private RegionDetail _selectedRegion;

        public List<RegionDetail> Regions
        {
            get => _regions;
            set => SetProperty(ref _regions, value);
        }

        public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);

        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinue);

        public async void ExecuteContinue()
        {
	        var result = await ExecuteNextButtonCommand();
        }

        public async void ExecuteSelectionChangedCommand()
        {
	        // With no selection, Continue is disabled and the profile is left unchanged.
	        if (SelectedRegion == null)
	        {
		        IsEnabled = false;
	        }
	        else
	        {
		        IsEnabled = true;
		        App.UserProfile.Region = SelectedRegion;
		        App.UserProfile.RegionId = SelectedRegion.Id;
		        // The full profile is serialized, so values chosen on other pages are saved along
		        // with the region.
		        Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
	        }
        }

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
			Preferences.Set("currentPage", 2);
			App.CurrentStage = (int)Stage.RegistrationScreens;
			App.CurrentPage = 2;

			// Stage and page are recorded even on back navigation; only the list reload is
			// skipped.
			if (parameters.GetNavigationMode() == NavigationMode.Back) return;

			// The list is built from data already loaded into App.MexicoData, so this page makes
			// no request.
			Regions = App.MexicoData.Delegations.OrderBy(o => o.Name).ToList();
            IsEnabled = false;
        }

		public MexOOADPageViewModel(INavigationService navigationService) 
	        : base(navigationService)
		{
				
        }
    }
}
