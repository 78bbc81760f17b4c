/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML; it adds nothing
 * beyond building that layout.
 */
using Syncfusion.ListView.XForms;
using CombinedApp.Services;
using Prism.Navigation;
using CombinedApp.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Behaviors;

namespace CombinedApp.Views.Tools
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookmarkListViewPage : ContentPage
    {
        public BookmarkListViewPage()
        {
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
