/*
 * Page code-behind; its whole UI comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditUserProfilePage : ContentPage
    {
        public EditUserProfilePage()
        {
            // Builds the XAML-declared controls before anything can use them.
            InitializeComponent();
        }
    }
}
