using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Partials
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RedirectBannerView : ContentView
	{
		/// <summary>
		/// Commands and BravivexInstalled bind to the inherited BindingContext.
		/// </summary>
		public RedirectBannerView()
		{
			// Fails unless app resources define every referenced StaticResource key.
			InitializeComponent();
		}
	}
}
