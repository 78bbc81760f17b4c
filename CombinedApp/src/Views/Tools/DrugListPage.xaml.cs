/*
 * Xamarin.Forms page code-behind whose constructor builds the page from its XAML.
 */
using Xamarin.Forms;
using CombinedApp.Models;
using Prism.Navigation;

namespace CombinedApp.Views.Tools
{
    public partial class DrugListPage : ContentPage
    {
        public DrugListPage()
        {
            // Creates the XAML-declared controls; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
