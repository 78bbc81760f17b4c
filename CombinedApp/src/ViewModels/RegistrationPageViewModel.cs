/*
 * Runs the registration step where the user picks a grade, a profession and a practice area from
 * three lists that are loaded from repositories and sorted by title. Each picker's
 * selection-changed command copies the chosen item and its Id into App.UserProfile and saves the
 * whole profile as JSON under the "UserProfile" preference. Once all three selections are
 * non-null, Continue is enabled and hands off to the base class's next-button command. Navigating
 * to the page records the registration stage and page both in Preferences and on App.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using CombinedApp.ApiClient;
using CombinedApp.Services;
using Newtonsoft.Json;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// The Selected* properties are set by bindings, and the parameterless selection-changed
    /// commands read them, so each command must run after its binding has updated the property.
    /// </summary>
    public class RegistrationPageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The three collections start empty in the constructor, so bindings never see null before
        /// OnNavigatedTo replaces them.
        /// </summary>
        ObservableCollection<Grade> _grades;

        ObservableCollection<Profession> _professions;  

        ObservableCollection<PracticeArea> _practiceAreas;

        Grade _selectedGrade;

        Profession _selectedProfession;

        PracticeArea _selectedPracticeArea;

        bool _continueEnabled;

        #endregion

        #region Properties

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

        public bool ContinueEnabled
        {
            get => _continueEnabled; set => SetProperty(ref _continueEnabled, value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// No canExecute is supplied, so the command never checks ContinueEnabled itself; any
        /// gating comes from the view's binding to that property.
        /// </summary>
        public DelegateCommand ContinueCommand =>
            new(ExecuteContinue);

        public DelegateCommand GradeSelectionChangedCommand =>
            new(ExecuteGradeSelectionChanged);

        public DelegateCommand ProfessionSelectionChangedCommand =>
            new(ExecuteProfessionSelectionChanged);

        public DelegateCommand PracticeAreaSelectionChangedCommand =>
            new(ExecutePracticeAreaSelectionChanged);

        #endregion

        #region Constructors

        public RegistrationPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // Continue stays disabled until a grade, a profession and a practice area have all
            // been chosen.
            ContinueEnabled = false;
            Grades = new ObservableCollection<Grade>();
            Professions = new ObservableCollection<Profession>();
            PracticeAreas = new ObservableCollection<PracticeArea>();
        }

        #endregion

        #region Helper methods

        public async void ExecuteContinue()
        {
            // Moving to the next screen is left to ViewModelBase.ExecuteNextButtonCommand; this
            // method only awaits it.
            await base.ExecuteNextButtonCommand();
        }

        public async void ExecuteGradeSelectionChanged()
        {
            if (SelectedGrade != null)
            {
                // Each selection is written to App.UserProfile and saved to Preferences straight
                // away, so partial choices are kept even if Continue is never pressed.
                App.UserProfile.GradeId = SelectedGrade.Id;
                App.UserProfile.Grade = SelectedGrade;
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
                // SelectedGrade was already checked above; ContinueEnabled is only ever set to
                // true here, never back to false.
                if (SelectedGrade != null && SelectedPracticeArea != null && SelectedProfession != null)
                {
                    ContinueEnabled = true;
                }
            }
        }
        public async void ExecuteProfessionSelectionChanged()
        {
            // A null profession is ignored, so App.UserProfile and the stored JSON keep the last
            // profession chosen.
            if (SelectedProfession != null)
            {
                App.UserProfile.ProfessionId = SelectedProfession.Id;
                App.UserProfile.Profession = SelectedProfession;
                // The whole profile is serialized, so this write also stores any other fields
                // changed on App.UserProfile since the last save.
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
                // For example, picking a profession after a grade and a practice area are already
                // set enables Continue here; picking it first leaves Continue off until the last
                // of the three is chosen.
                if (SelectedGrade != null && SelectedPracticeArea != null && SelectedProfession != null)
                {
                    ContinueEnabled = true;
                }
            }
        }
        public async void ExecutePracticeAreaSelectionChanged()
        {
            // Works like the grade and profession handlers: a null selection is ignored, otherwise
            // the profile is updated and saved, and Continue is enabled once all three selections
            // are non-null.
            if (SelectedPracticeArea != null)
            {
                App.UserProfile.PracticeAreaId = SelectedPracticeArea.Id;
                App.UserProfile.PracticeArea = SelectedPracticeArea;
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
                if (SelectedGrade != null && SelectedPracticeArea != null && SelectedProfession != null)
                {
                    ContinueEnabled = true;
                }
            }
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Arriving at this page always resets the stored stage to 1 and the page to 0, on back
            // navigation too.
            Preferences.Set("currentStage", (int)Stage.RegistrationScreens);
            Preferences.Set("currentPage", (int)RegistrationScreens.RegistrationPage);
            App.CurrentStage = (int)Stage.RegistrationScreens;
            App.CurrentPage = (int)RegistrationScreens.RegistrationPage;
            // The lookup lists are reloaded only on forward navigation; on back navigation they
            // and the current selections are kept.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                // The repositories are resolved from a scope that is disposed when this block
                // ends, so they are not used after that.
                using var sc = ContainerLocator.Container.CreateScope();
                IGradeRepository gdb = sc.Resolve<IGradeRepository>();
                IProfessionRepository pdb = sc.Resolve<IProfessionRepository>();
                IPracticeAreaRepository padb = sc.Resolve<IPracticeAreaRepository>();
                // The three queries are awaited one after another, not in parallel, and each list
                // is ordered by Title before it is wrapped.
                var grades = (await gdb.GetAllAsync()).OrderBy(s => s.Title).ToList();
                // Assigning a new collection, rather than filling the existing one, makes
                // SetProperty raise a change so the pickers rebind; the Selected* values are not
                // cleared here.
                Grades = new ObservableCollection<Grade>(grades);
                var professions = (await pdb.GetAllAsync()).OrderBy(s => s.Title).ToList();
                Professions = new ObservableCollection<Profession>(professions);
                var practiceAreas = (await padb.GetAllAsync()).OrderBy(s => s.Title).ToList();
                PracticeAreas = new ObservableCollection<PracticeArea>(practiceAreas);
            }

            // The base handler runs only after the lists have been loaded, or straight away on
            // back navigation.
            base.OnNavigatedTo(parameters);
        }
        #endregion
    }
}
