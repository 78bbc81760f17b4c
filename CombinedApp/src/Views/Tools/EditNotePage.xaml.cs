/*
 * Page whose appearing handler clears and then restores focus on the XAML-declared editor control
 * each time it is shown.
 */
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Tools
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditNotePage : ContentPage
    {
        public EditNotePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing() 
        {
            base.OnAppearing();
            // Unfocusing first means the following Focus call is a fresh focus change, even if the
            // control already held focus.
            rte.Unfocus();
            rte.Focus();
        }
    }
}
