/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML.
 */
using Xamarin.Forms;

namespace CombinedApp.Views.Tools
{
    public partial class NoteListViewPage : ContentPage
    {
        public NoteListViewPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
