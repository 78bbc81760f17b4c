using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Navigation;
using CombinedApp.Helpers;
using CombinedApp.DAL;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// Shows a policy page either from a web URL or from stored HTML, depending on the navigation
    /// parameters. A guide's disclaimer ("disclaimer" HTML) also offers Cancel; when the page
    /// closes, "answer" is told whether Continue accepted it.
    /// </summary>
    public class PolicyWebViewViewModel : ViewModelBase
    {
        private string _urlToLoad;
        private bool _isUrlView;
        private string _htmlContentString;
        private TaskCompletionSource<bool> _answer;
        private bool _isAccepted;

        public string UrlToLoad
        {
            get => _urlToLoad;
            set => SetProperty(ref _urlToLoad, value);
        }
        public bool IsUrlView
        {
            get => _isUrlView;
            set => SetProperty(ref _isUrlView, value);
        }

        public string HtmlContentString
        {
            get => _htmlContentString;
            set => SetProperty(ref _htmlContentString, value);
        }

        public bool IsDisclaimer => _answer != null;

        public DelegateCommand ContinueCommand =>
            new(ExecuteContinueCommand);

        public DelegateCommand DeclineCommand =>
            new(async () => await NavigationService.GoBackAsync());

        public PolicyWebViewViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "";
            // url to load
            UrlToLoad = "https://policies.example/privacy-policy";
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // These casts throw if a parameter has a type other than string; a missing key gives
            // null.
            string url = (string)parameters["url"];
            string title = (string)parameters["title"];
            string page = (string)parameters["page"];
            string disclaimer = (string)parameters["disclaimer"];
            // When "url" is present, the URL view is used and "page" is ignored; else a "disclaimer"
            // is shown. Otherwise the stored HTML is looked up by "page".
            if (url != null)
            {
                UrlToLoad = url;
                IsUrlView = true;
            }
            else if (disclaimer != null)
            {
                var content = ContentHelper.GetContentForDisclaimer(disclaimer);
                HtmlContentString = content.HeaderContent + content.GuidelineContent + content.FooterContent;
                _answer = (TaskCompletionSource<bool>)parameters["answer"];
                RaisePropertyChanged(nameof(IsDisclaimer));
            }
            else
            {
                HtmlContentString = Helpers.Constants.GetHtml(page);
                IsUrlView = false;
            }

            // An empty title keeps the previous one, which starts as an empty string.
            if (!string.IsNullOrEmpty(title))
            {
                Title = title;
            }
            base.OnNavigatedTo(parameters);
        }

        private async void ExecuteContinueCommand()
        {
            _isAccepted = true;
            await NavigationService.GoBackAsync();
        }

        public override void Destroy()
        {
            base.Destroy();
            _answer?.TrySetResult(_isAccepted);
        }
    }
}
