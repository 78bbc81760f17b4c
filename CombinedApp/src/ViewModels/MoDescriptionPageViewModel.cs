/*
 * Organisation description step whose Continue button defers to the base class's next-button
 * logic, and which records itself on every navigation as the MoDescriptionPage of the organisation
 * stage, both in preferences and on App.
 */
using CombinedApp.Helpers;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;

namespace CombinedApp.ViewModels
{

	

	public class MoDescriptionPageViewModel : ViewModelBase
    {
        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinue);

        public MoDescriptionPageViewModel(INavigationService navigationService) : base(navigationService)
		{
		}

	    public async void ExecuteContinue()
	    {
		    var result = await ExecuteNextButtonCommand();
	    }

	    public override void OnNavigatedTo(INavigationParameters parameters)
	    {
		    base.OnNavigatedTo(parameters);
		    // Unlike the registration pages, the page number comes from the OrganisationScreens
		    // enum rather than a literal.
		    Preferences.Set("currentStage", (int)Stage.OrganisationScreens);
		    Preferences.Set("currentPage", (int)OrganisationScreens.MoDescriptionPage);
		    App.CurrentStage = (int)Stage.OrganisationScreens;
		    App.CurrentPage = (int)OrganisationScreens.MoDescriptionPage;
	    }
    }

}
