/*
 * Code-behind for a XAML page whose constructor only loads its compiled markup.
 */
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Package
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SecureGuidePage
	{
		public SecureGuidePage()
		{
			// Builds the XAML-declared controls; must run before they are used.
			InitializeComponent();
		}
	}
}
