/*
 * Disables the page's first toolbar item while the carousel shows a walkthrough item marked as the
 * last screen, and enables it on any other item.
 */
using CombinedApp.Interfaces;
using CombinedApp.Models;
using CombinedApp.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Walkthrough
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughCarouselPage : ContentPage
    {
        public WalkthroughCarouselPage()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, which creates CarouselViewCA.
            CarouselViewCA.CurrentItemChanged += CarouselViewCA_CurrentItemChanged;
        }

        private void CarouselViewCA_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Null event args or a non-WalkthroughModel item fall through to the else branch,
            // enabling the item.
            if (e?.CurrentItem is WalkthroughModel currentItem &&
                currentItem.IsLastScreen)
            {
                // Requires at least one toolbar item on the page.
                ToolbarItems[0].IsEnabled = false;
            } else
            {
                ToolbarItems[0].IsEnabled = true;
            }
        }
    }
}
