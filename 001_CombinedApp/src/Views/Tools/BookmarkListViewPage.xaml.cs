using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Internals.Events;
using CombinedApp.Services;
using Prism.Navigation;
using CombinedApp.Helpers;
using CombinedApp.Prism.MVVM;
using CombinedApp.ViewModels.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Behaviors;
using CombinedApp.Services.DataLayer;

namespace CombinedApp.Views.Tools
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookmarkListViewPage : ContentPage
    {
        public BookmarkListViewPage()
        {
            // Builds the XAML tree; the view model comes from Prism's AutowireViewModel set there,
            // not from code.
            InitializeComponent();
        }
    }
}
