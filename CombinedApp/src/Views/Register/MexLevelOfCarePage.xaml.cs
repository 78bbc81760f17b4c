/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.XForms.ComboBox;

namespace CombinedApp.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexLevelOfCarePage : ContentPage
    {
        public MexLevelOfCarePage ()
        {
            // Builds the controls from the XAML; named control fields stay null until this runs.
            InitializeComponent ();
        }
    }
}
