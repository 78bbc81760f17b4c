/*
 * Backs a list of notes. It loads notes from every guide or only the current guide, keeps only
 * notes whose guide has an active package, and copies that package's organisation and sector names
 * onto each kept note. The list reloads when the page is shown, when the switch command fires,
 * after a delete, and on "NoteUpdated" messages from the edit or package-selection view models.
 * Tapping a note opens the editor with its matching package row, and dropping a dragged note
 * renumbers and saves the order of every note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.DAL.Entities;
using CombinedApp.DAL;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using Syncfusion.DataSource.Extensions;
using CombinedApp.Services;
using Newtonsoft.Json;
using CombinedApp.Models;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace CombinedApp.ViewModels
{
    public class NoteListViewPageViewModel : ViewModelBase
    {
        private readonly INoteRepository _noteDb;
        private readonly IPackageRowRepository _packageRowDb;
        private readonly IPackageRepository _packageDb;
        private readonly IProfileService _profileService;
        private List<Note> _notes;
        private Note _selectedItem;
        private bool _isAllSwitchToggled;

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand instance.
        /// </summary>
        public DelegateCommand<object> ListItemTappedCommand => new(ExecuteItemTappedCommand);


        public DelegateCommand<Note> OnDeleteClickedCommand =>
            new(async args => await ExecuteDeleteCommand(args));

        public DelegateCommand<object> ItemDraggingCommand =>
            new(async args => await ExecuteItemDraggingCommand(args));

        public DelegateCommand<object> OnDeleteClickedObj =>
            new(async args => await ExecuteDeleteObj(args));

        public DelegateCommand<object> SwitchToggledCommand => new(async args => await ExecuteSwitchToggledCommand(args));

        private async Task ExecuteSwitchToggledCommand(object args)
        {
            // The argument only has to hold a bool for the reload to run; the reload itself uses
            // the bound IsAllSwitchToggled value.
            if (((bool?)args).HasValue)
            {
                await LoadNotes(IsAllSwitchToggled);
            }
        }

        public bool IsAllSwitchToggled
        {
            get => _isAllSwitchToggled;
            set => SetProperty(ref _isAllSwitchToggled, value);
        }

        public Note SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
            
        }

        private async Task ExecuteDeleteObj(object args)
        {
            try
            {
                // Only an SfListView argument has its open swipe reset; any exception is written
                // to the console and swallowed.
                if (args is SfListView list)
                {
                    list.ResetSwipe(false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        ///  List item tapped command
        /// </summary>
        private async void ExecuteItemTappedCommand(object obj)
        {
            var args = obj as ItemTappedEventArgs;
            // Taps on anything that is not a Note are ignored.
            if (args.ItemData is not Note item) return;

            // The package row that shares the note's UniqueId goes to the editor as "parentItem",
            // next to the note.
            var parentItem = await _packageRowDb.FindAsync(f => f.UniqueId == item.UniqueId);
            var navParams = new NavigationParameters
            {
                {
                    "note", item
                },
                {
                    "parentItem", parentItem
                }
            };

            await NavigationService.NavigateAsync("ContentWebViewPage/EditNotePage", navParams);
            // Runs once the navigation call completes and clears the tapped row's selection.
            SelectedItem = null;
        }

        public List<Note> Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        public NoteListViewPageViewModel(INavigationService navigationService, INoteRepository noteRepository,
                                         IPackageRowRepository packageRowRepository,
                                         IProfileService profileService, IPackageRepository packageRepository) :
            base(navigationService)
        {
            Title = "Notes";
            _noteDb = noteRepository;
            _packageRowDb = packageRowRepository;
            _packageDb = packageRepository;
            _profileService = profileService;
            // Set before any load, so notes from all guides are listed by default.
            IsAllSwitchToggled = true;
            
            // Both subscriptions handle the same "NoteUpdated" message from two sender types and
            // reload with the current switch state.
            MessagingCenter.Subscribe<EditNotePageViewModel>(this, "NoteUpdated", async (sender) =>
            {
                await LoadNotes(IsAllSwitchToggled);
            });

                        
            MessagingCenter.Subscribe<SelectPackagePageViewModel>
            (this, "NoteUpdated", async (sender) =>
            {
                await LoadNotes(IsAllSwitchToggled);
            });
        }

        /// <summary>
        ///  Load notes
        /// </summary>
        private async Task LoadNotes(bool IsLoadAll)
        {
            // With no current guide (id 0) nothing loads and Notes keeps its previous value.
            if (App.UserProfile.CurrentGuideId != 0)
            {
                var missingNotes = new List<Note>();
                List<Note> notes = new List<Note>();
                 
                 if (IsLoadAll)
                 {
                     var notesData = await _noteDb.GetAllAsync();
                     // Sorted by Order, with Created breaking ties: notes with Order 1, Order 0
                     // created later and Order 0 created earlier come out as the earlier Order 0
                     // note, then the later one, then the Order 1 note.
                     notes = notesData.OrderBy(o => o.Order).ThenBy(o => o.Created).ToList();
                 }
                 else
                 {
                     var notesData = await _noteDb.FindAllAsync((n) => n.GuideId == App.UserProfile.CurrentGuideId);
                     notes = notesData.OrderBy(o => o.Order).ThenBy(o => o.Created).ToList();
                 }
                    foreach (var item in notes)
                    {
                        // This runs one package query per note; a note is kept only if its guide
                        // has a package with IsActive set.
                        var activePackage = await _packageDb.FindAsync(p => p.GuideId == item.GuideId && p.IsActive );
                        if (activePackage == null)
                        {
                            missingNotes.Add(item);
                        }
                        else
                        {
                            item.OrganisationName = activePackage.AppSite.OrganisationName;
                            item.SectorName = activePackage.SectorName;
                        }
                    }

                // Removal waits until the loop above ends, because removing from a list while a
                // foreach enumerates it throws.
                foreach (var item in missingNotes)
                {
                    notes.Remove(item);
                }
                Notes = notes;
            }

        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await LoadNotes(IsAllSwitchToggled);
            base.OnNavigatedTo(parameters);
        }

        private async Task ExecuteDeleteCommand(Note args)
        {
            try
            {
                var deleted = await _noteDb.DeleteAsync(args);
                // The list reload and the profile sync with updateNotes happen only when
                // DeleteAsync reports a nonzero count.
                if (deleted!=0)
                {
                    await LoadNotes(IsAllSwitchToggled);
                    await _profileService.UpdateCognitoProfile(false, updateNotes: true);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                // Reported rather than rethrown: the command runs as async void, so nothing would
                // observe the exception and the app would crash.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }
        private async Task ExecuteItemDraggingCommand(object args)
        {
            var e = args as ItemDraggingEventArgs;
            // Only a drop that changed the position is saved; other drag actions are ignored.
            if (e.Action == DragAction.Drop)
            {
            

                if (e.NewIndex != e.OldIndex)
                {
                    
                    Notes.MoveTo(e.OldIndex, e.NewIndex);
                    
                // Renumbers each note to its list position so the next Order sort gives back the
                // dragged order: moving index 2 to 0 turns A, B, C into C, A, B with Order 0, 1,
                // 2.
                for (int i = 0; i < Notes.Count; i++)
                {
                    Notes[i].Order = i;
                }


                // Every note is written back, not only the moved one, because any note between the
                // old and new index may have a new Order.
                await Task.Run(async () =>
                {
                    foreach (Note note in Notes)
                    {
                        await _noteDb.UpdateAsync( note, note.UniqueId).ConfigureAwait(true);
                    }
                }).ConfigureAwait(false);
                }
            }

        }

    }
}
