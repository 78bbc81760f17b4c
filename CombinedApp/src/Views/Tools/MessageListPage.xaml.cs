/*
 * Code-behind for a Xamarin.Forms page whose UI comes from XAML.
 */
using Xamarin.Forms;

namespace CombinedApp.Views.Tools
{
    public partial class MessageListPage : ContentPage
    {
        public MessageListPage()
        {
            // Builds the XAML-declared elements; named fields stay null until this runs.
            InitializeComponent();
        }
    }
}
