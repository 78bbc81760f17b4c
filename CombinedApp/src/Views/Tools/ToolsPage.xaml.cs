/*
 * Xamarin.Forms page whose constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;
namespace CombinedApp.Views.Tools {
    
    
    public partial class ToolsPage : ContentPage {
        
        public ToolsPage() {
            // Creates the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
