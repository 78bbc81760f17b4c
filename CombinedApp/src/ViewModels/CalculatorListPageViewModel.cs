/*
 * Lists the calculators enabled for the current guide and opens one in a web view, with a medical
 * device PIN check placed in front of it. On first navigation it loads every calculator from the
 * repository and keeps those whose Key appears in the current guide's Calculators list. A tap
 * opens the calculator directly, or opens the PIN page when CheckMedicalDevicePin returns false
 * for the organisation's short code. The PIN page's PinResponse arrives in OnNavigatedTo on back
 * navigation and, if true, opens the calculator still held in SelectedItem. SelectedItem must
 * therefore stay set until that return, where it is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using CombinedApp.ApiClient;
using CombinedApp.Services;

using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using CombinedApp.Interfaces;

namespace CombinedApp.ViewModels
{
    public class CalculatorListPageViewModel : ViewModelBase
    {
        #region Construtor

        IPinService _pinService;

        public CalculatorListPageViewModel(INavigationService navigationService, IPinService pinService)
            : base(navigationService)
        {
            _pinService = pinService;
            Title = AppResources.Calculators;
            // Without a current guide the app goes to package selection through an absolute path
            // that replaces the navigation stack. The call is not awaited, so construction
            // finishes first.
            if (App.UserProfile.CurrentGuideId == 0)
            {
                NavigationService.NavigateAsync("/NavigationPage/SelectPackagePage");
            }
        }
        #endregion

        #region Properties

        private List<Calculator> _calculators;
        private Calculator _selectedItem;

        #endregion

        #region Commands

        public DelegateCommand ItemTappedCommand => new DelegateCommand(ExecuteItemTappedCommand);
        #endregion

        #region Private Methods

        private async void ExecuteItemTappedCommand()
        {
            if (SelectedItem == null) return;
            Logger.Debug("Item Tapped " + SelectedItem.Title);
            if (!_pinService.CheckMedicalDevicePin(App.UserProfile.CurrentGuide.OrganisationShortCode))
            {
                var navParams = new NavigationParameters();
                // The PIN page receives the expected PIN and the short code from the current
                // guide's site, so it can check the entry itself.
                navParams.Add("mdPin", App.UserProfile.CurrentGuide.AppSite.MedicalDevicePin);
                navParams.Add("shortCode", App.UserProfile.CurrentGuide.OrganisationShortCode);
                await NavigationService.NavigateAsync("MedicalDevicePinPage", navParams);
                return;
            }
            else
            {
                var navParams = new NavigationParameters();
                navParams.Add("calculator", SelectedItem);
                await NavigationService.NavigateAsync("CalculatorWebViewPage", navParams);
            }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The On navigated to.
        /// </summary>
        /// <param name="parameters">The navigation parameters.</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                if (App.UserProfile.CurrentGuideId != 0)
                    if (App.UserProfile.CurrentGuideId != 0)
                    {

                        // A guide without a Calculators list leaves Calculators unset.
                        if (App.UserProfile.CurrentGuide?.Calculators != null)
                        {
                            using (var sc = ContainerLocator.Container.CreateScope())
                            {
                                var _calculatorDb = sc.Resolve<ICalculatorRepository>();
                                var calculators = (await _calculatorDb.GetAllAsync()).ToList();
                                // For example, guide keys a and b with stored calculators a, b and
                                // c show a and b, in repository order.
                                Calculators = calculators.Where(c => App.UserProfile.CurrentGuide.Calculators.Contains(c.Key)).ToList();
                            }
                        }

                    }
            }
            else
            {
                if (parameters != null && parameters.Count > 0)
                {
                    // Set by the PIN page on the way back; only an explicit true opens the
                    // calculator.
                    var authenticated = (bool?)parameters["PinResponse"];
                    if (authenticated == true)
                    {
                        var navParams = new NavigationParameters();
                        navParams.Add("calculator", SelectedItem);
                        await NavigationService.NavigateAsync("CalculatorWebViewPage", navParams);
                    }

                }
                // Cleared on every back navigation, whether or not the PIN check succeeded.
                SelectedItem = null;
            }
            base.OnNavigatedTo(parameters);

        }

        #endregion



        public Calculator SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        public List<Calculator> Calculators
        {
            get => _calculators;
            set => SetProperty(ref _calculators, value);
        }

    }
}
