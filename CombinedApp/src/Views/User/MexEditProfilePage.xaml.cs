/*
 * Xamarin.Forms page whose content is built from its compiled XAML markup.
 */
namespace CombinedApp.Views.User
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexEditProfilePage : ContentPage
    {
        public MexEditProfilePage()
        {
            // Loads the XAML-defined controls; without this call the page stays empty.
            this.InitializeComponent();
        }
    }
}
