/*
 * Edits the signed-in user's name, grade, profession and practice area, and also offers logout,
 * medical organisation selection and profile deletion. OnNavigatedTo fills the three option lists
 * from their repositories and copies the current App.UserProfile values into the selected
 * properties, and only then sets IsEnabled. SelectionChangedCommand and SaveCommand compare the
 * selections with App.UserProfile. On any difference, UpdateProfileDetails writes the selections
 * back, persists the profile to Preferences and calls UpdateCognitoProfile. A "MoUpdated" message
 * from SelectMoPageViewModel refreshes the organisation name and saves, until Destroy
 * unsubscribes. The isLoggedOut and isDisposed flags stop selection changes from saving once
 * logout or teardown has begun.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using CombinedApp.Services;
using CombinedApp.Interfaces;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using Syncfusion.XForms.DataForm;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace CombinedApp.ViewModels
{
    public class EditUserProfilePageViewModel : ViewModelBase
    {
        private readonly IDownloadTaskManager _dl;
        private string _currentMoName;
        private Grade _selectedGrade;
        private ObservableCollection<Grade> _grades;
        private Profession _selectedProfession;
        private ObservableCollection<Profession> _professions;
        private PracticeArea _selectedPracticeArea;
        private ObservableCollection<PracticeArea> _practiceAreas;
        /// <summary>
        /// These plain lists hold the same Title-sorted items as the observable collections below
        /// and are filled at the same time in OnNavigatedTo.
        /// </summary>
        public List<Profession> ProfessionOptions { get; set; }
        public List<Grade> GradeOptions { get; set; }
        public List<PracticeArea> PracticeAreaOptions { get; set; }
        private string _userName;


        public DelegateCommand SaveCommand => new DelegateCommand(ExecuteSaveCommand);
        public DelegateCommand LogoutCommand => new DelegateCommand(ExecuteLogoutCommand);
        public DelegateCommand SelectMoCommand => new DelegateCommand(ExecuteSelectMoCommand);

        public DelegateCommand DeleteProfileCommand => new DelegateCommand(ExecuteDeleteProfileCommand);

        private async void ExecuteDeleteProfileCommand()
        {
            await NavigationService.NavigateAsync("DeleteUserProfilePage");
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public Grade SelectedGrade
        {
            get => _selectedGrade;
            set => SetProperty(ref _selectedGrade, value);
        }

        public ObservableCollection<Grade> Grades
        {
            get => _grades;
            set => SetProperty(ref _grades, value);
        }


        public Profession SelectedProfession
        {
            get => _selectedProfession;
            set => SetProperty(ref _selectedProfession, value);
        }

        public ObservableCollection<Profession> Professions
        {
            get => _professions;
            set => SetProperty(ref _professions, value);
        }

        public PracticeArea SelectedPracticeArea
        {
            get => _selectedPracticeArea;
            set => SetProperty(ref _selectedPracticeArea, value);
        }

        public ObservableCollection<PracticeArea> PracticeAreas
        {
            get => _practiceAreas;
            set => SetProperty(ref _practiceAreas, value);
        }

        public string CurrentMoName
        {
            get => _currentMoName;
            set => SetProperty(ref _currentMoName, value);
        }

        public DelegateCommand SelectionChangedCommand => new DelegateCommand(ExecuteSelectionChangedCommand);
 

        public EditUserProfilePageViewModel(INavigationService navigationService, IDownloadTaskManager dlTaskManager) : base(navigationService)
        {
            Title = AppResources.EditProfile;
            isLoggedOut = false;

            this._dl = dlTaskManager;
            // A fallback prompt is shown when no organisation has been chosen yet.
            CurrentMoName = App.UserProfile.CurrentMO?.OrganisationName ?? "Not selected, please choose a Medical Organisation";

            // The subscription stays active until Destroy removes it. The handler reads CurrentMO
            // without a null check, so it relies on the sender having set
            // App.UserProfile.CurrentMO before sending.
            MessagingCenter.Subscribe<SelectMoPageViewModel>(this, "MoUpdated", async (sender) =>
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    CurrentMoName = App.UserProfile.CurrentMO.OrganisationName;
                    await Task.Delay(500);
                    await UpdateProfileDetails();
                    ToastHelper.SendMessage("Medical Organisation Updated");
                }).ConfigureAwait(false);
            });
            // Saving stays disabled until OnNavigatedTo has filled the lists and selections, so
            // the initial bindings do not write back to the profile.
            IsEnabled = false;

        }

        /// <summary>
        /// isLoggedOut is set at logout and stops the selection-change handler from saving once the
        /// selections are reset.
        /// </summary>
        private bool isLoggedOut;

               
        private async void ExecuteLogoutCommand()
        {
            _dl.ClearTasks();
            // This flag is set before the selections are reset below. If those resets fire
            // SelectionChangedCommand, the blank values are then not written into the new profile.
            isLoggedOut = true;
            App.UserProfile = null;
            App.UserProfile = new CombinedApp.DAL.Entities.UserProfile();
            // Unlike profile deletion, logout marks the new empty profile as LoggedOut before it
            // is persisted.
            App.UserProfile.UserState = UserState.LoggedOut;

            UserName = "";
            SelectedGrade = default;
            SelectedPracticeArea = default;
            SelectedProfession = default;


            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                IPackageRepository _packageDb = sc.Resolve<IPackageRepository>();
                var packs = await _packageDb.GetAllAsync();

                // As with profile deletion, only downloaded packages are reset, and each is saved
                // by PackageId.
                foreach (var pack in packs.Where(p => p.IsDownloaded))
                {
                    pack.IsActive = false;
                    pack.IsCurrentGuide = false;
                    pack.IsDisclaimerAccepted = false;
                    pack.IsUnlocked = false;
                    pack.IsDownloaded = false;
                    await _packageDb.UpdateAsync(pack,pack.PackageId);

                }

                // Removing everything from secure storage also drops the stored access token. The
                // absolute navigation below then clears the page stack and lands on SignInPage.
                SecureStorage.RemoveAll();
                Preferences.Set("currentStage", (int)Stage.LoginScreens);
                Preferences.Set("currentPage", (int)LoginScreens.SignInPage);
                App.CurrentStage = (int)Stage.LoginScreens;
                App.CurrentPage = (int)LoginScreens.SignInPage;
                await NavigationService.NavigateAsync("myapp:///NavigationPage/SignInPage");

            }

        }

        private async void ExecuteSelectMoCommand()
        {
            await NavigationService.NavigateAsync("SelectMoPage?navigate=false");
        }

        private async void ExecuteSaveCommand()
        {

            // Null-aware comparison treats a missing selection and a missing profile value as
            // equal. For example, SelectedGrade Id 3 against a profile Grade Id 5 triggers a save,
            // while null against null does not. With no difference, only the toast is shown.
            if (UserName != App.UserProfile.Name ||
                SelectedGrade?.Id != App.UserProfile.Grade?.Id ||
                SelectedPracticeArea?.Id != App.UserProfile.PracticeArea?.Id ||
                SelectedProfession?.Id != App.UserProfile.Profession?.Id)
            {
                await UpdateProfileDetails();
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendMessage(AppResources.ProfileUpdated);
                });
            }
        }

        private async void ExecuteSelectionChangedCommand()
        {
            // Selections set while the page fills itself in (IsEnabled still off) are not saved.
            if (IsEnabled && !isDisposed && !isLoggedOut)
            {
                // Every read goes through App.UserProfile?, so this check does not throw on a null
                // profile.
                if (UserName != App.UserProfile?.Name
                    || SelectedGrade?.Id != App.UserProfile?.Grade?.Id
                    || SelectedPracticeArea?.Id != App.UserProfile?.PracticeArea?.Id
                    || SelectedProfession?.Id != App.UserProfile?.Profession?.Id)
                {
                    await UpdateProfileDetails();
                }
            }
        }

        /// <summary>
        /// Each selection is written both as an object and as its Id, so an Id becomes null when
        /// nothing is selected. The Preferences copy is written before the remote update is
        /// attempted.
        /// </summary>
        private async Task UpdateProfileDetails()
        {
            App.UserProfile.Name = UserName;
            App.UserProfile.Grade = SelectedGrade;
            App.UserProfile.GradeId = SelectedGrade?.Id;
            App.UserProfile.Profession = SelectedProfession;
            App.UserProfile.ProfessionId = SelectedProfession?.Id;
            App.UserProfile.PracticeArea = SelectedPracticeArea;
            App.UserProfile.PracticeAreaId = SelectedPracticeArea?.Id;
            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                // The profile service is resolved in its own scope here, because the constructor
                // does not inject it.
                IProfileService _profileService = sc.Resolve<IProfileService>();
                await _profileService.UpdateCognitoProfile(updateBookmarks: true, updateNotes: true);
            }
        }

        private void ExecuteValidatedCommand(ValidatingEventArgs args)
        {
        }


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            // Coming back from SelectMoPage or DeleteUserProfilePage is a back navigation, so the
            // lists are not reloaded and any unsaved selections are kept.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    IGradeRepository gradesDb = sc.Resolve<IGradeRepository>();
                    IProfessionRepository _professionDb = sc.Resolve<IProfessionRepository>();
                    IPracticeAreaRepository _practiceAreaDb = sc.Resolve<IPracticeAreaRepository>();


                    // OrderBy is deferred, so the collection and the list each enumerate the
                    // sorted results. Both come out ordered by Title.
                    var grades = (await gradesDb.GetAllAsync()).OrderBy(s => s.Title);
                    Grades = new ObservableCollection<Grade>(grades);
                    GradeOptions = grades.ToList();

                    var professions = (await _professionDb.GetAllAsync()).OrderBy(s => s.Title);
                    Professions = new ObservableCollection<Profession>(professions);
                    ProfessionOptions = professions.ToList();

                    var practiceAreas = (await _practiceAreaDb.GetAllAsync()).OrderBy(s => s.Title);
                    PracticeAreas = new ObservableCollection<PracticeArea>(practiceAreas);
                    PracticeAreaOptions = practiceAreas.ToList();
                }

                // These assignments happen while IsEnabled is still false, so any selection-change
                // events they raise do not save.
                UserName = App.UserProfile.Name;

                SelectedGrade = App.UserProfile.Grade;
                SelectedPracticeArea = App.UserProfile.PracticeArea;
                SelectedProfession =  App.UserProfile.Profession;

                IsEnabled = true;
            }


            base.OnNavigatedTo(parameters);
        }

        public override void Destroy()
        {
            base.Destroy();
            // isDisposed blocks later selection saves, and unsubscribing stops the MoUpdated
            // handler from touching this instance.
            isDisposed = true;
            MessagingCenter.Unsubscribe<SelectMoPageViewModel>(this, "MoUpdated");
        }


        private bool isDisposed;

    }
}
