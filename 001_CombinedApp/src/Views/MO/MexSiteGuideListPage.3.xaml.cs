using System.Collections.Generic;
using CombinedApp.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CombinedApp.Views.MO
{
    public partial class MexSiteGuideListPage : ContentPage
    {
        private sealed partial class cg
        {
            internal object LoadDataTemplate()
            {
                var outerFrame = new Frame();
                var innerFrame = new Frame();
                var grid = new Grid();
                var selectionImage = new Image();
                var lockIcon = new Image();
                var unlockIcon = new Image();

                // Names are registered on a fresh scope attached to the root frame, so each item
                // built from this template resolves "grid", the icons and so on to its own
                // elements.
                var nameScope = new NameScope();
                NameScope.SetNameScope(outerFrame, nameScope);
                nameScope.RegisterName("grid", grid);
                // StyleId is filled with the registered name only if it is unset, so a value
                // assigned earlier is kept.
                if (grid.StyleId == null)
                    grid.StyleId = "grid";
                nameScope.RegisterName("selectionImage", selectionImage);
                if (selectionImage.StyleId == null)
                    selectionImage.StyleId = "selectionImage";
                nameScope.RegisterName("lockIcon", lockIcon);
                if (lockIcon.StyleId == null)
                    lockIcon.StyleId = "lockIcon";
                nameScope.RegisterName("unlockIcon", unlockIcon);
                if (unlockIcon.StyleId == null)
                    unlockIcon.StyleId = "unlockIcon";

                outerFrame.BackgroundColor = Color.Transparent;
                outerFrame.Padding = new Thickness(4, 2, 4, 2);
                outerFrame.HasShadow = false;

                // The inner frame, the details layout and the icon column all take ItemBgColor, so
                // the row shows one uniform colour inside the transparent outer padding.
                innerFrame.BackgroundColor = (Color)FindResource("ItemBgColor");
                innerFrame.HasShadow = false;
                innerFrame.Padding = new Thickness(0);

                // The star column lets the details take the remaining width, and the auto column
                // is sized to the 30-unit icons plus their 10-unit right margin.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var detailsLayout = new StackLayout();
                Grid.SetColumn(detailsLayout, 0);
                detailsLayout.BackgroundColor = (Color)FindResource("ItemBgColor");
                detailsLayout.Padding = new Thickness(15, 15, 15, 15);

                var sectorLabel = new Label();
                sectorLabel.SetBinding(Label.TextProperty, new Binding("SectorName"));
                sectorLabel.TextColor = (Color)FindResource("PrimaryTitle");
                sectorLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                sectorLabel.FontAttributes = FontAttributes.Bold;
                detailsLayout.Children.Add(sectorLabel);

                var organisationLabel = new Label();
                // The organisation comes from the page's BindingContext.Site, not from the list
                // item, so every row shows the same organisation.
                organisationLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Site.OrganisationName", source: FindReference("PageRoot")));
                organisationLabel.TextColor = (Color)FindResource("SecondaryTitle");
                detailsLayout.Children.Add(organisationLabel);

                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill
                };

                var versionLabel = new Label { HorizontalOptions = LayoutOptions.Start };
                var versionText = new FormattedString();
                var versionCaptionSpan = new Span();
                // The binding path "." on a string source, with the "{0}:" format, renders the
                // localised caption with a trailing colon, e.g. "Version:".
                versionCaptionSpan.SetBinding(Span.TextProperty, new Binding(".", source: AppResources.Version, stringFormat: "{0}:"));
                versionCaptionSpan.TextColor = (Color)FindResource("SecondaryTitle");
                versionText.Spans.Add(versionCaptionSpan);
                var versionValueSpan = new Span();
                versionValueSpan.SetBinding(Span.TextProperty, new Binding("Version"));
                versionValueSpan.TextColor = (Color)FindResource("PrimaryTitle");
                versionText.Spans.Add(versionValueSpan);
                versionLabel.FormattedText = versionText;
                infoLayout.Children.Add(versionLabel);

                // EndAndExpand takes the leftover width in the horizontal row, which pushes the
                // published text to the right edge, away from the version at the start.
                var publishedLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                var publishedText = new FormattedString();
                var publishedCaptionSpan = new Span();
                publishedCaptionSpan.SetBinding(Span.TextProperty, new Binding(".", source: AppResources.Published, stringFormat: "{0}:"));
                publishedCaptionSpan.TextColor = (Color)FindResource("SecondaryTitle");
                publishedText.Spans.Add(publishedCaptionSpan);
                var publishedValueSpan = new Span();
                publishedValueSpan.SetBinding(Span.TextProperty, new Binding("LastPublishHumanised"));
                publishedValueSpan.TextColor = (Color)FindResource("PrimaryTitle");
                publishedText.Spans.Add(publishedValueSpan);
                publishedLabel.FormattedText = publishedText;
                infoLayout.Children.Add(publishedLabel);

                detailsLayout.Children.Add(infoLayout);
                grid.Children.Add(detailsLayout);

                var iconsLayout = new StackLayout();
                Grid.SetColumn(iconsLayout, 1);
                iconsLayout.Orientation = StackOrientation.Vertical;
                iconsLayout.VerticalOptions = LayoutOptions.Center;
                iconsLayout.BackgroundColor = (Color)FindResource("ItemBgColor");

                selectionImage.IsVisible = true;
                selectionImage.Margin = new Thickness(0, 0, 10, 0);
                var selectionGlyph = new FontImageSource
                {
                    Color = Color.LightGray,
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = "\uE810"
                };
                selectionImage.Source = selectionGlyph;
                iconsLayout.Children.Add(selectionImage);

                var secureLayout = new StackLayout();
                // The whole lock/unlock pair is hidden unless the guide is secure, whatever
                // IsUnlocked holds.
                secureLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSecureGuide"));

                lockIcon.Margin = new Thickness(0, 0, 10, 0);
                // The inverted binding makes the lock show only while IsUnlocked is false. The
                // unlock icon below binds to the same flag without inversion, so exactly one of
                // the two is visible.
                lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: (IValueConverter)FindResource("InvertBooleanConverter")));
                var lockGlyph = new FontImageSource
                {
                    Color = Color.LightGray,
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = "\uE823"
                };
                lockIcon.Source = lockGlyph;
                secureLayout.Children.Add(lockIcon);

                unlockIcon.Margin = new Thickness(0, 0, 10, 0);
                unlockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked"));
                // The same glyph as the lock icon is reused. Only the "Success" colour tells the
                // unlocked state apart from the light-grey locked one.
                var unlockGlyph = new FontImageSource
                {
                    Color = (Color)FindResource("Success"),
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = "\uE823"
                };
                unlockIcon.Source = unlockGlyph;
                secureLayout.Children.Add(unlockIcon);

                iconsLayout.Children.Add(secureLayout);
                grid.Children.Add(iconsLayout);

                innerFrame.Content = grid;
                outerFrame.Content = innerFrame;
                return outerFrame;
            }

            private object FindResource(string key)
            {
                // Resources are searched parent by parent in the order parentValues holds them, so
                // the first match wins and a closer parent's key shadows the same key further out.
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // Application-level resources are checked only after no parent supplies the key,
                // and only when both the application and its dictionary exist.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;
                // A missing key throws instead of returning null, because every caller casts the
                // result straight to Color, string or IValueConverter.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            private object FindReference(string name)
            {
                // Only BindableObject parents can carry a NameScope. The first scope that resolves
                // the name is used, and parents without a scope are skipped.
                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        object found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // An unresolved name throws. The organisation binding depends on "PageRoot" being
                // registered in some parent's scope.
                throw new KeyNotFoundException($"Can not find the object referenced by {name}");
            }
        }
    }
}
