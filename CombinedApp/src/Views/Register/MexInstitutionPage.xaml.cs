/*
 * Xamarin.Forms page whose constructor only builds the layout declared in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Register {
	public partial class MexInstitutionPage : ContentPage {
		public MexInstitutionPage () {
			InitializeComponent ();
		}
	}
}
