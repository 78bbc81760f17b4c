using Xamarin.Forms;

namespace CombinedApp.Views.Package
{
    public partial class SelectPackagePage : ContentPage
    {
        /// <summary>
        /// Builds the swipe or delete view shown for a list entry.
        /// </summary>
        private sealed class DeleteItemTemplate
        {
            internal SelectPackagePage root;

            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var deleteArea = new Grid
                {
                    BackgroundColor = (Color)FindResource("Danger"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var deleteTap = new TapGestureRecognizer();
                // The command is looked up on the page's binding context through the element named
                // "PageRoot", because this template's own binding context is the list entry; if
                // root is null the source is null and the binding falls back to the entry.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnDeleteClickedCommand", source: root?.FindByName<Element>("PageRoot")));
                // "." passes the tapped entry itself as the command parameter.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteArea.GestureRecognizers.Add(deleteTap);

                var iconGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                var deleteIcon = new Image
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 35,
                    WidthRequest = 35,
                    Source = new FontImageSource
                    {
                        Color = (Color)FindResource("ControlFgColor"),
                        Size = 25,
                        FontFamily = (string)FindResource("FontelloFontFamily"),
                        Glyph = "\uF1F8"
                    }
                };

                iconGrid.Children.Add(deleteIcon);
                deleteArea.Children.Add(iconGrid);
                layout.Children.Add(deleteArea);
                return layout;
            }

            /// <summary>
            /// Page resources take precedence; otherwise the application dictionary is used, whose
            /// indexer throws when the key is absent, so every key must exist in one of them.
            /// </summary>
            private object FindResource(string key)
            {
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
