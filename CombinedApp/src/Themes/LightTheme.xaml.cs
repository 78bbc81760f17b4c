/*
 * Light resource dictionary; its constructor loads the resources declared in the paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
