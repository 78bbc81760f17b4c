/*
 * Shows the drug entries of the user's current guide and opens the one that is tapped. On forward
 * navigation, OnNavigatedTo loads the package rows flagged IsDrug for the current guide's package,
 * sorted by title. A tap passes the selected row as "parentItem" to either a list page or a web
 * view page, chosen by the row's Level. The constructor redirects to package selection when no
 * guide has been chosen.
 */
using System;
using System.Threading.Tasks;
using CombinedApp.Models;
using CombinedApp.Resources;
using CombinedApp.DAL;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using System.Collections.Generic;
using System.Linq;

namespace CombinedApp.ViewModels
{
    public class DrugListPageViewModel : ViewModelBase
    {
        PackageRow _selectedItem;
        private List<PackageRow> _drugItems;

        public List<PackageRow> DrugItems
        {
            get => _drugItems;
            set => SetProperty(ref _drugItems, value);
        }

        public PackageRow SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>
        /// Each read builds a new command that awaits the tap handler.
        /// </summary>
        public DelegateCommand ListItemTappedCommand => new DelegateCommand(async () => await ExecuteItemTappedCommand());

        private async Task ExecuteItemTappedCommand()
        {
            // The handler returns early on a null selection, which is also the state after each
            // handled tap clears it below.
            if (SelectedItem == null)
            {
                return;
            }

            var navigationParams = new NavigationParameters()
            {
                { "parentItem",SelectedItem}
            };

            // determine if item is heading or contentpage
            // content pages have level 50 see SP Get_Package_SubTree_ByUniqueid_Level
            if (SelectedItem.Level < 50)
            {
                // For example, a row with Level 2 opens ContentListPage, while a row with Level 50
                // opens ContentWebViewPage.
                await NavigationService.NavigateAsync("ContentListPage", navigationParams, animated: false);
            }
            else
            {
                await NavigationService.NavigateAsync("ContentWebViewPage", navigationParams, animated: false);
            }

            // Clearing the selection after navigating lets the same row be selected, and handled,
            // again later.
            SelectedItem = null;
        }

        public DrugListPageViewModel(INavigationService navigationService) : base(navigationService)
        {

            // A CurrentGuideId of 0 sends the user to package selection through an absolute path
            // that resets the stack. The call is not awaited because a constructor cannot await.
            if (App.UserProfile.CurrentGuideId == 0)
            {
                NavigationService.NavigateAsync("/NavigationPage/SelectPackagePage");
                return;
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // On back navigation the list is not reloaded, so the rows already shown are kept.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    IPackageRowRepository _contentDb = sc.Resolve<IPackageRowRepository>();

                    Title = AppResources.Drugs;
                    // Both checks are needed because the query below reads CurrentGuide.PackageId.
                    // If either fails, DrugItems keeps its previous value, which is null on first
                    // load.
                    if (App.UserProfile.CurrentGuideId != 0 && App.UserProfile.CurrentGuide != null)
                    {
                        var packageItems = await _contentDb
                        .FindAllAsync(p => p.IsDrug && p.PackageId == App.UserProfile.CurrentGuide.PackageId);
                        DrugItems = packageItems.OrderBy(d => d.Title).ToList();
                    
                    }

                }
            }
            base.OnNavigatedTo(parameters);
        }
    }
}
