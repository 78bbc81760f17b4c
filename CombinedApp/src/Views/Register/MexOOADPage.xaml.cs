/*
 * Code-behind for a Xamarin.Forms page whose content is declared entirely in its XAML.
 */
using CombinedApp.Resources;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexOOADPage : ContentPage
    {
		public MexOOADPage()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
    }
}
