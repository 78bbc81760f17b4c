namespace CombinedApp.Views.Content {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    
    
    public partial class ContentListPageWithContent : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class ContentItemTemplate {
            
            internal object LoadDataTemplate() {
                var outerFrame = new Frame();
                // Gives each card its own name scope, so names inside one generated card don't
                // clash with those in the others.
                NameScope.SetNameScope(outerFrame, new NameScope());
                outerFrame.BackgroundColor = Color.Transparent;
                outerFrame.Padding = new Thickness(4, 2, 4, 2);
                outerFrame.HasShadow = false;
                
                var cardFrame = new Frame();
                // The cast to Color throws if the resource is missing or holds some other type.
                cardFrame.BackgroundColor = (Color)FindResource("ItemBgColor");
                cardFrame.HasShadow = false;
                cardFrame.Padding = new Thickness(0);
                
                var row = new StackLayout();
                // The row repeats the card's background, so the zero-padded card shows one colour
                // edge to edge.
                row.BackgroundColor = (Color)FindResource("ItemBgColor");
                row.Padding = new Thickness(15, 20, 15, 20);
                row.Orientation = StackOrientation.Horizontal;
                
                var icon = new Image();
                icon.WidthRequest = 40D;
                icon.HeightRequest = 40D;
                var iconSource = new FileImageSource();
                // The icon file is bound per item to IconPath. The title binds FormattedLabel, and
                // its spans can override the label's colour and font.
                iconSource.SetBinding(FileImageSource.FileProperty, new Binding("IconPath"));
                icon.Source = iconSource;
                row.Children.Add(icon);
                
                var title = new Label();
                title.TextColor = (Color)FindResource("FgTextColor");
                title.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                title.FontAttributes = FontAttributes.Bold;
                title.SetBinding(Label.FormattedTextProperty, new Binding("FormattedLabel"));
                title.VerticalOptions = LayoutOptions.Center;
                title.Margin = new Thickness(10, 0, 0, 0);
                row.Children.Add(title);
                
                cardFrame.Content = row;
                outerFrame.Content = cardFrame;
                return outerFrame;
            }
            
            /// <summary>
            /// Looks up a resource key the way a StaticResource would: first in the parents held in
            /// parentValues, in the order they are stored, then in the current application's
            /// resources. It throws KeyNotFoundException if the key is found in none of them.
            /// </summary>
            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    // A parent element's dictionary wins over the application's, so a page can
                    // override a theme colour.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue)) {
                        return elementValue;
                    }
                    if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out var applicationValue)) {
                        return applicationValue;
                    }
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var currentValue)) {
                    return currentValue;
                }
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
        
        private sealed partial class TemplateScope {
            internal object[] parentValues;
            internal ContentListPageWithContent root;
            
            public TemplateScope() {
            }
        }
    }
}
