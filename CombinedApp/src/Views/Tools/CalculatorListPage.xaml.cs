/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace CombinedApp.Views.Tools
{
	public partial class CalculatorListPage:ContentPage
	{
		public CalculatorListPage()
		{
			// Builds the XAML content; named elements are null until this runs.
			this.InitializeComponent();
		}
	}
}
