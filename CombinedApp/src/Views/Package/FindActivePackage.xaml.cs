/*
 * Xamarin.Forms page whose constructor only loads the layout from its compiled XAML.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Package
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindActivePackage : ContentPage
    {
        public FindActivePackage()
        {
            // Builds the XAML-declared controls; any code using them must come after this call.
            InitializeComponent();
        }
    }
}
