/*
 * A Xamarin.Forms page with no behavior beyond loading its XAML-defined layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CombinedApp.Services;

namespace CombinedApp.Views.Login
{
    public partial class LoginSuccessPage : ContentPage
    {
        public LoginSuccessPage()
        {
            // Builds the XAML controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
