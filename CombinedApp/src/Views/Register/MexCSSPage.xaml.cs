/*
 * Code-behind for a Xamarin.Forms page whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexCSSPage : ContentPage
    {
        public MexCSSPage()
        {
            // Loads the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
