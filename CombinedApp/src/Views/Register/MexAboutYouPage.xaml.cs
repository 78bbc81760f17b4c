/*
 * Loads the registration page from its XAML and, on iOS only, adds a localized Skip toolbar button
 * bound by name to the page's SkipCommand.
 */
using CombinedApp.Resources;
using Xamarin.Forms;

namespace CombinedApp.Views.Register
{
    public partial class MexAboutYouPage : ContentPage
    {
        public MexAboutYouPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "iOS")
            {
                ToolbarItem skipButton = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    Text = AppResources.Skip
                };
                // The command is found by name on the page's BindingContext at runtime.
                skipButton.SetBinding(MenuItem.CommandProperty, "SkipCommand");
                // Index 0 puts Skip ahead of any toolbar items declared in the XAML.
                ToolbarItems.Insert(0, skipButton);
            }
        }
    }
}
