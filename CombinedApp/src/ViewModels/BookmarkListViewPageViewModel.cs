/*
 * Shows the user's bookmarks as a list that can be narrowed to the current guide, tapped to open
 * content, swiped to delete and dragged to reorder. LoadBookmarks is the only place Bookmarks is
 * assigned: it reads from the bookmark repository, sorts by Order then Created, and drops
 * bookmarks whose guide has no active package. It runs on first navigation, on switch toggles,
 * after deletes, and whenever the content web view or package selection view models publish
 * BookmarkUpdated. Reordering writes Order back to every bookmark so the next load keeps the
 * dragged order. Repositories are resolved from a fresh container scope for each operation rather
 * than held in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Models;
using CombinedApp.Resources;
using CombinedApp.ApiClient;
using CombinedApp.Services;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using SQLitePCL;

namespace CombinedApp.ViewModels
{
    public class BookmarkListViewPageViewModel : ViewModelBase
    {
        #region Constructor

        public BookmarkListViewPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Bookmarks";
            IsAllSwitchToggled = true;
            // Both subscriptions reload using whatever the switch holds when the message arrives,
            // so bookmark edits made on those pages show up here.
            MessagingCenter.Subscribe<ContentWebViewPageViewModel>(this, "BookmarkUpdated", async (sender) =>
            {
                await LoadBookmarks(IsAllSwitchToggled);
            });

            MessagingCenter.Subscribe<SelectPackagePageViewModel>(this, "BookmarkUpdated", async (sender) =>
            {
                await LoadBookmarks(IsAllSwitchToggled);
            });
        }
        #endregion

        #region Private Methods
        

        /// <summary>
        /// The argument only decides whether a reload happens; the load itself reads
        /// IsAllSwitchToggled, so the bound property must already hold the new value. A null
        /// argument skips the reload.
        /// </summary>
        private async Task ExecuteSwitchToggledCommand(object args)
        {
            var isToggled = (bool?)args;
            if (isToggled != null)
            {
                Logger.Debug($"Toggled Value is now {isToggled}");
                await LoadBookmarks(IsAllSwitchToggled);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Skipped on back navigation, so returning from a content page keeps the list as it
            // was.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                LoadBookmarks(IsAllSwitchToggled);
            }
            base.OnNavigatedTo(parameters);

        }

        
        

        /// <summary>
        /// With IsLoadAll true it lists bookmarks from every guide, otherwise only those of
        /// App.UserProfile.CurrentGuideId. It then attaches organisation and sector names from each
        /// bookmark's active package.
        /// </summary>
        private async Task LoadBookmarks(bool IsLoadAll)
        {
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var _bookmarkDb = sc.Resolve<IBookmarkRepository>();
                var _packageDb = sc.Resolve<IPackageRepository>();
                // With no current guide it returns before reading anything, leaving Bookmarks
                // unchanged even when IsLoadAll asks for every guide.
                if (App.UserProfile.CurrentGuideId == 0) return;
                var missingBookmarks = new List<Bookmark>();
                var bookmarks = new List<Bookmark>();
                if (IsLoadAll)
                {
                    var data = await _bookmarkDb.GetAllAsync();
                    // Order decides position and Created breaks ties; for example, two bookmarks
                    // with Order 0 appear oldest first.
                    bookmarks = data.OrderBy(o => o.Order).ThenBy(o => o.Created).ToList();

                }
                else
                {
                    var data = await _bookmarkDb.FindAllAsync(n => n.GuideId == App.UserProfile.CurrentGuideId);
                    bookmarks = data.OrderBy(o => o.Order).ThenBy(o => o.Created).ToList();

                }

                foreach (var item in bookmarks)
                {
                    // One repository lookup per bookmark; the active package for the bookmark's
                    // guide supplies the organisation and sector names shown with it.
                    var package = await _packageDb.FindAsync(p => p.GuideId == item.GuideId && p.IsActive);
                    if (package == null)
                    {
                        // Collected here and removed after the loop, because removing from
                        // bookmarks while enumerating it would throw.
                        missingBookmarks.Add(item);
                        continue;
                    }
                    item.OrganisationName = package.AppSite.OrganisationName;
                    item.SectorName = package.SectorName;
                }
                foreach (var item in missingBookmarks)
                {
                    bookmarks.Remove(item);
                }
                // ToList always produces a new list, so SetProperty sees a different reference and
                // raises the change notification.
                Bookmarks = bookmarks;
            }
        }

        /// <summary>
        /// Opens the content row behind a tapped bookmark, choosing the page by the row's level.
        /// </summary>
        private async void ExecuteItemTappedCommand(object obj)
        {
            var tappedEventArgs = obj as Syncfusion.ListView.XForms.ItemTappedEventArgs;
            var itemTapped = tappedEventArgs.ItemData as Bookmark;
            if (itemTapped == null) return;
            Logger.Debug("Tapped Item is : " + itemTapped.Title);
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var _packageRowDb = sc.Resolve<IPackageRowRepository>();

                // The bookmark and its content row share UniqueId; when no row matches, nothing
                // opens but the selection is still cleared.
                var packageRow = await _packageRowDb.FindAsync(f => f.UniqueId == itemTapped.UniqueId);
                NavigationParameters navParams = new NavigationParameters();
                navParams.Add("parentItem", packageRow);
                if (packageRow != null)
                {
                    // Rows below level 50 open in ContentListPage and others in
                    // ContentWebViewPage; for example, level 10 goes to the list page and level 50
                    // to the web view.
                    if (packageRow.Level < 50)
                        await NavigationService.NavigateAsync("ContentListPage", navParams, false, false);
                    else
                        await NavigationService.NavigateAsync("ContentWebViewPage", navParams, false, false);
                }
                SelectedItem = null;

            }
        }

        private async Task ExecuteDeleteCommand(Bookmark args)
        {
            try
            {
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    var _bookmarkDb = sc.Resolve<IBookmarkRepository>();
                    var _profileService = sc.Resolve<IProfileService>();
                    Logger.Debug("Bookmark: " + args.Title);
                    // DeleteAsync returns a count; zero means nothing was deleted, so the list and
                    // the profile are left alone.
                    int ret = await _bookmarkDb.DeleteAsync(args);
                    if (ret != 0)
                    {
                        await LoadBookmarks(IsAllSwitchToggled);
                        // Runs only after the local reload, so the list on screen is already up to
                        // date when the profile update is pushed.
                        await _profileService.UpdateCognitoProfile(true);
                    }
                    else
                    {
                        Logger.Debug("Error deleting bookmark");
                    }
                }

            }

            catch (Exception ex)
            {
                // Logged rather than rethrown: the command runs as async void, so nothing would
                // observe the exception and the app would crash.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Closes an open swipe when the argument is an SfListView; any other argument does
        /// nothing. Exceptions are logged and then rethrown to the command.
        /// </summary>
        private async Task ExecuteDeleteObj(object args)
        {
            try
            {
                (args as SfListView)?.ResetSwipe();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }
        
        private async Task ExecuteItemDraggingCommand(object args)
        {
            var draggingEventArgs = args as ItemDraggingEventArgs;
            // Acts only on the drop, not on intermediate drag events, and ignores a drop back onto
            // the starting index.
            if (draggingEventArgs.Action == DragAction.Drop
                && draggingEventArgs.NewIndex != draggingEventArgs.OldIndex)
            {
                // Moves the item within the same list instance, so no property change is raised
                // for Bookmarks.
                Bookmarks.MoveTo(draggingEventArgs.OldIndex, draggingEventArgs.NewIndex);

                // Renumbers every bookmark by position. For example, moving index 3 to 0 gives
                // that item Order 0 and shifts the former 0, 1 and 2 to 1, 2 and 3, so the
                // Order-then-Created sort in LoadBookmarks reproduces this order.
                for (int i = 0; i < Bookmarks.Count; i++)
                {
                    Bookmarks[i].Order = i;
                }

                // Saves every bookmark, not just the moved one, each keyed by UniqueId, on a
                // thread-pool thread; the command waits until all updates finish.
                await Task.Run(async () =>
                {
                    using (var sc = ContainerLocator.Container.CreateScope())
                    {
                        var _bookmarkDb = sc.Resolve<IBookmarkRepository>();
                        foreach (var bookmark in Bookmarks)
                        {
                            await _bookmarkDb.UpdateAsync(bookmark, bookmark.UniqueId);
                        }
                    }
                });
            }
            return;
        }
        

        #endregion

        #region Properties

        private List<Bookmark> _bookmarks;
        private Bookmark _selectedItem;

        private bool _isAllSwitchToggled;

        /// <summary>
        /// Each of these command properties builds a new DelegateCommand on every read.
        /// </summary>
        public DelegateCommand<object> ListItemTappedCommand => new DelegateCommand<object>(ExecuteItemTappedCommand);


        public DelegateCommand<Bookmark> OnDeleteClickedCommand => new DelegateCommand<Bookmark>(async (args) => { await ExecuteDeleteCommand(args); });


        public DelegateCommand<object> OnDeleteClickedObj => new DelegateCommand<object>(async (args) => { await ExecuteDeleteObj(args); });


        public DelegateCommand<object> SwitchToggledCommand => new DelegateCommand<object>(async (args) => { await ExecuteSwitchToggledCommand(args); });


        public DelegateCommand<object> ItemDraggingCommand => new DelegateCommand<object>(async (args) => { await ExecuteItemDraggingCommand(args); });
        public Bookmark SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public List<Bookmark> Bookmarks
        {
            get => _bookmarks;
            set => SetProperty(ref _bookmarks, value);
        }

        public bool IsAllSwitchToggled
        {
            get => _isAllSwitchToggled;
            set => SetProperty(ref _isAllSwitchToggled, value);
        }

        #endregion


    }
}
