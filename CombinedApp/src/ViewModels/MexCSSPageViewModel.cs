/*
 * Drives a registration step where the user picks a category and, where the category has them, a
 * speciality and a service type, all taken from App.MexicoData. OnNavigatedTo records this step as
 * page 6 and fills the three lists. Each category selection narrows the speciality and service
 * lists to that category and switches their pickers on or off by whether anything matched.
 * CheckFormComplete sets IsEnabled from which pickers are active and filled. ExecuteContinue
 * writes the choices into App.UserProfile, saves the profile as JSON in Preferences and hands off
 * to the base class's next-step command.
 */
using System.Linq;
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Category = CombinedApp.ApiClient.Category;
using CategoryServiceType = CombinedApp.ApiClient.CategoryServiceType;
using CategorySpeciality = CombinedApp.ApiClient.CategorySpeciality;

namespace CombinedApp.ViewModels
{
    public class MexCSSPageViewModel : ViewModelBase
    {
        private System.Collections.Generic.List<Category> _categories;
        private Category _selectedCategory;
        private CategoryServiceType _selectedCategoryServiceType;
        private CategorySpeciality _selectedCategorySpeciality;
        private System.Collections.Generic.List<CategoryServiceType> _categoryServices;
        private System.Collections.Generic.List<CategorySpeciality> _categorySpecialties;
        /// <summary>
        /// Both flags are set only by ExecuteSelectionChangedCommand, from whether the filtered
        /// list for the selected category has any entries.
        /// </summary>
        private bool _categorySpecialitiesEnabled;
        private bool _categoryServicesEnabled;

        public Category SelectedCategory
        {
            get => _selectedCategory;
            set => SetProperty(ref _selectedCategory, value);
        }

        public CategoryServiceType SelectedCategoryServiceType
        {
            get => _selectedCategoryServiceType;
            set => SetProperty(ref _selectedCategoryServiceType, value);
        }

        public CategorySpeciality SelectedCategorySpeciality
        {
            get => _selectedCategorySpeciality;
            set => SetProperty(ref _selectedCategorySpeciality, value);
        }

        /// <summary>
        /// Each read of these properties builds a new DelegateCommand instance.
        /// </summary>
        public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);
        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinue);

        public System.Collections.Generic.List<Category> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }

        public System.Collections.Generic.List<CategoryServiceType> CategoryServices
        {
            get => _categoryServices;
            set => SetProperty(ref _categoryServices, value);
        }

        public System.Collections.Generic.List<CategorySpeciality> CategorySpecialities
        {
            get => _categorySpecialties;
            set => SetProperty(ref _categorySpecialties, value);
        }

        public bool CategorySpecialitiesEnabled
        {
            get => _categorySpecialitiesEnabled;
            set => SetProperty(ref _categorySpecialitiesEnabled, value);
        }

        public bool CategoryServicesEnabled
        {
            get => _categoryServicesEnabled;
            set => SetProperty(ref _categoryServicesEnabled, value);
        }

        /// <summary>
        /// SelectedCategory is dereferenced without a check, so this expects a category to be
        /// selected, which is the only case where CheckFormComplete sets IsEnabled to true.
        /// </summary>
        public async void ExecuteContinue()
        {
            App.UserProfile.Category = SelectedCategory;
            App.UserProfile.CategoryId = SelectedCategory.Id;

            // A speciality or service type that is not selected leaves the profile's existing
            // value and Id as they were.
            if (SelectedCategorySpeciality != null)
            {
                App.UserProfile.CategorySpeciality = SelectedCategorySpeciality;
                App.UserProfile.CategorySpecialityId = SelectedCategorySpeciality.Id;
            }

            if (SelectedCategoryServiceType != null)
            {
                App.UserProfile.CategoryServiceType = SelectedCategoryServiceType;
                App.UserProfile.CategoryServiceTypeId = SelectedCategoryServiceType.Id;
            }

            // The profile is persisted before moving on, so the choices are already stored even if
            // the next-step command fails.
            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
            var result = await ExecuteNextButtonCommand();

        }
        public async void ExecuteSelectionChangedCommand()
        {

            // With no category selected, the lists and flags keep their previous values and only
            // the enabled state is rechecked.
            if (SelectedCategory != null)
            {
                // The filtered lists are built from the unsorted MexicoData collections, so they
                // keep source order rather than the Title order used in OnNavigatedTo.
                CategorySpecialities = App.MexicoData.CategorySpecialities
                    .Where(cs => cs.CategoryId == SelectedCategory.Id).ToList();
                CategorySpecialitiesEnabled = CategorySpecialities.Count > 0;

                CategoryServices = App.MexicoData.CategoryServiceTypes
                    .Where(cs => cs.CategoryId == SelectedCategory.Id).ToList();
                CategoryServicesEnabled = CategoryServices.Count > 0;
            }


            CheckFormComplete();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The stage and page are written both to Preferences and to App, so the persisted
            // resume point and the in-memory state agree.
            Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
            Preferences.Set("currentPage", 6);
            App.CurrentStage = (int)Stage.RegistrationScreens;
            App.CurrentPage = 6;


            var navigationMode = parameters.GetNavigationMode();
            // Returning with Back skips the reload, so the user's earlier selections and filtered
            // lists stay in place.
            if (navigationMode != NavigationMode.Back)
            {
                // Categories are limited to the user's profile type, which requires
                // App.UserProfile.ProfileType to be set before this page opens.
                this.Categories = App.MexicoData.Categories.Where(c =>
                    c.ProfileTypeId == App.UserProfile.ProfileType.Id).OrderBy(o=> o.Title).ToList();
                this.CategorySpecialities = App.MexicoData.CategorySpecialities.OrderBy(o=> o.Title).ToList();
                this.CategoryServices = App.MexicoData.CategoryServiceTypes.OrderBy(o=> o.Title).ToList();

                IsEnabled = false;
            }
        }

        public MexCSSPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {

        }
        /// <summary>
        /// Category alone is enough unless services exist. For example, with services but no
        /// specialities, the form is complete only once a service type is picked. With specialities
        /// but no services, no further choice is required. With both, both must be picked.
        /// </summary>
        private void CheckFormComplete()
        {
            if (this.SelectedCategory != null)
            {
                this.IsEnabled = true;
                if (CategoryServicesEnabled)
                {
                    if (CategorySpecialitiesEnabled)
                    {
                        this.IsEnabled = (SelectedCategorySpeciality != null) && (SelectedCategoryServiceType != null);
                    }
                    else
                    {
                        this.IsEnabled = (SelectedCategoryServiceType != null);
                    }
                }
            }
            else
            {
                this.IsEnabled = false;
            }
        }
    }
}
