/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from its compiled XAML.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoDescriptionPage : ContentPage
    {
        public MoDescriptionPage()
        {
            // Builds the XAML layout; named controls stay unset until this runs.
            InitializeComponent();
        }
    }
}
