/*
 * Code-behind for a Xamarin.Forms content page, compiled from XAML at build time, whose
 * constructor builds its markup layout.
 */
using CombinedApp.Resources;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexProfilePage : ContentPage
    {
        public MexProfilePage()
        {
            // Must run before any XAML-named element is used, since it creates those elements.
            InitializeComponent();
        }
    }
}
