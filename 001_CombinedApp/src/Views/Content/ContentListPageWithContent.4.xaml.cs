using System.Collections.Generic;
using Xamarin.Forms;

namespace CombinedApp.Views.Content
{
    public partial class ContentListPageWithContent : ContentPage
    {
        private DataTemplate CreateHeadingTemplate()
        {
            // The factory runs once per created cell, so every label gets its own binding and
            // resource lookup.
            return new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Heading");
                // The cast throws if the resource under this key is not a Color;
                // FindStaticResource itself throws KeyNotFoundException when neither dictionary
                // has the key.
                label.TextColor = (Color)FindStaticResource("FgTextColor");
                label.BackgroundColor = (Color)FindStaticResource("DisplayBgColor");
                label.FontSize = Device.GetNamedSize(NamedSize.Medium, label);
                label.FontAttributes = FontAttributes.Bold;
                label.Padding = new Thickness(10d);

                return new ViewCell { View = label };
            });
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Falls back to application-wide resources only after the page's own dictionary
            // misses, so a page-level key overrides an app-level one.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }
    }
}
