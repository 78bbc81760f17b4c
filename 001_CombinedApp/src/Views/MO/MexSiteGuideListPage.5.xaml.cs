using Xamarin.Forms;

namespace CombinedApp.Views.MO
{
    public partial class MexSiteGuideListPage : ContentPage
    {
        /// <summary>
        /// Builds one list row in code; the element tree is wrapped in a frame with its own name
        /// scope so each row can look up its named parts.
        /// </summary>
        private object LoadDataTemplate()
        {
            // Colours, fonts and the converter are read from application resources; a missing key
            // throws when a row is built.
            var sectorLabel = new Label
            {
                TextColor = ((Color)Application.Current.Resources["PrimaryTitle"]),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };
            sectorLabel.SetBinding(Label.TextProperty, "SectorName");

            var organisationLabel = new Label
            {
                TextColor = ((Color)Application.Current.Resources["SecondaryTitle"]),
            };
            // Organisation name comes from the page's view model, not the row item, so every row
            // shows the same site's organisation.
            organisationLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Site.OrganisationName", source: PageRoot));

            var versionCaption = new Span
            {
                TextColor = ((Color)Application.Current.Resources["SecondaryTitle"]),
            };
            // The caption binds to the localised resource string itself, and the format adds a
            // trailing colon, e.g. "Version" becomes "Version:".
            versionCaption.SetBinding(Span.TextProperty, new Binding(".", stringFormat: "{0}:", source: CombinedApp.Resources.AppResources.Version));

            var versionValue = new Span
            {
                TextColor = ((Color)Application.Current.Resources["PrimaryTitle"]),
            };
            versionValue.SetBinding(Span.TextProperty, "Version");

            var publishedCaption = new Span
            {
                TextColor = ((Color)Application.Current.Resources["SecondaryTitle"]),
            };
            // Same pattern as the version caption: the localised "Published" text plus a colon.
            publishedCaption.SetBinding(Span.TextProperty, new Binding(".", stringFormat: "{0}:", source: CombinedApp.Resources.AppResources.Published));

            var publishedValue = new Span
            {
                TextColor = ((Color)Application.Current.Resources["PrimaryTitle"]),
            };
            // Binds the humanised publish time text supplied by the row item, not a raw date.
            publishedValue.SetBinding(Span.TextProperty, "LastPublishHumanised");

            var detailsLayout = new StackLayout
            {
                BackgroundColor = ((Color)Application.Current.Resources["ItemBgColor"]),
                Padding = new Thickness(15, 15, 15, 15),
                Children =
                {
                    sectorLabel,
                    organisationLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Fill,
                        Children =
                        {
                            new Label
                            {
                                // Version sits at the start and published time expands to the end,
                                // so the two spread across the row's width.
                                HorizontalOptions = LayoutOptions.Start,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        versionCaption,
                                        versionValue,
                                    }
                                },
                            },
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        publishedCaption,
                                        publishedValue,
                                    }
                                },
                            },
                        }
                    }
                },
            };

            // Always visible when the row is built; any change to its visibility or look has to
            // come through the "selectionImage" name.
            var selectionImage = new Image
            {
                IsVisible = true,
                Margin = new Thickness(0, 0, 10, 0),
                StyleId = "selectionImage",
                Source = new FontImageSource
                {
                    Color = ((Color)Application.Current.Resources["Success"]),
                    Size = 30,
                    FontFamily = ((string)Application.Current.Resources["FontelloFontFamily"]),
                    Glyph = "\uE810",
                }
            };

            var lockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                StyleId = "lockIcon",
                Source = new FontImageSource
                {
                    Color = ((Color)Application.Current.Resources["Primary"]),
                    Size = 30,
                    FontFamily = ((string)Application.Current.Resources["FontelloFontFamily"]),
                    Glyph = "\uE823",
                }
            };
            // The lock and unlock icons share one glyph and differ only in colour; IsUnlocked
            // picks exactly one of them through the inverting converter.
            lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: ((IValueConverter)Application.Current.Resources["InvertBooleanConverter"])));

            var unlockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                StyleId = "unlockIcon",
                Source = new FontImageSource
                {
                    Color = ((Color)Application.Current.Resources["Success"]),
                    Size = 30,
                    FontFamily = ((string)Application.Current.Resources["FontelloFontFamily"]),
                    Glyph = "\uE823",
                }
            };
            unlockIcon.SetBinding(VisualElement.IsVisibleProperty, "IsUnlocked");

            var secureIcons = new StackLayout
            {
                Children =
                {
                    lockIcon,
                    unlockIcon,
                }
            };
            // For guides that are not secured, the whole lock column is hidden, whatever
            // IsUnlocked holds.
            secureIcons.SetBinding(VisualElement.IsVisibleProperty, "IsSecureGuide");

            var iconsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    selectionImage,
                    secureIcons,
                }
            };

            // Details take the remaining width (star column) while icons take only the width they
            // need (auto column).
            Grid.SetColumn(detailsLayout, 0);
            Grid.SetColumn(iconsLayout, 1);

            var grid = new Grid
            {
                StyleId = "grid",
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                Children =
                {
                    detailsLayout,
                    iconsLayout,
                }
            };

            // The transparent outer frame with small padding leaves a gap between rows; the inner
            // frame carries the row background.
            var pageFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4, 2, 4, 2),
                HasShadow = false,
                Content = new Frame
                {
                    BackgroundColor = ((Color)Application.Current.Resources["ItemBgColor"]),
                    HasShadow = false,
                    Padding = 0,
                    Content = grid,
                },
            };

            // Each row gets its own name scope, so the same names can be registered once per row
            // without clashing with other rows or the page.
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(pageFrame, nameScope);
            // Each registered name matches the element's StyleId; keep the two in step when
            // renaming.
            nameScope.RegisterName("grid", grid);
            nameScope.RegisterName("selectionImage", selectionImage);
            nameScope.RegisterName("lockIcon", lockIcon);
            nameScope.RegisterName("unlockIcon", unlockIcon);

            return pageFrame;
        }
    }
}
