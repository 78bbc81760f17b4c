using DryIoc;
using CombinedApp.Views.Components;
using NLog;
using Prism.Navigation;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfPopupLayout.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.MO
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MoGuideListPage : ContentPage
	{
	}
}
