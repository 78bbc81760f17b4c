/*
 * Xamarin.Forms page code-behind whose constructor only loads its XAML layout.
 */
namespace CombinedApp.Views.Package
{
    using Xamarin.Forms;

    public partial class MedicalDevicePinPage : ContentPage
    {
        public MedicalDevicePinPage()
        {
            this.InitializeComponent();
        }
    }
}
