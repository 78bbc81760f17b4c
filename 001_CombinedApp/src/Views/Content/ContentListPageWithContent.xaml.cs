using CombinedApp.Services.Analytics;
using CombinedApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Content
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentListPageWithContent : ContentPage
    {
        /// <summary>
        /// Page with no code-behind logic; all user actions reach the view model through XAML-bound
        /// commands.
        /// </summary>
        public ContentListPageWithContent()
        {
            // Builds the XAML tree, which also wires the view model through the ViewModelLocator.
            InitializeComponent();
        }
    }
}
