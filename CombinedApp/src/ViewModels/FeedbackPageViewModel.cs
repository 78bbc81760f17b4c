/*
 * Collects feedback from a rich text editor and records it as a Feedback metric. OnNavigatedTo
 * stores the "UniqueId" parameter and, when a "PackageRow" is passed, keeps its title as
 * ParentTitle. GetHtmlCommand receives the editor, reads its HTML and records it through
 * IRecordMetric with the HTML as ref3. It then navigates back and shows a "Feedback Sent" toast.
 */
using System;
using System.Threading.Tasks;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Models;
using CombinedApp.Services;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
    public class FeedbackPageViewModel : ViewModelBase
    {
        private Note _note;
        private string _feedbackText;

        public string UniqueId { get; set; }


        private string _parentTitle;
        public string ParentTitle
        {
            get => _parentTitle;
            set => SetProperty(ref _parentTitle, value);
        }

        public string FeedbackText
        {
            get => _feedbackText;
            set => SetProperty(ref _feedbackText, value);
        }

        public Note Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }

        public string MyText { get; set; }

        public FeedbackPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = "Send Feedback";
        }

        /// <summary>
        /// The lambda awaits GetHtmlString, which returns a Task, so the full record, navigate and
        /// toast sequence runs in order.
        /// </summary>
        public DelegateCommand<object> GetHtmlCommand => new DelegateCommand<object>(async (a) => { await GetHtmlString(a);  });

        public async Task GetHtmlString(object rte)
        {
            // The command parameter must be the SfRichTextEditor control, because its HTML is
            // taken as the feedback body.
            var htmlText = (rte as Syncfusion.XForms.RichTextEditor.SfRichTextEditor).GetHtmlString();

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                // The metric recorder is resolved from a child scope, which is disposed once the
                // page has gone back and the toast has been raised.
                var recorder = sc.Resolve<IRecordMetric>();
                // Awaited, so the page closes only once the feedback has been recorded.
                await recorder.RecordMetric(Helpers.MetricType.Feedback,ref3: htmlText);

                await NavigationService.GoBackAsync();

                // The toast is raised after navigating back, so it appears over the previous page.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendMessage("Feedback Sent");
                });

            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            // The keyboard is shown on arrival so the user can start typing at once.
            App.KeyboardManager.ShowKeyboard();
            if (parameters != null)
            {
                var id = (string)parameters["UniqueId"];
                var currentItem = (PackageRow)parameters["PackageRow"];
                UniqueId = id;
                // ParentTitle is left unchanged when no PackageRow is passed.
                if(currentItem != null)
                {
                    ParentTitle = currentItem.Title;
                }
            }
            base.OnNavigatedTo(parameters);
        }

    }
}
