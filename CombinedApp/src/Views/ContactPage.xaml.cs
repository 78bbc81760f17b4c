/*
 * Code-behind for a Xamarin.Forms page whose constructor just builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace CombinedApp.Views
{
    public partial class ContactPage : ContentPage
    {
        public ContactPage()
        {
            InitializeComponent();
        }
    }
}
