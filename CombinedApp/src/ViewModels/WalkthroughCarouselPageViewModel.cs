/*
 * Shows the walkthrough items one at a time and decides where leaving leads. OnNavigatedTo reads
 * isRegistration. In onboarding mode it pins the stored stage/page position to this screen, so
 * Skip, or Continue past the last item, moves on through NavigateToNextScreen. Otherwise leaving
 * only goes back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.Helpers;
using CombinedApp.Models;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// The walkthrough screens. On first start it is the opening screen of the login stage and
    /// leads on to sign-in; opened again from About (isRegistration=false) it just goes back.
    /// </summary>
    public class WalkthroughCarouselPageViewModel : ViewModelBase
    {
        private WalkthroughModel _currentItem;
        private bool _isRegistration = true;

        public List<WalkthroughModel> Items { get; } = Constants.WalkthroughItems;

        public WalkthroughModel CurrentItem
        {
            get => _currentItem;
            set => SetProperty(ref _currentItem, value);
        }

        public DelegateCommand SkipCommand => new DelegateCommand(async () => await LeaveWalkthrough());

        /// <summary>
        /// Moves to the next screen; after the last one the walkthrough is left.
        /// </summary>
        public DelegateCommand ContinueCommand => new DelegateCommand(async () =>
        {
            // IndexOf gives -1 when CurrentItem is not in Items, and that case also leaves. With
            // three items, index 0 moves to item 1 and index 2 leaves.
            var index = Items.IndexOf(CurrentItem);
            if (index >= 0 && index < Items.Count - 1)
                CurrentItem = Items[index + 1];
            else
                await LeaveWalkthrough();
        });

        public WalkthroughCarouselPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // First throws on an empty list, so Constants.WalkthroughItems needs at least one
            // item.
            CurrentItem = Items.First();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without the parameter the field keeps its last value, which starts as true.
            if (parameters?["isRegistration"] is object isRegistration)
            {
                _isRegistration = System.Convert.ToBoolean(isRegistration);
            }

            if (_isRegistration)
            {
                // NavigateToNextScreen adds one to App.CurrentPage, so the position must point at
                // this screen first. The Preferences copy lets a restart resume here.
                Preferences.Set("currentStage", (int)Stage.LoginScreens);
                Preferences.Set("currentPage", (int)LoginScreens.WalkthroughCarouselPage);
                App.CurrentStage = (int)Stage.LoginScreens;
                App.CurrentPage = (int)LoginScreens.WalkthroughCarouselPage;
            }
        }

        private async Task LeaveWalkthrough()
        {
            var result = _isRegistration ? await NavigateToNextScreen(false) : await NavigationService.GoBackAsync();
            if (!result.Success)
            {
                Logger.Error(result.Exception, "Nav error - WalkthroughCarouselPage");
            }
        }
    }
}
