/*
 * Code-behind for a XAML-defined page whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PolicyWebView : ContentPage
    {
        public PolicyWebView()
        {
            // Builds the page's controls from its XAML; without this call, the page stays empty.
            InitializeComponent();
        }
    }
}
