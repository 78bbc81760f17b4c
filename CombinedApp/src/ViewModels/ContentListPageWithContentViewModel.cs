using CombinedApp.DAL;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// A content list whose node has intro HTML above the list. Links in that HTML open the
    /// linked row; scrolling the list hides the search bar and scrolling back shows it.
    /// </summary>
    public class ContentListPageWithContentViewModel : ContentListPageViewModel
    {
        private readonly IContentLoaderService _contentLoaderService;

        public DelegateCommand<WebNavigatingEventArgs> NavigatingCommand => new DelegateCommand<WebNavigatingEventArgs>(ExecuteNavigatingCommand);

        public DelegateCommand<double> CollectionViewScrolledCommand => new DelegateCommand<double>(ExecuteCollectionViewScrolledCommand);

        public ContentListPageWithContentViewModel(INavigationService navigationService, IPinService pinService, IContentLoaderService contentLoaderService)
            : base(navigationService, pinService)
        {
            _contentLoaderService = contentLoaderService;
        }

        /// <summary>
        /// gl:// (guide link) and dl:// (drug link) name a row by its UniqueId, as on the content
        /// pages; other links load in the web view.
        /// </summary>
        private async void ExecuteNavigatingCommand(WebNavigatingEventArgs e)
        {
            if (e?.Url == null || !(e.Url.StartsWith("gl://") || e.Url.StartsWith("dl://")))
                return;

            e.Cancel = true;
            var linkUniqueId = e.Url.Remove(0, 5).Replace(".html", "");
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var row = await sc.Resolve<IPackageRowRepository>().FindAsync(p => p.UniqueId == linkUniqueId);
                if (row != null)
                {
                    await _contentLoaderService.NavigateToNode(row);
                    return;
                }
            }

            await Device.InvokeOnMainThreadAsync(() =>
            {
                ToastHelper.SendError("Content Unavailable, please notify guide author.");
            });
        }

        private void ExecuteCollectionViewScrolledCommand(double verticalDelta)
        {
            if (verticalDelta > 0)
                IsSearchBarVisible = false;
            else if (verticalDelta < 0)
                IsSearchBarVisible = true;
        }
    }
}
