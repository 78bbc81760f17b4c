/*
 * Code-behind for a Xamarin.Forms page whose content comes only from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.User
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeleteUserProfilePage : ContentPage
	{
		public DeleteUserProfilePage()
		{
			// Builds the XAML-declared controls; the page sets nothing else up here.
			InitializeComponent();

		}
	}
}
