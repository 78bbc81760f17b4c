/*
 * Registration step where the user picks a profile type from App.MexicoData.ProfileTypes, ordered
 * by Title. A selection sets ProfileType and ProfileTypeId on App.UserProfile, saves the profile
 * as JSON under "UserProfile", and enables Continue, which runs the base class's next-button
 * logic. The page records itself as registration page 5.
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
	public class MexProfilePageViewModel : ViewModelBase
	{
		private List<ProfileType> _profileTypes;

		public ProfileType SelectedProfileType
		{
			get => _selectedProfileType;
			set => SetProperty(ref _selectedProfileType, value);
		}

		private ProfileType _selectedProfileType;

		public List<ProfileType> ProfileTypes
		{
			get => _profileTypes;
			set => SetProperty(ref _profileTypes, value);
		}

		public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);

		public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinue);

		public async void ExecuteContinue()
		{
			var result = await ExecuteNextButtonCommand();
		}

		public async void ExecuteSelectionChangedCommand()
		{
			// A null selection disables Continue without clearing what the profile already holds.
			if (SelectedProfileType == null)
			{
				IsEnabled = false;
			}
			else
			{
				IsEnabled = true;
				App.UserProfile.ProfileType = SelectedProfileType;
				App.UserProfile.ProfileTypeId = SelectedProfileType.Id;
				// The whole profile is written back, so earlier registration choices are kept.
				Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
			}
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
			Preferences.Set("currentPage", 5);
			App.CurrentStage = (int)Stage.RegistrationScreens;
			App.CurrentPage = 5;

			// Returning via Back keeps the current list and selection; the stage and page above
			// are still updated.
			if (parameters.GetNavigationMode() == NavigationMode.Back) return;

			ProfileTypes = App.MexicoData.ProfileTypes.OrderBy(o => o.Title).ToList();

			// Continue starts disabled until a type is chosen from the rebuilt list.
			IsEnabled = false;
		}

		public MexProfilePageViewModel(INavigationService navigationService) 
	        : base(navigationService)
		{
				
		}
	}
}
