using Xamarin.Forms;

namespace CombinedApp.Views.MO
{
    public partial class MexSiteGuideListPage : ContentPage
    {
        /// <summary>
        /// Code-behind only loads the XAML; screen behavior lives elsewhere.
        /// </summary>
        public MexSiteGuideListPage()
        {
            // Must run first so XAML-defined elements exist before use.
            InitializeComponent();
        }
    }
}
