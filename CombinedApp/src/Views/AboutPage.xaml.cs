/*
 * Code-behind for a XAML page compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage
    {
        public AboutPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
