/*
 * Xamarin.Forms page whose content comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexMedicalUnitPage : ContentPage
    {
        public MexMedicalUnitPage()
        {
            // Builds the XAML-declared controls.
            InitializeComponent();
        }
    }
}
