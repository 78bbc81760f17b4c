/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;


namespace CombinedApp.Views.Partials
{
[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Banner : global::Xamarin.Forms.ContentView
    {
        public Banner()
        {
            // Builds the elements declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
