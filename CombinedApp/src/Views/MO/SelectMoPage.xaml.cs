/*
 * Code-behind that builds the page from XAML and passes each selected map marker to the bound view
 * model's command.
 */
using CombinedApp.ViewModels;
using CombinedApp.Views.Partials;
using Syncfusion.SfMaps.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CombinedApp.Views.MO;

public partial class SelectMoPage : ContentPage
{
	public SelectMoPage()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Does nothing unless the binding context is a SelectMoPageViewModel.
	/// </summary>
	private void MapLayer_OnMarkerSelected(object sender, MarkerSelectedEventArgs e)
	{
		(BindingContext as SelectMoPageViewModel)?.MarkerSelectedCommand.Execute(e.MapMarker);
	}
}
