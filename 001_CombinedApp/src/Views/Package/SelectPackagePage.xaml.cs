using CombinedApp.Models.SyncModels;
using CombinedApp.ViewModels.Jobsite.Package;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Package
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPackagePage : ContentPage
    {
        /// <summary>
        /// The view model is attached by Prism's autowiring set in the XAML.
        /// </summary>
        public SelectPackagePage()
        {
            // Must run first; the named listView is only assigned here.
            InitializeComponent();
        }
    }
}
