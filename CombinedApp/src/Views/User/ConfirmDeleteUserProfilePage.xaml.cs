/*
 * Code-behind for a XAML-compiled content page; its constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmDeleteUserProfilePage : ContentPage
    {
        public ConfirmDeleteUserProfilePage()
        {
            // Builds the controls declared in XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
