/*
 * Builds the page from its compiled XAML, then removes one toolbar item when the current guide is
 * secure.
 */
using CombinedApp.ViewModels;
using Syncfusion.SfListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Content
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentWebViewPage : ContentPage
    {
        public ContentWebViewPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent creates the toolbar items; RemoveAt(1) depends on
            // their XAML order.
            if (App.UserProfile.CurrentGuide.IsSecureGuide)
                ToolbarItems.RemoveAt(1); // Don't offer sharing from secure guides
        }
    }
}
