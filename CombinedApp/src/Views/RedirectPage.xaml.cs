/*
 * Code-behind of the redirect page; the constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedirectPage : ContentPage
    {
        public RedirectPage()
        {
            InitializeComponent();
        }
    }
}
