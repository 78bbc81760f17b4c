using CombinedApp.DAL.Entities;
using CombinedApp.Services.MO;
using CombinedApp.ViewModels.MO;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.MO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexSiteGuideListPage : ContentPage
    {
        public MexSiteGuideListPage()
        {
            InitializeComponent();
            // The XAML also requests autowiring; this call repeats it once InitializeComponent has
            // run.
            ViewModelLocator.SetAutowireViewModel(this, true);
            // A single space as the back-button title makes pages pushed on top of this one show a
            // back arrow with no text.
            NavigationPage.SetBackButtonTitle(this, " ");
            On<iOS>().SetUseSafeArea(true);
        }
    }
}
