using Syncfusion.SfBusyIndicator.XForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CombinedApp.ViewModels;


namespace CombinedApp.Views.Partials
{
    /// <summary>
    /// Xaml for in-page loading indicator
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InPageLoader : ContentView
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public InPageLoader()
        {
            // Bindings use the host's inherited BindingContext, which must provide
            // BusyIndicatorText, BusyIndicatorColor and IsBusy.
            InitializeComponent();
        }
    }
}
