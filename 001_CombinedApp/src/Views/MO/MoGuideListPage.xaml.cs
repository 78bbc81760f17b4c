using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CombinedApp.Views.MO
{
    public partial class MoGuideListPage : ContentPage
    {
        private sealed partial class GuideRowTemplate
        {
            internal object LoadDataTemplate()
            {
                var outerFrame = new Frame();
                var rowFrame = new Frame();
                var grid = new Grid();
                var selectionImage = new Image();
                var lockIcon = new Image();
                var unlockIcon = new Image();

                // Each row gets its own name scope on outerFrame, so the same four names can be
                // registered once per row without clashing across rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(outerFrame, nameScope);
                RegisterName(nameScope, "grid", grid);
                RegisterName(nameScope, "selectionImage", selectionImage);
                RegisterName(nameScope, "lockIcon", lockIcon);
                RegisterName(nameScope, "unlockIcon", unlockIcon);

                // The transparent outer frame with 4/2 padding leaves a visible gap around each
                // row's coloured inner frame.
                outerFrame.BackgroundColor = Color.Transparent;
                outerFrame.Padding = new Thickness(4, 2, 4, 2);
                outerFrame.HasShadow = false;

                rowFrame.BackgroundColor = (Color)FindResource("ItemBgColor");
                rowFrame.HasShadow = false;
                // Zero padding lets the grid's own backgrounds fill the row frame edge to edge.
                rowFrame.Padding = new Thickness(0);

                // The star column takes the width left over after the Auto column is sized to the
                // status icons.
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

                var siteLabel = new Label();
                // The source is the object named "PageRoot", not the row's guide, so every row
                // shows the same Site.OrganisationName from the page's binding context. If no name
                // scope in parentValues holds that name, building the row throws.
                siteLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Site.OrganisationName", source: FindReference("PageRoot")));
                siteLabel.TextColor = (Color)FindResource("SecondaryTitle");
                detailsLayout.Children.Add(siteLabel);

                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill
                };

                var versionLabel = new Label { HorizontalOptions = LayoutOptions.Start };
                var versionText = new FormattedString();
                var versionCaption = new Span { Text = "Version: " };
                versionCaption.TextColor = (Color)FindResource("SecondaryTitle");
                versionText.Spans.Add(versionCaption);
                var versionValue = new Span();
                versionValue.SetBinding(Span.TextProperty, new Binding("Version"));
                versionValue.TextColor = (Color)FindResource("SecondaryTitle");
                versionText.Spans.Add(versionValue);
                versionLabel.FormattedText = versionText;
                infoLayout.Children.Add(versionLabel);

                // EndAndExpand pushes the published text to the right edge, with the version text
                // left-aligned.
                var publishedLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                var publishedText = new FormattedString();
                var publishedCaption = new Span { Text = "Published: " };
                publishedCaption.TextColor = (Color)FindResource("SecondaryTitle");
                publishedText.Spans.Add(publishedCaption);
                var publishedValue = new Span();
                publishedValue.SetBinding(Span.TextProperty, new Binding("LastPublishHumanised"));
                publishedValue.TextColor = (Color)FindResource("SecondaryTitle");
                publishedText.Spans.Add(publishedValue);
                publishedLabel.FormattedText = publishedText;
                infoLayout.Children.Add(publishedLabel);

                detailsLayout.Children.Add(infoLayout);
                grid.Children.Add(detailsLayout);

                var statusLayout = new StackLayout();
                Grid.SetColumn(statusLayout, 1);
                statusLayout.Orientation = StackOrientation.Vertical;
                statusLayout.VerticalOptions = LayoutOptions.Center;
                statusLayout.BackgroundColor = (Color)FindResource("ItemBgColor");

                // selectionImage is registered by name, so its visibility can be changed on the
                // named element; it starts visible.
                selectionImage.IsVisible = true;
                selectionImage.Margin = new Thickness(0, 0, 10, 0);
                selectionImage.Source = CreateIcon((Color)FindResource("Success"), "\uE810");
                statusLayout.Children.Add(selectionImage);

                var secureLayout = new StackLayout();
                // When IsSecureGuide is false, both lock icons are hidden regardless of
                // IsUnlocked.
                secureLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSecureGuide"));

                lockIcon.Margin = new Thickness(0, 0, 10, 0);
                // The inverted binding makes lockIcon and unlockIcon mutually exclusive. Exactly
                // one shows whenever secureLayout is visible.
                lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: (IValueConverter)FindResource("InvertBooleanConverter")));
                lockIcon.Source = CreateIcon(Color.LightGray, "\uE823");
                secureLayout.Children.Add(lockIcon);

                unlockIcon.Margin = new Thickness(0, 0, 10, 0);
                unlockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked"));
                unlockIcon.Source = CreateIcon((Color)FindResource("Success"), "\uE823");
                secureLayout.Children.Add(unlockIcon);

                statusLayout.Children.Add(secureLayout);
                grid.Children.Add(statusLayout);

                rowFrame.Content = grid;
                outerFrame.Content = rowFrame;
                return outerFrame;
            }

            /// <summary>
            /// Builds a new icon source on each call, 30 units in size, from the FontelloFontFamily
            /// resource. The same glyph with a different colour gives the locked and unlocked
            /// looks.
            /// </summary>
            private FontImageSource CreateIcon(Color color, string glyph)
            {
                return new FontImageSource
                {
                    Color = color,
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = glyph
                };
            }

            /// <summary>
            /// An existing StyleId is kept; only an unset one takes the registered name.
            /// </summary>
            private static void RegisterName(INameScope scope, string name, Element element)
            {
                scope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// Lookup order: each VisualElement in parentValues in turn, then Application.Current.
            /// The first match wins, so a key defined closer to the row hides an app-level one.
            /// Returns the raw object; callers cast it, so a resource of the wrong type fails at
            /// the cast.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object value in parentValues)
                {
                    if (value is VisualElement element && element.Resources.TryGetValue(key, out object resource))
                    {
                        return resource;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appResource))
                {
                    return appResource;
                }

                // An unknown key is never silently defaulted; the row template fails to load.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Only BindableObjects that carry a name scope are searched, in parentValues order.
            /// The first non-null hit is returned.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (object value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object found = scope?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
