/*
 * A Xamarin.Forms page that asks its bound view model, taken from BindingContext, to run its
 * checks every time the page appears.
 */
using CombinedApp.Helpers;
using CombinedApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Content
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentListPage : ContentPage
    {

        /// <summary>
        /// Yields null when BindingContext is unset or holds another type.
        /// </summary>
        public ContentListPageViewModel ViewModel => BindingContext as ContentListPageViewModel;

        public ContentListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must already hold a ContentListPageViewModel by the time the page
        /// appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as ContentListPageViewModel).PerformBravivexChecks();
        }
    }
}
